/*
 * Text entity drawn at an offset from its Location, turned by Angle, scaled and shifted by a view
 * matrix, and optionally mirrored. After drawing it records a rectangle of the measured text size
 * as its area, so later area checks match the drawn text. The graphics state is saved and restored
 * so none of these transforms leak to later drawing.
 */
using System.Drawing;
using System.Drawing.Drawing2D;

namespace weldeMex.drasaVo
{
    public class String2 : StringEntity
    {
        public String2()
            : base(Entity.ENTITY_STRING2)
        {

        }
        protected override void Init()
        {
            base.Init();
            Name = "Строка2";
        }
        public override void Render(Graphics graphics, Matrix matrix)
        {
            GraphicsState save = graphics.Save();
            try
            {
                // The text is drawn up and left of Location by font-size ratios; with size 10 the
                // offset is 2.2 horizontally and 2.6 vertically.
                SizeF hSize = new SizeF(Font.Size * 0.22f, Font.Size * 0.26f);
                PointF p = Location - hSize;
                if (Angle != 0f)
                {
                    graphics.TranslateTransform(p.X, p.Y);
                    graphics.RotateTransform(-Angle);
                    graphics.TranslateTransform(-p.X, -p.Y);
                }
                if (matrix != null)
                {
                    // Only the first matrix element is used as a uniform scale; scale and offset
                    // are appended so they apply after the rotation.
                    float scale = matrix.Elements[0];
                    graphics.ScaleTransform(scale, scale, MatrixOrder.Append);
                    graphics.TranslateTransform(matrix.OffsetX, matrix.OffsetY, MatrixOrder.Append);
                }
                if (Mirrored)
                {
                    // Prepended, this flips y about the line y = Location.Y before the other
                    // transforms; a point 5 below that line ends up 5 above it.
                    graphics.MultiplyTransform(new Matrix(1, 0, 0, -1, 0, 2 * Location.Y));
                }
                // Text is black unless the background is a solid colour, which then becomes the
                // text colour.
                Color clr = Color.Black;
                if (this.Background is SolidBackground)
                {
                    clr = ((SolidBackground)this.Background).Color;
                }
                using (Brush brush = new SolidBrush(clr))
                using (Font font = new Font(this.Font.FontFamily, this.Font.Size, this.Font.Style))
                {
                    graphics.DrawString(this.Text, font, brush, new PointF(p.X, p.Y));
                }
                // Measured inside the transformed state, before the restore in finally.
                RememberAreaInfo(graphics, matrix);
            }
            finally
            {
                graphics.Restore(save);
            }
        }

        private void RememberAreaInfo(Graphics graphics, Matrix matrix)
        {
            this._areaInfo.Clear();
            SizeF txtSize;
            using (Font font = new Font(this.Font.FontFamily, this.Font.Size, this.Font.Style))
            {
                txtSize = graphics.MeasureString(this.Text, font);
            }
            GraphicsPath path = new GraphicsPath();
            // The area rectangle starts at Location, not at the offset drawing point, and is
            // mapped by the view matrix when one is given.
            path.AddRectangle(new RectangleF(this.Location, txtSize));
            if (matrix != null)
            {
                path.Transform(matrix);
            }
            this._areaInfo.Remember(path, System.Drawing.Pens.Black);
        }
    }
}
