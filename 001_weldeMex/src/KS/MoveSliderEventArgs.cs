using System;
using System.Windows.Forms;

namespace weldeMex.KS
{
	/// <summary>
	/// Описывает класс аргументов события передвижения симафа.
	/// </summary>
	public class MoveSliderEventArgs : EventArgs
	{
		/// <summary>
		/// Set Cancel to reject the move to newTime.
		/// </summary>
		public Slider slider;
		public DateTime newTime;
		public bool Cancel;
		
		public MoveSliderEventArgs(Slider slider, DateTime newTime)
		{
			this.slider = slider;
			this.newTime = newTime;
			this.Cancel = false;
		}
	}
}
