using System;

namespace weldeMex.KS
{
	/// <summary>
	/// Описывает класс аргументов события "Отмена перемещения времени по шкале"
	/// </summary>
	public class ScrollTimeEventArgs : EventArgs
	{
		/// <summary>
		/// Setting Cancel rejects the scroll to the new left-edge time.
		/// </summary>
		public DateTime newLeftSideTime;
		public bool Cancel;
		
		public ScrollTimeEventArgs(DateTime newLeftSideTime)
		{
			this.newLeftSideTime = newLeftSideTime;
		}
	}
}
