/*
 * Outline style that draws with a pen of a given width, color and dash style, optionally
 * overridden by a custom dash pattern. GetPen copies these settings into one static Pen shared by
 * all instances and scales it by the view matrix, while Scale changes only the width. Properties
 * are streamed after the base ID. The static helpers turn a pattern into space-separated text and
 * back using Property.NumberFormat, and IsBadPattern checks such text before it is used.
 */
using System;
using System.IO;
using System.Text;
using System.Drawing;
using System.Drawing.Drawing2D;

namespace weldeMex.drasaVo
{
    ///<summary>
    ///Заливка рисунка контуром
    ///</summary>
    public class PenForeground : Foreground
    {
        protected internal override int ID
        {
            get { return FOREGROUND_PEN; }
        }

        public float Width
        {
            get;
            set;
        }

        public Color Color
        {
            get;
            set;
        }

        public DashStyle Style
        {
            get;
            set;
        }

        public float[] DashPattern
        {
            get;
            set;
        }

        public PenForeground()
        {
            Width = 0;
            Color = Color.Black;
            Style = DashStyle.Solid;
            DashPattern = null;
        }

        public override Foreground Clone()
        {
            // MemberwiseClone would leave both objects on the same pattern array, so the array is
            // copied.
            PenForeground f = (PenForeground)base.Clone();
            if (f.DashPattern != null)
                f.DashPattern = (float[])f.DashPattern.Clone();
            return f;
        }

        public override bool IsEqual(Foreground foreground)
        {
            if (foreground is PenForeground)
            {
                PenForeground f = (PenForeground)foreground;
                if (f.ID != ID || f.Width != Width || f.Color != Color || f.Style != Style)
                    return false;
                // Patterns match when both are null, or when both have the same length and the
                // same values; one null and one not falls through to false.
                if (f.DashPattern == null)
                {
                    if (DashPattern == null)
                        return true;
                }
                else if (DashPattern != null && DashPattern.Length == f.DashPattern.Length)
                {
                    for (int i = 0; i < DashPattern.Length; i++)
                        if (f.DashPattern[i] != DashPattern[i])
                            return false;
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Every instance fills and returns the same static _pen, so the result is valid only until
        /// the next GetPen call and must not be disposed by the caller.
        /// </summary>
        public override Pen GetPen(Matrix matrix)
        {
            _pen.Color = Color;
            _pen.Width = Width;
            if (DashPattern == null)
                _pen.DashStyle = Style;
            else
            {
                // A custom pattern overrides Style.
                _pen.DashStyle = System.Drawing.Drawing2D.DashStyle.Custom;
                _pen.DashPattern = DashPattern;
            }
            // Width is multiplied by the matrix's first element, its horizontal scale when there
            // is no rotation: width 2 with Elements[0] = 3 draws 6 wide.
            if (matrix != null)
                _pen.Width *= matrix.Elements[0];
            return _pen;
        }

        public override void Scale(PointF center, float scale)
        {
            Width *= scale;
        }

        /// <summary>
        /// Each value is followed by one space, so {2, 1} gives "2 1 " in the digits
        /// Property.NumberFormat produces; ParsePattern trims that trailing space. A null pattern
        /// gives an empty string.
        /// </summary>
        public static string PenPatternToString(float[] pattern)
        {
            if (pattern != null)
            {
                StringBuilder builder = new StringBuilder();

                for (int i = 0; i < pattern.Length; i++)
                    builder.Append(pattern[i].ToString(Property.NumberFormat) + ' ');

                return builder.ToString();
            }

            return "";
        }

        public static float[] ParsePattern(string str)
        {
            // Empty or blank text means no pattern (null). Values must be separated by single
            // spaces, because a double space yields an empty token and float.Parse throws
            // FormatException.
            str = str.Trim();

            if (str == "")
                return null;

            string[] tokens = str.Split(' ');
            float[] pattern = new float[tokens.Length];

            for (int i = 0; i < tokens.Length; i++)
                pattern[i] = float.Parse(tokens[i], Property.NumberFormat);

            return pattern;
        }

        public static bool IsEqual(string pattern1, string pattern2)
        {
            // Empty strings give null here; two empty strings count as equal.
            float[] f1 = ParsePattern(pattern1);
            float[] f2 = ParsePattern(pattern2);

            if (f1 == null || f2 == null)
                return f1 == f2;

            // Patterns of different length differ.
            if (f1.Length == f2.Length)
            {
                for (int i = 0; i < f1.Length; i++)
                    if (f1[i] != f2[i])
                        return false;
            }
            else
                return false;

            return true;
        }

        /// <summary>
        /// Text is bad when it holds no values or when any value is 0.001 or less, as in "2 0".
        /// Text that does not parse throws instead of returning true.
        /// </summary>
        public static bool IsBadPattern(string pattern)
        {
            float[] f = ParsePattern(pattern);

            if (f == null || f.Length == 0)
                return true;

            foreach (float pat in f)
                if (pat <= 0.001)
                    return true;

            return false;
        }

        protected override void WriteProperties(BinaryWriter writer)
        {
            writer.Write(Width);
            writer.Write(Color.ToArgb());
            writer.Write((int)Style);
            // A null pattern is written as length 0, and ReadProperties turns length 0 back into
            // null, so an empty array also reads back as null.
            writer.Write(DashPattern == null ? 0 : DashPattern.Length);
            if (DashPattern != null)
            {
                foreach (float pat in DashPattern)
                    writer.Write(pat);
            }
        }

        protected override void ReadProperties(BinaryReader reader)
        {
            Width = reader.ReadSingle();
            Color = Color.FromArgb(reader.ReadInt32());
            Style = (DashStyle)reader.ReadInt32();
            int length = reader.ReadInt32();
            if (length == 0)
                DashPattern = null;
            else
            {
                System.Collections.Generic.List<float> pattern = 
                    new System.Collections.Generic.List<float>();
                while (length-- > 0)
                    pattern.Add(reader.ReadSingle());
                DashPattern = pattern.ToArray();
            }
        }

        private static Pen _pen = new Pen(Color.Black, 0.0f);
    }
}
