using System;

namespace weldeMex.Archivator
{
	#region Interfaces

	/// <summary>
	/// Read access to an archive: work sessions, current values and a table at a given time.
	/// </summary>
	public interface IArchive
	{
		/// <summary>Ищет базу данных на sql-сервере</summary>
		/// <returns>Есть ли база данных</returns>
		bool dbExists();

		/// <summary>Получить рабочие сессии</summary>
		/// <returns>Рабочие сессии</returns>
		Range[] getWorkSessions();

		/// <summary>Получить таблицу текущих значений</summary>
		/// <returns>Таблица текущих значений</returns>
		Device.Item[] getCurrents();

		/// <summary>Получить таблицу</summary>
		/// <param name="table">Таблица</param>
		/// <param name="time">Время</param>
		/// <returns>Таблица</returns>
		Device.Item[] getTable(string table, DateTime time);

		/// <summary>
		/// Declared here instead of inheriting IDisposable, so an IArchive cannot go into a using
		/// statement without a cast.
		/// </summary>
		void Dispose();
	}

	/// <summary>
	/// Decides for each value whether a new sample is written. Both the last stored item and the
	/// new one are passed, so a rule can compare them.
	/// </summary>
	public interface IArchivateCheck
	{
		/// <summary>Проверка на соответствие условиям для сохранения</summary>
		/// <param name="deviceID">ID прибора</param>
		/// <param name="itemID">ID переменной</param>
		/// <param name="lastStoredValue">Последнее сохраненное значение</param>
		/// <param name="newValue">Новое значение</param>
		/// <returns>Нужно ли сохранять</returns>
		bool IsToArchivate(byte deviceID, ushort itemID, Device.Item lastStoredValue, Device.Item newValue);
	}

	#endregion

	#region Delegates

	/// <summary>Сохранить таблицу</summary>
	/// <param name="sender">Отправитель</param>
	/// <param name="e">Аргументы</param>
	public delegate void SaveTableEventHandler(object sender, SaveTableEventArgs e);

	#endregion
}
