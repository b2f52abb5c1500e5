/*
 * Fills an entity's outline with a hatch pattern and stores the pattern's fore color, back color
 * and style in binary form. Render builds a fresh brush from the three settings on every call, and
 * WriteProperties and ReadProperties must keep the same field order so that a saved background
 * loads back unchanged.
 */
using System.Drawing;
using System.IO;
using System.Drawing.Drawing2D;

namespace weldeMex.drasaVo
{
    public class HatchBackground : Background
    {
        #region Свойства

        protected internal override int ID
        {
            get { return BACKGROUND_HATCH; }
        }
        public Color ForeColor { get; set; }
        public Color BackColor { get; set; }
        public HatchStyle Style { get; set; }

        #endregion

        #region Конструкторы

        /// <summary>
        /// Defaults: black horizontal hatch lines on a transparent background.
        /// </summary>
        public HatchBackground()
        {
            ForeColor = Color.Black;
            BackColor = Color.Transparent;
            Style = HatchStyle.Horizontal;
        }

        #endregion


        #region Методы

        public override bool IsEqual(Background background)
        {
            HatchBackground h = background as HatchBackground;
            // System.Drawing.Color equality also compares how a color was made, so a named color
            // and the same ARGB value read back from a stream compare unequal.
            return h != null && ID == h.ID && ForeColor == h.ForeColor && BackColor == h.BackColor && Style == h.Style;
        }

        public override void Render(Graphics graphics, Entity entity, GraphicsPath path, Matrix matrix)
        {
            // The brush is created for this call only and disposed when the block ends.
            using (HatchBrush brush = new HatchBrush(Style, ForeColor, BackColor))
            {
                graphics.FillPath(brush, path);
            }

        }

        protected override void WriteProperties(BinaryWriter writer)
        {
            // The order is fore color, back color, style, which ReadProperties reads back in the
            // same order.
            writer.Write(ForeColor.ToArgb());
            writer.Write(BackColor.ToArgb());
            writer.Write((int)Style);
        }

        protected override void ReadProperties(BinaryReader reader)
        {
            ForeColor = Color.FromArgb(reader.ReadInt32());
            BackColor = Color.FromArgb(reader.ReadInt32());
            Style = (HatchStyle)reader.ReadInt32();
        }

        public override int[] GetProperties()
        {
            return new[] { 47, 45, 39 };
        }

        #endregion
    }
}
