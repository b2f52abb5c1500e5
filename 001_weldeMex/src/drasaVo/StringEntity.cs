/*
 * Represents a text item of a drawing as a GDI+ path. The text is laid out as glyph outlines at
 * Location, and one matrix then applies an alignment shift, optional mirroring, a size-based
 * offset and a rotation about Location. Render fills that path with the entity's background, or
 * with a shared black fill, and outlines it with the foreground pen. Mirror, Scale and the
 * property read/write methods keep Angle, Alignment, Mirrored and Font consistent. The font is
 * stored as an index into the drawing's font list, which PostDraftRead resolves after
 * ReadProperties.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.IO;

namespace weldeMex
{
    namespace drasaVo
    {
        /// <summary>
        /// Строка
        /// </summary>
        public class StringEntity : AngleEntity
        {
            /// <summary>
            /// Shared by all instances: a transparent, zero-width pen that is recorded for the text
            /// area when there is no foreground, and that GetPen returns in that case.
            /// </summary>
            private static Pen _defaultPen = new Pen(Color.Transparent, 0f);
            /// <summary>
            /// Shared solid black fill, lent to the entity during Render when its own Background is
            /// null.
            /// </summary>
            private static Background _defaultBackground = new SolidBackground(Color.Black);

            /// <summary>
            /// Font index read from the stream by ReadProperties; it stays unresolved until
            /// PostDraftRead looks it up in the drawing's font list.
            /// </summary>
            private Int32 _fontIndex;

            /// <summary>
            /// Текст
            /// </summary>
            public String Text
            {
                get;
                set;
            }

            /// <summary>
            /// Шрифт
            /// </summary>
            public Font Font
            {
                get;
                set;
            }

            /// <summary>
            /// Выравнивание
            /// </summary>
            public ContentAlignment Alignment
            {
                get;
                set;
            }

            /// <summary>
            /// Шрифты чертежа
            /// </summary>
            public Fonts Fonts
            {
                get;
                set;
            }

            /// <summary>
            /// Признак зеркального текста
            /// </summary>
            public Boolean Mirrored
            {
                get;
                set;
            }

            /// <summary>
            /// Plain strings pass ENTITY_STRING as their entity type code to the base class.
            /// </summary>
            public StringEntity()
                : base(ENTITY_STRING)
            {
            }

            /// <summary>
            /// Lets derived entities pass their own type code while reusing this text layout.
            /// </summary>
            protected StringEntity(Int32 type)
                : base(type)
            {
            }

            /// <summary>
            /// Equal only when the base comparison passes and the other entity is also a
            /// StringEntity with the same text, alignment and mirror flag and an equal font.
            /// </summary>
            public override bool IsEqual(Entity entity)
            {
                Boolean b = base.IsEqual(entity);
                if (b)
                {
                    StringEntity e = entity as StringEntity;
                    b = e != null && e.Text == Text && e.Alignment == Alignment && e.Mirrored == Mirrored && e.Font.Equals(Font);
                }
                return b;
            }

            /// <summary>
            /// Defaults for a new string: empty text anchored top-left and drawn antialiased.
            /// </summary>
            protected override void Init()
            {
                base.Init();
                Text = "";
                Alignment = ContentAlignment.TopLeft;
                Name = "Строка";
                Smooth = true;
            }

            /// <summary>
            /// Adds the glyph outlines with their origin at Location, with the font size multiplied
            /// by 4/3, so a size of 12 gives an em size of 16. Derived types may override this to
            /// add other outlines.
            /// </summary>
            protected virtual void AddString(GraphicsPath path)
            {
                path.AddString(Text, Font.FontFamily, (Int32)Font.Style, (float)(Font.Size * 4 / 3.0), Location, StringFormat.GenericDefault);
            }

            /// <summary>
            /// Россчитать график с учетом поворота и смещения центра вследствии поворота
            /// </summary>
            public override GraphicsPath GetPath()
            {
                // Any exception while building or transforming, for example with no Font set,
                // disposes the path and returns null; Render then draws nothing.
                GraphicsPath path = new GraphicsPath();
                try
                {
                    AddString(path);
                    // A fixed shift proportional to the font size: for size 10 it is 2.2 by 2.6.
                    // The same variable is reused below for the alignment shift.
                    SizeF offset = new SizeF(Font.Size * 0.22f, Font.Size * 0.26f);
                    // Translate and Multiply use the default prepend order, so points take these
                    // steps in reverse: alignment shift first, then the mirror, then the fixed
                    // shift, then the rotation about Location.
                    using (Matrix transformation = new Matrix())
                    {
                        if (Angle != 0)
                        {
                            // The angle is negated because RotateAt turns clockwise on the y-down
                            // screen, so a positive Angle turns the text counterclockwise.
                            transformation.RotateAt(-Angle, Location);
                        }
                        transformation.Translate(-offset.Width, -offset.Height);
                        if (Mirrored)
                        {
                            // Reflects y about the line y = Location.Y + offset.Height. The fixed
                            // shift then moves that line onto Location.Y, so the mirrored text
                            // flips about its anchor line.
                            transformation.Multiply(new Matrix(1, 0, 0, -1, 0, 2 * (Location.Y + offset.Height)));
                        }
                        // Bounds are taken from the untransformed outlines, so the alignment shift
                        // is based on the unrotated text size.
                        RectangleF bounds = path.GetBounds();
                        SizeF size = new SizeF(bounds.Width, bounds.Height);
                        offset = CalcOffset(Alignment, size);
                        transformation.Translate(offset.Width, 0);
                        transformation.Translate(0, offset.Height);
                        path.Transform(transformation);
                    }

                }
                catch
                {
                    path.Dispose();
                    path = null;
                }
                return path;
            }

            public override void Render(Graphics graphics, Matrix matrix)
            {
                GraphicsPath path = GetPath();

                if (path != null)
                {
                    if (matrix != null)
                    {
                        path.Transform(matrix);
                    }

                    // The caller's smoothing mode is saved and restored at the end, so forcing
                    // antialiasing here does not carry over to other drawing.
                    SmoothingMode smoothing = graphics.SmoothingMode;
                    graphics.SmoothingMode = SmoothingMode.AntiAlias;
                    // When no background is set, the shared black fill is assigned only for this
                    // call and then cleared, so the entity's stored Background stays null.
                    Boolean f = (Background == null);
                    if (f)
                    {
                        Background = _defaultBackground;
                    }
                    Background.Render(graphics, this, path, matrix);
                    if (f)
                    {
                        Background = null;
                    }
                    if (Foreground != null)
                    {
                        Pen pen = Foreground.GetPen(matrix);
                        if (pen != null)
                        {
                            graphics.DrawPath(pen, path);
                        }
                        // Records the final path together with the pen actually used; a foreground
                        // that yields no pen is recorded with null.
                        _areaInfo.Remember(path, pen);
                    }
                    else
                    {
                        _areaInfo.Remember(path, _defaultPen);
                    }
                    graphics.SmoothingMode = smoothing;

                }
            }

            public override void Scale(PointF center, Single scale)
            {
                // Base scaling handles the geometry, and the font is rebuilt with its size
                // multiplied while keeping its family and style: scale 0.5 turns size 12 into 6.
                base.Scale(center, scale);
                Font = new Font(Font.FontFamily, Font.Size * scale, Font.Style);
            }

            /// <summary>
            /// Повернуть относительно линии
            /// doNotMirrorText - не зеркалировать текст
            /// </summary>
            public override void Mirror(PointF p1, PointF p2, Boolean doNotMirrorText)
            {
                base.Mirror(p1, p2, doNotMirrorText);
                // Gives the direction of the mirror line in degrees, with Y negated for y-down
                // coordinates; reflecting about a line at ang gives 2·ang − Angle. A line from
                // (0,0) to (10,0) gives 0, so 30 becomes −30. A line from (0,0) to (0,−10) gives
                // 90, so 30 becomes 150.
                Single ang = (float)(Math.Atan2(p1.Y - p2.Y, p2.X - p1.X) * 180 / Math.PI);
                Angle = 2 * ang - Angle;
                if (!doNotMirrorText)
                {
                    Mirrored = !Mirrored;
                }
                else
                {
                    // When the text must stay readable, the top and bottom alignment flip instead
                    // of the glyphs. If the result is upside down (beyond ±90°), it is turned back by
                    // 180° steps and left and right are swapped.
                    ContentAlignment newAlign = MirrorAlignment(Alignment);

                    // Example: TopLeft text at 30° mirrored about the vertical line above ends at
                    // 150°. It then takes CorrectAlignment of the original alignment, TopRight, in
                    // place of the top-bottom swap, and 150 is reduced to −30.
                    if (Angle > 90 || Angle < -90)
                    {
                        newAlign = CorrectAlignment(Alignment);
                        while (Angle > 90)
                        {
                            Angle -= 180;
                        }
                        while (Angle < -90)
                        {
                            Angle += 180;
                        }
                    }
                    Alignment = newAlign;
                }
            }

            /// <summary>
            /// Зеркалировать выравнивание
            /// </summary>
            protected ContentAlignment MirrorAlignment(ContentAlignment alignment)
            {
                // Swaps the top and bottom rows, keeps the middle row, and maps any value outside
                // the nine named alignments to TopLeft.
                switch (alignment)
                {
                    case ContentAlignment.TopLeft:
                        return ContentAlignment.BottomLeft;
                    case ContentAlignment.TopCenter:
                        return ContentAlignment.BottomCenter;
                    case ContentAlignment.TopRight:
                        return ContentAlignment.BottomRight;
                    case ContentAlignment.MiddleLeft:
                    case ContentAlignment.MiddleCenter:
                    case ContentAlignment.MiddleRight:
                        return alignment;
                    case ContentAlignment.BottomLeft:
                        return ContentAlignment.TopLeft;
                    case ContentAlignment.BottomCenter:
                        return ContentAlignment.TopCenter;
                    case ContentAlignment.BottomRight:
                        return ContentAlignment.TopRight;
                    default:
                        return ContentAlignment.TopLeft;
                }
            }

            /// <summary>
            /// Swaps left and right within each row; the centre column and any other value come
            /// back unchanged.
            /// </summary>
            private ContentAlignment CorrectAlignment(ContentAlignment alignment)
            {
                switch (alignment)
                {
                    case ContentAlignment.TopLeft:
                        return ContentAlignment.TopRight;
                    case ContentAlignment.TopRight:
                        return ContentAlignment.TopLeft;
                    case ContentAlignment.MiddleLeft:
                        return ContentAlignment.MiddleRight;
                    case ContentAlignment.MiddleRight:
                        return ContentAlignment.MiddleLeft;
                    case ContentAlignment.BottomLeft:
                        return ContentAlignment.BottomRight;
                    case ContentAlignment.BottomRight:
                        return ContentAlignment.BottomLeft;
                    default:
                        return alignment;
                }
            }

            /// <summary>
            /// Must run after ReadProperties. It turns the stored _fontIndex into a Font from the
            /// drawing's font list and keeps that list for WriteProperties.
            /// </summary>
            public override void PostDraftRead(Draft drawing)
            {
                Fonts = drawing.Fonts;
                Font = Fonts[_fontIndex];
            }

            protected override void WriteProperties(BinaryWriter writer)
            {
                base.WriteProperties(writer);
                // Null text is written as an empty string, so ReadString always has a value to
                // read back.
                writer.Write(Text ?? "");
                // The font is stored as its position in Fonts rather than by its attributes, so
                // Fonts must be set first, as PostDraftRead does.
                writer.Write(Fonts.IndexOf(Font));
                // Mirrored text stores its alignment negated, so text that is not mirrored is
                // written as before.
                writer.Write(Mirrored ? -(int)Alignment : (int)Alignment);
            }

            protected override void ReadProperties(BinaryReader reader)
            {
                base.ReadProperties(reader);
                Text = reader.ReadString();
                _fontIndex = reader.ReadInt32();
                int alignment = reader.ReadInt32();
                // ContentAlignment values are all positive (1 to 1024), so a negative value can
                // only mean mirrored text: −32 reads back as mirrored MiddleCenter.
                Mirrored = alignment < 0;
                Alignment = (ContentAlignment)Math.Abs(alignment);
            }

            /// <summary>
            /// Относительное смещение по осям в зависимости от выравнивания
            /// </summary>
            protected virtual SizeF CalcOffset(ContentAlignment alignment, SizeF size)
            {
                // The shift moves the anchor from the top-left corner of the text to the requested
                // point. For a 100 by 20 text, MiddleCenter gives (−50, −10) and BottomRight gives
                // (−100, −20); TopLeft needs no shift.
                SizeF offset = new SizeF();
                if (alignment != ContentAlignment.TopLeft)
                {
                    switch (alignment)
                    {
                        case ContentAlignment.TopCenter:
                        case ContentAlignment.MiddleCenter:
                        case ContentAlignment.BottomCenter:
                            offset.Width = -size.Width / 2;
                            break;
                        case ContentAlignment.TopRight:
                        case ContentAlignment.MiddleRight:
                        case ContentAlignment.BottomRight:
                            offset.Width = -size.Width;
                            break;
                    }
                    switch (Alignment)
                    {
                        case ContentAlignment.MiddleLeft:
                        case ContentAlignment.MiddleCenter:
                        case ContentAlignment.MiddleRight:
                            offset.Height = -size.Height / 2;
                            break;
                        case ContentAlignment.BottomLeft:
                        case ContentAlignment.BottomCenter:
                        case ContentAlignment.BottomRight:
                            offset.Height = -size.Height;
                            break;
                    }
                }
                return offset;
            }

            /// <summary>
            /// Property identifiers offered for this entity; the mirror flag is not among them.
            /// </summary>
            public override int[] GetProperties()
            {
                return new Int32[]
                {
                        Property.ID_ID,
                        Property.ID_LOCATION,
                        Property.ID_STRING,
                        Property.ID_STRING_FONT_NAME,
                        Property.ID_STRING_FONT_SIZE,
                        Property.ID_STRING_FONT_STYLE,
                        Property.ID_ANGLE,
                        Property.ID_STRING_ALIGNMENT
                    };
            }

            internal override Pen GetPen(Matrix matrix)
            {
                // Same pen choice as Render: the foreground's pen for the given view matrix, or
                // otherwise the shared transparent pen.
                return Foreground != null ? Foreground.GetPen(matrix) : _defaultPen;
            }
        }
    }
}
