/*
 * Polygon entity that builds its outline path from its points and gets its line segments through a
 * temporary Line. With two points the path is a single segment from Location to the first stored
 * point; with fewer it has no path.
 */
using System.Drawing;
using System.Drawing.Drawing2D;

namespace weldeMex.drasaVo
{
    public class Polygon : PointsEntity
    {
        public Polygon() : base(Entity.ENTITY_POLYGON) { }
        public Polygon(PointF[] points) : base(Entity.ENTITY_POLYGON, points) { }
        protected override void Init()
        {
            base.Init();
            Name = "Полигон";
        }

        public override GraphicsPath GetPath()
        {
            // A single point has no outline, so callers get null.
            if (Count < 2)
            {
                return null;
            }
            GraphicsPath gp = new GraphicsPath();
            try
            {
                if (Count == 2)
                {
                    gp.AddLine(Location, _points[0]);
                }
                else
                {
                    gp.AddPolygon(GetPoints());
                }
            }
            catch
            {
                gp.Dispose();
                gp = null;
            }
            return gp;
        }
        public override RectangleF[] GetLines()
        {
            // A temporary Line built from the same points computes the segments and is disposed
            // right after.
            using (Line line = new Line(GetPoints(), true))
            {
                return line.GetLines();
            }
        }
    }
}
