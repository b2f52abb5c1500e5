/*
 * Describes a circle entity by its center Location and its Radius. It supplies the shape in three
 * forms: a GraphicsPath for drawing, a single full arc for arc-based processing, and a binary
 * record of its properties. Radius is the only state added on top of Entity, so equality, scaling
 * and serialization each extend the base behavior with it.
 */
using System.Drawing;
using System.Drawing.Drawing2D;
using System.IO;

namespace weldeMex.drasaVo
{
    public class Circle : Entity
    {
        public float Radius { get; set; }

        public Circle()
            : base(ENTITY_CIRCLE)
        {
        }

        public override bool IsEqual(Entity entity)
        {
            bool equal = base.IsEqual(entity);
            if (equal)
            {
                Circle circle = entity as Circle;
                equal = (circle != null)
                    && (circle.Radius == Radius);
            }
            return equal;
        }

        protected override void Init()
        {
            base.Init();
            Name = "Круг";
        }

        public override GraphicsPath GetPath()
        {
            GraphicsPath path = new GraphicsPath();
            try
            {
                // The ellipse is given by its bounding box, so the center is moved back by Radius
                // on each axis; Location (10, 10) with Radius 5 gives the box (5, 5, 10, 10).
                path.AddEllipse(Location.X - Radius, Location.Y - Radius, Radius * 2, Radius * 2);
            }
            catch
            {
                // On any failure the path is disposed and null is returned, so callers of GetPath
                // must accept null.
                path.Dispose();
                path = null;
            }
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
            // Radius is written after the base fields and read back in the same position, so
            // WriteProperties and ReadProperties must stay in step.
            writer.Write(Radius);
        }

        protected override void ReadProperties(BinaryReader reader)
        {
            base.ReadProperties(reader);
            Radius = reader.ReadSingle();
        }

        public override int[] GetProperties()
        {
            return new int[] { Property.ID_ID, Property.ID_LOCATION, Property.ID_CIRCLE_RADIUS };
        }

        public override Arc[] GetArcs()
        {
            Arc arc = new Arc
            {
                X = X - Radius,
                Y = Y - Radius,
                Width = Radius * 2,
                Height = Radius * 2,
                CentralAngle = 360
            };
            return new Arc[] { arc };
        }
    }
}
