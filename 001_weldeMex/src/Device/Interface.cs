using System;

namespace weldeMex.Device
{
	public delegate void StoreItemEventHandler(object sender, ItemEventArgs e);

	public delegate void PostTcpConnectEventHandler(object sender, PostTcpConnectEventArgs e);

	public delegate void PostRequestEventHandler(object sender, PostRequestEventArgs e);

	/// <summary>
	/// Store of values keyed by device ID and item ID. It is handed to ICalcItem.Calculate so a
	/// computed item can read other items.
	/// </summary>
	public interface Items
	{
		#region Methods

		/// <summary>Сохранить переменную</summary>
		/// <param name="deviceID">ID прибора</param>
		/// <param name="itemID">ID переменной</param>
		/// <param name="value">Значение</param>
		/// <param name="quality">Качество</param>
		/// <param name="time">Отметка времени</param>
		void StoreValue(byte deviceID, ushort itemID, object value, ushort quality, DateTime time);

		/// <summary>Получить переменную</summary>
		/// <param name="deviceID">ID прибора</param>
		/// <param name="itemID">ID переменной</param>
		/// <returns>Переменная</returns>
		Item GetValue(byte deviceID, ushort itemID);

		#endregion
	}

	public interface ICalcItem
	{
		#region Methods

		/// <summary>
		/// Value, quality and time are passed by ref so the calculation can replace any of them in
		/// place.
		/// </summary>
		void Calculate(byte deviceID, ushort ID, ref object value, ref ushort quality, ref DateTime time, Items items);

		#endregion
	}
}
