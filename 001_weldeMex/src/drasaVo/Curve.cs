/*
 * Represents a smooth curve through the point list it inherits from Line, and turns those points
 * into a cardinal spline path that is closed or open according to Closed.
 */
using System.Drawing;
using System.Drawing.Drawing2D;

namespace weldeMex.drasaVo
{
    public class Curve : Line
    {
        public Curve()
            : base(ENTITY_CURVE)
        {
        }

        public Curve(PointF[] points, bool closed)
            : base(ENTITY_CURVE, points, closed)
        {
        }

        protected override void Init()
        {
            base.Init();
            Name = "Кривая";
        }

        public override GraphicsPath GetPath()
        {
            // Fewer than two points yield no path, and so does a failure while building it; in
            // both cases null is returned.
            if (Count > 1)
            {
                GraphicsPath path = new GraphicsPath();
                try
                {
                    PointF[] points = GetPoints();
                    if (Closed)
                        path.AddClosedCurve(points);
                    else
                        path.AddCurve(points);
                }
                catch
                {
                    path.Dispose();
                    path = null;
                }
                return path;
            }
            return null;
        }
    }
}
