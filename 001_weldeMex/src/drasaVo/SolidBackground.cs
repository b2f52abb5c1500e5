/*
 * Background that fills an entity's path with one color, white by default, and stores only that
 * color as a 32-bit ARGB value.
 */
using System.IO;
using System.Drawing;

namespace weldeMex.drasaVo
	{
	public class SolidBackground : Background
		{
		#region Свойства

		protected internal override int ID{get{return BACKGROUND_SOLID;}}
		public Color Color { get; set; }

		#endregion

		#region Конструкторы

		public SolidBackground ()
			{
			Color = Color.White;
			}

		public SolidBackground (Color color)
			{
			Color = color;
			}
		#endregion

		#region Методы

		public override bool IsEqual(Background background)
			{
			SolidBackground sb = background as SolidBackground;
			// Equal only to another solid background of the same color.
			return sb != null && ID == sb.ID && Color == sb.Color;
			}

		public override bool IsTransparentForMouseClick()
			{
			// Only a fully transparent color lets mouse clicks pass through.
			return Color.A == 0;
			}

		public override void Render (Graphics graphics, Entity entity, System.Drawing.Drawing2D.GraphicsPath path, System.Drawing.Drawing2D.Matrix matrix)
			{
			// One static brush is shared by all instances and recolored before every fill.
			_brush.Color = Color;
			graphics.FillPath(_brush, path);
			}

		protected override void WriteProperties (BinaryWriter writer)
			{
			writer.Write (Color.ToArgb ());
			}

		protected override void ReadProperties (BinaryReader reader)
			{
			Color = Color.FromArgb (reader.ReadInt32 ());
			}
		#endregion

		public override int[] GetProperties()
			{
			return new int[]{Property.ID_BACKGROUND_SOLID_COLOR};
			}

		#region Поля

		static SolidBrush _brush = new SolidBrush(Color.Black);

		#endregion
		}
	}
