using System;
using System.Drawing;

namespace weldeMex.KS
{
	/// <summary>
	/// Описывает класс аргументов события на выход повторной процедуры прорисовки таблицы.
	/// </summary>
	public class NodeRowPaintEventArgs : EventArgs
	{
		/// <summary>
		/// Gives a handler the node, its row bounds and the drawing surface for painting that row.
		/// </summary>
		public ksNode node;
		public Rectangle rect;
		public Graphics graphics;
		
		public NodeRowPaintEventArgs(ksNode node, Rectangle rect, Graphics graphics)
		{
			this.node = node;
			this.rect = rect;
			this.graphics = graphics;
		}
	}
}
