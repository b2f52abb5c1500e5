using System;
using System.Windows.Forms;

namespace weldeMex.KS
{
	/// <summary>
	/// Описывает класс аргументов события перед началом перемещения симафа
	/// </summary>
	public class PreMoveSliderEventArgs : EventArgs
	{
		public Slider Slider;
		public bool Cancel;
		public MouseButtons Button;
		
		public PreMoveSliderEventArgs(Slider slider, MouseButtons button)
		{
			this.Slider = slider;
			this.Button = button;
			this.Cancel = false;
		}
	}
}
