/*
 * Represents a rectangle that can be rotated and whose corners can be rounded by Radius. GetPath
 * picks the shape from the dimensions: a single line when width or height is zero, a plain
 * rectangle when Radius is not positive, a capsule or ellipse when Radius reaches half the shorter
 * side, and otherwise four joined quarter arcs. The result is then rotated about Location.
 * GetLines gives the four rotated edges by reusing a closed Line.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.IO;

namespace weldeMex.drasaVo
{
    public class ksRectangle : RectangleEntity
    {
        public float Radius { get; set; }

        public ksRectangle()
            : base(ENTITY_RECTANGLE)
        {
        }

        public override bool IsEqual(Entity entity)
        {
            bool equal = base.IsEqual(entity);
            if (equal)
            {
                ksRectangle rectangle = entity as ksRectangle;
                equal = (rectangle != null)
                    && (Radius == rectangle.Radius);
            }
            return equal;
        }

        protected override void Init()
        {
            base.Init();
            Name = "Прямоугольник";
        }

        public override GraphicsPath GetPath()
        {
            GraphicsPath path = new GraphicsPath();
            RectangleF rect = GetRect();
            if ((Width == 0) || (Height == 0))
                path.AddLine(rect.Location, rect.Location + rect.Size);
            else if (Radius <= 0)
                path.AddRectangle(rect);
            else if (Radius >= Math.Min(rect.Width, rect.Height) / 2)
            {
                path.Dispose();
                path = GetCapsule(rect);
            }
            else
            {
                // Each corner arc lies in a square of side 2·Radius, moved from top-left to
                // top-right, bottom-right and bottom-left. The arcs sweep 90 degrees starting at
                // 180, 270, 0 and 90, so they join into one outline.
                float d = Radius * 2;
                SizeF s = new SizeF(d, d);
                RectangleF r = new RectangleF(rect.Location, s);
                path.AddArc(r, 180, 90);
                r.X = rect.Right - d;
                path.AddArc(r, 270, 90);
                r.Y = rect.Bottom - d;
                path.AddArc(r, 0, 90);
                r.X = rect.Left;
                path.AddArc(r, 90, 90);
                path.CloseFigure();
            }
            if (Angle != 0)
                RotatePath(path, Location);
            return path;
        }

        public override void Scale(PointF center, float scale)
        {
            base.Scale(center, scale);
            Radius *= scale;
        }

        protected override void WriteProperties(BinaryWriter writer)
        {
            base.WriteProperties(writer);
            writer.Write(Radius);
        }

        protected override void ReadProperties(BinaryReader reader)
        {
            base.ReadProperties(reader);
            Radius = reader.ReadSingle();
        }

        private GraphicsPath GetCapsule(RectangleF rectangle)
        {
            GraphicsPath path = new GraphicsPath();
            try
            {
                float d;
                SizeF s;
                RectangleF r;
                // The shorter side becomes the diameter of two half circles at the ends of the
                // longer side. A square gives a plain circle, and so does any failure while adding
                // the arcs.
                if (rectangle.Width > rectangle.Height)
                {
                    d = rectangle.Height;
                    s = new SizeF(d, d);
                    r = new RectangleF(rectangle.Location, s);
                    path.AddArc(r, 90, 180);
                    r.X = rectangle.Right - d;
                    path.AddArc(r, 270, 180);
                }
                else if (rectangle.Width < rectangle.Height)
                {
                    d = rectangle.Width;
                    s = new SizeF(d, d);
                    r = new RectangleF(rectangle.Location, s);
                    path.AddArc(r, 180, 180);
                    r.Y = rectangle.Bottom - d;
                    path.AddArc(r, 0, 180);
                }
                else
                    path.AddEllipse(rectangle);
            }
            catch
            {
                path.AddEllipse(rectangle);
            }
            finally
            {
                path.CloseFigure();
            }
            return path;
        }

        public override RectangleF[] GetLines()
        {
            PointF[] points = new PointF[4];
            points[0] = Location;
            points[1] = new PointF(X + Width, Y);
            points[2] = new PointF(X + Width, Y + Height);
            points[3] = new PointF(X, Y + Height);
            if (Angle != 0)
                for (int i = 1; i < 4; i++)
                    points[i] = Geometry.RotatePoint(points[i], Location, Angle);

            // A temporary closed Line is built from the four corners only to reuse its edge
            // splitting, and it is disposed afterwards.
            using (Line line = new Line(points, true))
                return line.GetLines();
        }

        public override int[] GetProperties()
        {
            return new int[] { Property.ID_ID, Property.ID_LOCATION, Property.ID_WIDTH, Property.ID_HEIGHT, Property.ID_RECTANGLE_RADIUS, Property.ID_ANGLE };
        }
    }
}
