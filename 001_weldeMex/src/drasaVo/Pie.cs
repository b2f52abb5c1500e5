/*
 * Represents a pie sector: the elliptical arc inherited from Arc, closed by two radii to the
 * ellipse center. It builds the filled path, reports the two radii as line segments, and offers
 * itself as its only arc.
 */
using System.Drawing;
using System.Drawing.Drawing2D;

namespace weldeMex.drasaVo
{
    public class Pie : Arc
    {
        public Pie()
            : base(ENTITY_PIE)
        {
        }

        protected override void Init()
        {
            base.Init();
            Name = "Сектор";
        }

        public override GraphicsPath GetPath()
        {
            GraphicsPath path = new GraphicsPath();
            try
            {
                // GraphicsPath measures angles clockwise, so the stored start and sweep angles are
                // negated before use.
                path.AddPie(Location.X, Location.Y, Size.Width, Size.Height, -StartAngle, -CentralAngle);
                if (Angle != 0)
                    RotatePath(path, Location);
            }
            catch
            {
                path.Dispose();
                path = null;
            }
            return path;
        }

        public override RectangleF[] GetLines()
        {
            RectangleF[] lines = new RectangleF[2];

            PointF center = new PointF(X + Width / 2, Y + Height / 2);
            center = Geometry.RotatePoint(center, Location, Angle);

            float angle = StartAngle;
            for (int i = 0; i < 2; i++)
            {
                PointF point = Geometry.CalcEllipsePoint(X, Y, Width, Height, Angle, angle);
                // Each RectangleF holds a segment, not a box. X and Y are the rotated center, and
                // Width and Height are the end point on the ellipse: first at StartAngle, then at
                // StartAngle + CentralAngle.
                lines[i] = new RectangleF(center.X, center.Y, point.X, point.Y);

                angle += CentralAngle;
            }

            return lines;
        }

        public override Arc[] GetArcs()
        {
            return new Arc[] { this };
        }
    }
}
