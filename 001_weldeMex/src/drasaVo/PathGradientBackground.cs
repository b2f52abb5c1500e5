/*
 * Fills an entity's outline with a path gradient that runs from CenterColor at Center to the
 * SurroundColors along the path. Center is kept in the same coordinates as the path, is updated by
 * Move, Scale, Rotate and Mirror, and passes through the given matrix only at draw time.
 * WriteProperties and ReadProperties share one binary layout: center X and Y, center ARGB, color
 * count, then one ARGB per surround color.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.IO;

namespace weldeMex.drasaVo
{
    public class PathGradientBackground : Background
    {
        protected internal override int ID
        {
            get { return Background.BACKGROUND_PATH_GRADIENT; }
        }

        /// <summary>
        /// Центральная точка
        /// </summary>
        public PointF Center { get; set; }

        /// <summary>
        /// Цвет центральной точки
        /// </summary>
        public Color CenterColor { get; set; }

        /// <summary>
        /// Цвет окружения
        /// </summary>
        public Color[] SurroundColors { get; set; }

        /// <summary>
        /// Defaults: black at the origin, fading to a single white surround color.
        /// </summary>
        public PathGradientBackground()
        {
            Center = new PointF(0, 0);
            CenterColor = Color.Black;
            SurroundColors = new Color[1] { Color.White };
        }

        /// <summary>
        /// Equal when the other background is also a path gradient with the same center, the same
        /// center color and the same surround colors in the same order.
        /// </summary>
        public override bool IsEqual(Background background)
        {
            PathGradientBackground pgb = background as PathGradientBackground;
            if (pgb == null || Center != pgb.Center || CenterColor != pgb.CenterColor)
            {
                return false;
            }
            else if (SurroundColors == null)
            {
                if (pgb.SurroundColors == null)
                {
                    return true;
                }
            }
            else
            {
                if (pgb.SurroundColors == null || SurroundColors.Length != pgb.SurroundColors.Length)
                {
                    return false;
                }
                for (int i = 0; i < SurroundColors.Length; i++)
                {
                    if (SurroundColors[i] != pgb.SurroundColors[i])
                    {
                        return false;
                    }

                }
            }
            return true;
        }

        /// <summary>
        /// Center is copied into a one-element array because Matrix.TransformPoints changes an
        /// array in place, and the transformed point becomes the brush's CenterPoint. The brush is
        /// disposed once the path is filled.
        /// </summary>
        public override void Render(Graphics graphics, Entity entity, GraphicsPath path, Matrix matrix)
        {
            using (PathGradientBrush pathGradientBrush = new PathGradientBrush(path))
            {
                PointF[] points = new PointF[1] { Center };
                if (matrix != null)
                {
                    matrix.TransformPoints(points);
                }
                pathGradientBrush.CenterColor = CenterColor;
                pathGradientBrush.SurroundColors = SurroundColors;
                pathGradientBrush.CenterPoint = points[0];
                graphics.FillPath(pathGradientBrush, path);
            }
        }

        /// <summary>
        /// Shifts the center, e.g. (10, 5) moved by (2, -1) becomes (12, 4).
        /// </summary>
        public override void Move(float dx, float dy)
        {
            Center += new SizeF(dx, dy);
        }

        public override void Scale(PointF center, float scale)
        {
            Center = Geometry.ScalePoint(Center, center, scale);
        }

        public override void Rotate(PointF center, float angle)
        {
            Center = Geometry.RotatePoint(Center, center, angle);
        }

        public override void Mirror(PointF p1, PointF p2, bool doNotMirrorText)
        {
            Center = Geometry.MirrorPoint(Center, p1, p2);
        }

        /// <summary>
        /// The color count is written before the colors so ReadProperties can size its array before
        /// reading them.
        /// </summary>
        protected override void WriteProperties(BinaryWriter writer)
        {
            writer.Write(Center.X);
            writer.Write(Center.Y);
            writer.Write(CenterColor.ToArgb());
            writer.Write(SurroundColors.Length);
            foreach (Color color in SurroundColors)
            {
                writer.Write(color.ToArgb());
            }
        }

        protected override void ReadProperties(BinaryReader reader)
        {
            Center = new PointF(reader.ReadSingle(), reader.ReadSingle());
            CenterColor = Color.FromArgb(reader.ReadInt32());
            int surroundColorsLength = reader.ReadInt32();
            SurroundColors = new Color[surroundColorsLength];
            // The loop fills the array from the first index up, so colors saved as [a, b, c] load
            // back as [a, b, c].
            for (int i = 0; i < surroundColorsLength; i++)
            {
                SurroundColors[i] = Color.FromArgb(reader.ReadInt32());
            }
        }

        /// <summary>
        /// Lists the four property IDs of this background: center, center color, surround color and
        /// color count.
        /// </summary>
        public override Int32[] GetProperties()
        {
            return new Int32[4] { 
                Property.ID_BACKGROUND_PATH_GRADIENT_CENTER,
                Property.ID_BACKGROUND_PATH_GRADIENT_CENTRAL_COLOR,
                Property.ID_BACKGROUND_PATH_GRADIENT_COLOR,
                Property.ID_BACKGROUND_PATH_GRADIENT_COLOR_COUNT
            };
        }

        /// <summary>
        /// Центр фигуры относительно ее габаритов
        /// </summary>
        public void SetCenterPoint(Entity entity)
        {
            // Middle of the bounding box of the entity's path, e.g. bounds at (10, 20) sized 100
            // by 40 give (60, 40).
            GraphicsPath path = entity.GetPath();
            RectangleF bounds = path.GetBounds();
            Center = new PointF(bounds.X + bounds.Width / 2, bounds.Y + bounds.Height / 2);
        }
    }
}
