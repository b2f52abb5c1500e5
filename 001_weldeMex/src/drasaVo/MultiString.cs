/*
 * Models a block of text laid out inside a rectangle given by Location and Size, which can be
 * rotated by Angle and flipped. GetPath turns the text into outline geometry. AddString lays the
 * text out in the rectangle with a StringFormat derived from Alignment. A matrix then rotates it
 * about Location, shifts it by an offset that scales with the font size and, when Mirrored, flips
 * it vertically. Mirror either flips the text or, when the text must stay readable, mirrors
 * Alignment instead. Size is the extra state serialized after the base properties.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.IO;

namespace weldeMex.drasaVo
{
    public class MultiString : StringEntity, ISize
    {
        public virtual SizeF Size
        {
            get { return _size; }
            set { _size = value; }
        }

        public virtual float Width
        {
            get { return _size.Width; }
            set { _size.Width = value; }
        }

        public virtual float Height
        {
            get { return _size.Height; }
            set { _size.Height = value; }
        }
        /// <summary>
        /// Starts empty, so a newly created text has a zero-size layout rectangle until Size is
        /// set.
        /// </summary>
        private SizeF _size = SizeF.Empty;

        public MultiString()
            : base(ENTITY_TEXT)
        {
        }

        public override bool IsEqual(Entity entity)
        {
            bool equal = base.IsEqual(entity);
            if (equal)
            {
                MultiString multiString = entity as MultiString;
                equal = (multiString != null) && (multiString.Size == Size);
            }
            return equal;
        }

        protected override void Init()
        {
            base.Init();
            Name = "Текст";
        }

        public override void Scale(PointF center, float scale)
        {
            base.Scale(center, scale);
            Size = new SizeF(Size.Width * scale, Size.Height * scale);
        }

        public override void Mirror(PointF p1, PointF p2, bool doNotMirrorText)
        {
            MirrorRectangle(p1, p2);
            if (doNotMirrorText)
                Alignment = MirrorAlignment(Alignment);
            else
                Mirrored = !Mirrored;
        }

        /// <summary>
        /// Reflects the rotated rectangle across the line through p1 and p2. The corner one Height
        /// below the old Location, rotated with the text, becomes the new Location, because
        /// reflection turns the box over. The new Angle is 2·diff − Angle, where diff is the mirror
        /// line's angle measured with Y pointing down; for a horizontal line diff is 0, so Angle 30
        /// becomes −30.
        /// </summary>
        private void MirrorRectangle(PointF p1, PointF p2)
        {
            PointF oldLocation = Location;
            Location = Geometry.MirrorPoint(Location, p1, p2);
            PointF p3 = new PointF(oldLocation.X, oldLocation.Y + Height);
            if (Angle != 0)
                p3 = Geometry.RotatePoint(p3, oldLocation, Angle);
            Location = Geometry.MirrorPoint(p3, p1, p2);
            float diff = (float)(Math.Atan2(p1.Y - p2.Y, p2.X - p1.X) * 180 / Math.PI);
            Angle = 2 * diff - Angle;
        }

        public override GraphicsPath GetPath()
        {
            GraphicsPath path = new GraphicsPath();
            try
            {
                AddString(path);
                // The shift is a fixed fraction of the font size, so Font.Size 10 gives an offset
                // of 2.2 horizontally and 2.6 vertically.
                SizeF diff = new SizeF(Font.Size * 0.22f, Font.Size * 0.26f);
                using (Matrix matrix = new Matrix())
                {
                    if (Angle != 0)
                        matrix.RotateAt(-Angle, Location);
                    matrix.Translate(-diff.Width, -diff.Height);
                    if (Mirrored)
                    {
                        matrix.Translate(0, Height);
                        // This matrix maps y to 2c − y with c = Location.Y + diff.Height, which
                        // flips the outline about that horizontal line.
                        matrix.Multiply(new Matrix(1, 0, 0, -1, 0, 2 * (Location.Y + diff.Height)));
                    }
                    path.Transform(matrix);
                }
            }
            catch
            {
                path.Dispose();
                path = null;
            }
            return path;
        }

        protected override void AddString(GraphicsPath path)
        {
            // The em size passed is Font.Size times 4/3, so size 12 becomes 16; Font.Style is
            // passed as its integer flags.
            path.AddString(Text, Font.FontFamily, (int)Font.Style, (float)(Font.Size * 4 / 3d), new RectangleF(Location, Size), GetFormat());
        }

        private StringFormat GetFormat()
        {
            StringFormat format = new StringFormat();

            // Horizontal placement comes from the column of Alignment and vertical placement from
            // its row; a value outside the nine ContentAlignment members leaves the StringFormat
            // defaults.
            switch (Alignment)
            {
                case ContentAlignment.BottomLeft:
                case ContentAlignment.MiddleLeft:
                case ContentAlignment.TopLeft:
                    format.Alignment = StringAlignment.Near;
                    break;
                case ContentAlignment.BottomCenter:
                case ContentAlignment.MiddleCenter:
                case ContentAlignment.TopCenter:
                    format.Alignment = StringAlignment.Center;
                    break;
                case ContentAlignment.BottomRight:
                case ContentAlignment.MiddleRight:
                case ContentAlignment.TopRight:
                    format.Alignment = StringAlignment.Far;
                    break;
            }

            switch (Alignment)
            {
                case ContentAlignment.TopLeft:
                case ContentAlignment.TopCenter:
                case ContentAlignment.TopRight:
                    format.LineAlignment = StringAlignment.Near;
                    break;
                case ContentAlignment.MiddleLeft:
                case ContentAlignment.MiddleCenter:
                case ContentAlignment.MiddleRight:
                    format.LineAlignment = StringAlignment.Center;
                    break;
                case ContentAlignment.BottomLeft:
                case ContentAlignment.BottomCenter:
                case ContentAlignment.BottomRight:
                    format.LineAlignment = StringAlignment.Far;
                    break;
            }

            return format;
        }

        protected override void WriteProperties(BinaryWriter writer)
        {
            base.WriteProperties(writer);
            // Width and Height are written in this order after the base fields, which is the order
            // ReadProperties expects.
            writer.Write(Size.Width);
            writer.Write(Size.Height);
        }

        protected override void ReadProperties(BinaryReader reader)
        {
            base.ReadProperties(reader);
            Size = new SizeF(reader.ReadSingle(), reader.ReadSingle());
        }

        public override int[] GetProperties()
        {
            return new int[] { Property.ID_ID, Property.ID_LOCATION, Property.ID_WIDTH, Property.ID_HEIGHT, Property.ID_STRING, Property.ID_STRING_FONT_NAME, Property.ID_STRING_FONT_SIZE, Property.ID_STRING_FONT_STYLE, Property.ID_ANGLE, Property.ID_STRING_ALIGNMENT };
        }
    }
}
