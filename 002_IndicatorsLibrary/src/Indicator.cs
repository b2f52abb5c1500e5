/*
 * Drives the on-screen indicators by copying values from a parameterized block's property list
 * onto the drawing entities the block contains, each time Execute is called. Every indicator first
 * checks the block's status fields in a fixed order (repair, then fault, then bad quality). It
 * uses the result to pick property indices for colors, texts, fonts or sizes, and writes them onto
 * children at fixed positions in the block. Indicator supplies typed accessors that cast
 * Properties[index] to the expected property class, plus helpers for fill and outline. The "Int"
 * subclasses call their parent's set with diff 1, which moves every property index up by one, and
 * take the boolean from a bit of an integer instead of a bool. FloatRectAgeArrow keeps the
 * previous value in block.Tag between calls, and every class depends on the block's property and
 * child layout matching its hard-coded indices.
 */
using System;
using System.Drawing;
using weldeMex.drasaVo;

namespace IndicatorsLibrary
{
    // Базовый класс индикаторов
    public abstract class Indicator : IParameterizator
    {
        /// <summary>
        /// Default does nothing; each concrete indicator overrides this, and the host passes in the
        /// block whose entities are updated in place.
        /// </summary>
        public virtual void Execute(ParameterizedBlock block, Draft draft)
        {
            // Базовая реализация ничего не делает
        }

        // Проверка общих субпараметров 
        protected bool isBad(ParameterizedBlock block)
        {
            // Exactly 192 is the only value treated as good quality, so any other value in
            // property 4 marks the block as bad.
            return ((PropertyInt32)block.Properties[4]).Value != 192;
        }

        /// <summary>
        /// Derived indicators test repair first, then fault, then bad, so when several flags are
        /// set the repair index wins.
        /// </summary>
        protected bool isFault(ParameterizedBlock block)
        {
            // Reads the bool in property 6; a different property class in that slot throws
            // InvalidCastException.
            return ((PropertyBool)block.Properties[6]).Value;
        }

        /// <summary>
        /// Repair flag in property 7; it has the highest priority of the three status checks.
        /// </summary>
        protected bool isRepair(ParameterizedBlock block)
        {
            return ((PropertyBool)block.Properties[7]).Value;
        }

        // Установка видимости контура
        protected void setForeVisibility(Entity entity, bool value)
        {
            ((PenForeground)entity.Foreground).Color = value ? Color.Black : Color.Transparent;
        }

        // Установка цвета фона
        protected void setBackColor(Entity entity, Color color)
        {
            // Only the named Color.Transparent is equal here under System.Drawing's Color
            // equality; an ARGB color with zero alpha does not match and gets a solid background.
            if (color == Color.Transparent)
            {
                // Removing the background instead of painting it transparent means the next
                // non-transparent call must build a new SolidBackground.
                if (entity.Background != null)
                {
                    // Dispose is called before the reference is dropped so the released
                    // background's resources are freed right away.
                    entity.Background.Dispose();
                    entity.Background = null;
                }
            }
            else
            {
                // The existing background is cast to SolidBackground, so a background of another
                // kind set elsewhere throws here.
                if (entity.Background == null)
                    entity.Background = new SolidBackground(color);
                else
                    ((SolidBackground)entity.Background).Color = color;
            }
        }

        // Получение цвета из субпараметра
        protected Color getColor(ParameterizedBlock block, int index)
        {
            // Each accessor casts without checking, so the property at index must be of the
            // matching class.
            return ((PropertyColor)block.Properties[index]).Value;
        }

        // Получение бита целого значения
        protected bool getBit(ParameterizedBlock block, int bitIndex)
        {
            // The integer comes from property 3, and the bit number comes from the property at
            // bitIndex, not from bitIndex itself. For example, with value 10 (binary 1010), bit
            // number 1 gives (10>>1)&1 = 1, so true; bit number 2 gives 0, so false.
            int value = ((PropertyInt32)block.Properties[3]).Value;
            int index = ((PropertyInt32)block.Properties[bitIndex]).Value;
            // C# masks an int shift count to its low 5 bits, so bit number 33 acts like 1.
            return ((value >> index) & 1) == 1;
        }

        // Проверка логического параметра истинности
        protected bool isTrue(ParameterizedBlock block)
        {
            // Property 3 holds a bool for plain indicators and an Int32 for the Int variants; the
            // block kind decides which reader is valid.
            return ((PropertyBool)block.Properties[3]).Value;
        }

        // Получение субсвойства
        protected float getFloatValue(ParameterizedBlock block, int index)
        {
            // Reads a float that is later used as a size, limit, angle or tolerance.
            return ((PropertySingle)block.Properties[index]).Value;
        }

        // Получение субсвойства
        protected bool getBoolValue(ParameterizedBlock block, int index)
        {
            return ((PropertyBool)block.Properties[index]).Value;
        }

        // Получение субсвойства
        protected string getString(ParameterizedBlock block, int index)
        {
            // Used for status texts, plain display texts and fallback texts.
            return ((PropertyString)block.Properties[index]).Value;
        }

        // Получение субсвойства
        protected int getIntValue(ParameterizedBlock block, int index)
        {
            return ((PropertyInt32)block.Properties[index]).Value;
        }

        // Получение субсвойства
        protected Font getFont(ParameterizedBlock block, int index)
        {
            return ((PropertyFont)block.Properties[index]).Value;
        }

        // Получение субсвойства
        protected string getFormat(ParameterizedBlock block, int index)
        {
            // Returns the format passed to block.Format together with a float value.
            return ((PropertyFormat)block.Properties[index]).Value; 
        }

        // Проверка на давность
        protected bool isOld(ParameterizedBlock block, int index)
        {
            // The block counts as stale once its timestamp plus the tolerance in seconds is
            // earlier than local now. For example, with time 12:00:00 and tolerance 30, it turns
            // old after 12:00:30.
            DateTime d1 = getTime(block);
            float tolerance = getFloatValue(block, index);
            return d1 + TimeSpan.FromSeconds(tolerance) < DateTime.Now;
        }

        // Получение субсвойства
        protected DateTime getTime(ParameterizedBlock block)
        {
            // Property 5 always holds the timestamp that isOld compares against.
            return ((PropertyDateTime)block.Properties[5]).Value;
        }
    }

    // Дискретная надпись
    public class BoolLabel : Indicator
    {
        /// <summary>
        /// Plain variant: the value comes from the bool in property 3 and diff is 0.
        /// </summary>
        public override void Execute(ParameterizedBlock block, Draft draft)
        {
            set(block, 0, isTrue(block));
        }

        /// <summary>
        /// diff moves the font, text and color indices together. The Int variant passes 1 because
        /// its block has one more property (the bit number at 8) in front of them.
        /// </summary>
        protected void set(ParameterizedBlock block, int diff, bool value)
        {
            int baseColorIndex;
            // Status index 13/12/11 overrides the value; otherwise true picks 9 and false picks
            // 10.
            if (isRepair(block))
                baseColorIndex = 13;
            else if (isFault(block))
                baseColorIndex = 12;
            else if (isBad(block))
                baseColorIndex = 11;
            else if (value)
                baseColorIndex = 9;
            else
                baseColorIndex = 10;

            // Child 0 must be a StringEntity; otherwise the as-cast gives null and the next line
            // throws.
            StringEntity label = block[0] as StringEntity;
            label.Font = getFont(block, 8 + diff);
            // Text sits at base+diff and background color at base+5+diff. For example, for true
            // with diff 0 these are text 9 and color 14; for false with diff 1 they are text 11,
            // color 16 and font 9.
            label.Text = getString(block, baseColorIndex + diff);
            setBackColor(label, getColor(block, baseColorIndex + 5 + diff));
        }
    }

    // Дискретная надпись целого значения
    public class BoolLabelInt : BoolLabel
    {
        /// <summary>
        /// Int variant: the value is the bit of property 3 selected by property 8, and all other
        /// indices move up by one.
        /// </summary>
        public override void Execute(ParameterizedBlock block, Draft draft)
        {
            set(block, 1, getBit(block, 8));
        }
    }

    // Дискретный прямоугольник
    public class BoolRect : Indicator
    {
        /// <summary>
        /// Uses the bool in property 3 and diff 0.
        /// </summary>
        public override void Execute(ParameterizedBlock block, Draft draft)
        {
            set(block, 0, isTrue(block));
        }

        /// <summary>
        /// Status indices are 14/13/12, and value indices are 10 for true and 11 for false, each
        /// plus diff.
        /// </summary>
        protected void set(ParameterizedBlock block, int diff, bool value)
        {
            int baseColorIndex;
            if (isRepair(block))
                baseColorIndex = 14;
            else if (isFault(block))
                baseColorIndex = 13;
            else if (isBad(block))
                baseColorIndex = 12;
            else if (value)
                baseColorIndex = 10;
            else
                baseColorIndex = 11;

            // The rectangle is sized from properties 8/9 (9/10 for Int) on every call before it is
            // colored.
            ksRectangle rectangle = block[0] as ksRectangle;
            rectangle.Width = getFloatValue(block, 8 + diff);
            rectangle.Height = getFloatValue(block, 9 + diff);
            Color color = getColor(block, baseColorIndex + diff);
            setBackColor(rectangle, color);
        }
    }

    // Дискретный прямоугольник целого значения
    public class BoolRectInt : BoolRect
    {
        /// <summary>
        /// Bit number from property 8; width, height and color indices move up by one.
        /// </summary>
        public override void Execute(ParameterizedBlock block, Draft draft)
        {
            set(block, 1, getBit(block, 8));
        }
    }

    // Дискретный псевдо флаговая кнопка
    public class BoolCheckBox : Indicator
    {
        /// <summary>
        /// Plain variant reading the bool in property 3.
        /// </summary>
        public override void Execute(ParameterizedBlock block, Draft draft)
        {
            set(block, 0, isTrue(block));
        }

        /// <summary>
        /// The value never picks a color. It only decides whether the check-mark line in child 1 is
        /// drawn.
        /// </summary>
        protected void set(ParameterizedBlock block, int diff, bool value)
        {
            ksRectangle rectangle = block[0] as ksRectangle;
            Line line = block[1] as Line;
            // -1 marks the normal state with no status color.
            int baseColorIndex;
            if (isRepair(block))
                baseColorIndex = 10;
            else if (isFault(block))
                baseColorIndex = 9;
            else if (isBad(block))
                baseColorIndex = 8;
            else
                baseColorIndex = -1;

            // Normal state removes the fill; an abnormal status fills from property 10/9/8 plus
            // diff.
            setBackColor(rectangle, baseColorIndex == -1 ? Color.Transparent : getColor(block, baseColorIndex + diff));
            // Under an abnormal status the mark is hidden whatever the value, so only the status
            // color shows.
            setForeVisibility(line, baseColorIndex == -1 ? value : false);
        }
    }

    // Дискретный псевдо флаговая кнопка целого значения
    public class BoolCheckBoxInt : BoolCheckBox
    {
        public override void Execute(ParameterizedBlock block, Draft draft)
        {
            set(block, 1, getBit(block, 8));
        }
    }

    // Дискретный круг
    public class BoolCircle : Indicator
    {
        /// <summary>
        /// Plain variant reading the bool in property 3.
        /// </summary>
        public override void Execute(ParameterizedBlock block, Draft draft)
        {
            set(block, 0, isTrue(block));
        }

        /// <summary>
        /// Status indices are 12/11/10, and the value picks 8 for true or 9 for false, each plus
        /// diff.
        /// </summary>
        protected void set(ParameterizedBlock block, int diff, bool value)
        {
            int baseColorIndex;
            if (isRepair(block))
                baseColorIndex = 12;
            else if (isFault(block))
                baseColorIndex = 11;
            else if (isBad(block))
                baseColorIndex = 10;
            else if (value)
                baseColorIndex = 8;
            else
                baseColorIndex = 9;

            // The circle is child 0, and only its fill changes.
            setBackColor(block[0], getColor(block, baseColorIndex + diff));
        }
    }

    // Дискретный круг целого значения
    public class BoolCircleInt : BoolCircle
    {
        /// <summary>
        /// Int variant: bit number from property 8, and color indices move up by one.
        /// </summary>
        public override void Execute(ParameterizedBlock block, Draft draft)
        {
            set(block, 1, getBit(block, 8));
        }

    }

    /// <summary>
    /// Dual-state indicator: a circle that is filled only for an abnormal status, plus a child
    /// block that is rotated to show the value.
    /// </summary>
    public class BoolChatter : Indicator
    {
        public override void Execute(ParameterizedBlock block, Draft draft)
        {
            set(block, 0, isTrue(block));
        }

        protected void set(ParameterizedBlock block, int diff, bool value)
        {
            // Child 0 must be a Circle and child 1 a Block.
            Circle circle = block[0] as Circle;
            Block chatter = block[1] as Block;
            // -1 means normal: no fill, and only the rotation carries the state.
            int index;
            if (isRepair(block))
                index = 10;
            else if (isFault(block))
                index = 9;
            else if (isBad(block))
                index = 8;
            else
                index = -1;
            // Status colors come from property 10/9/8 plus diff.
            setBackColor(circle, index == -1 ? Color.Transparent : getColor(block, index + diff));
            // True gives angle 0 and false gives 90; the rotation is applied even under an
            // abnormal status.
            chatter.Angle = value ? 0 : 90;
        }
    }

    // Дискретный чаттер целого значения
    public class BoolChatterInt : BoolChatter
    {
        /// <summary>
        /// Bit number from property 8, and the status color indices move up by one.
        /// </summary>
        public override void Execute(ParameterizedBlock block, Draft draft)
        {
            set(block, 1, getBit(block, 8));
        }

    }

    // Аналоговая надпись
    public class FloatLabel : Indicator
    {
        /// <summary>
        /// Shows either a status text or the formatted float value.
        /// </summary>
        public override void Execute(ParameterizedBlock block, Draft draft)
        {
            // Repair, fault and bad select texts 12, 11 and 10; -1 means the value is shown.
            int index;
            if (isRepair(block))
                index = 12;
            else if (isFault(block))
                index = 11;
            else if (isBad(block))
                index = 10;
            else
                index = -1;

            string result;
            // block.Format turns the float in property 3 into text using the format in property 9.
            if (index == -1)
                result = block.Format(getFloatValue(block, 3), getFormat(block, 9));
            else
                result = getString(block, index);
            StringEntity label = block[0] as StringEntity;
            label.Font = getFont(block, 8);
            label.Text = result;
        }
 

    }

    // Аналоговый прямоугольник
    public class FloatRect : Indicator
    {
        /// <summary>
        /// The rectangle's size is set from properties 8/9 before its color is chosen.
        /// </summary>
        public override void Execute(ParameterizedBlock block, Draft draft)
        {
            ksRectangle rectangle = block[0] as ksRectangle;
            rectangle.Width = getFloatValue(block, 8);
            rectangle.Height = getFloatValue(block, 9);
            // The value in property 3 is compared against two bands: properties 15 and 12 are the
            // outer low and high limits, and 14 and 13 are the inner ones.
            float value = getFloatValue(block, 3);
            int colorIndex;
            // For example, with 15=0, 14=10, 13=90 and 12=100: value -5 or 120 gives 16, 5 or 95
            // gives 17, and 50 gives 18. A NaN value fails every comparison and gives 18.
            if (isRepair(block))
                colorIndex = 21;
            else if (isFault(block))
                colorIndex = 20;
            else if (isBad(block))
                colorIndex = 19;
            else if (value < getFloatValue(block, 15))
                colorIndex = 16;
            else if (value > getFloatValue(block, 12))
                colorIndex = 16;
            else if (value < getFloatValue(block, 14))
                colorIndex = 17;
            else if (value > getFloatValue(block, 13))
                colorIndex = 17;
            else
                colorIndex = 18;

            // The fill comes from the chosen color index; 16 to 18 are limit colors and 19 to 21
            // are status colors.
            setBackColor(rectangle, getColor(block, colorIndex));
            StringEntity label = block[1] as StringEntity;
            label.Font = getFont(block, 10);
            string text;
            // Only the status cases reach 19 or above, and their texts sit three slots further on
            // (22 to 24). Otherwise the formatted value is shown using the format in property 11.
            if (colorIndex >= 19)
                text = getString(block, colorIndex + 3);
            else
                text = block.Format(value, getFormat(block, 11));
            label.Text = text;
            // The label is re-centered on every call because the rectangle size may have changed
            // from properties 8/9.
            label.Location = new PointF(rectangle.Width / 2, rectangle.Height / 2);
        }
    }

    // Аналоговый прямоугольник с индикацией давности
    public class FloatRectAge : Indicator
    {
        /// <summary>
        /// Same scheme as FloatRect with every limit color index one higher, plus a staleness
        /// check.
        /// </summary>
        public override void Execute(ParameterizedBlock block, Draft draft)
        {
            ksRectangle rectangle = block[0] as ksRectangle;
            rectangle.Width = getFloatValue(block, 8);
            rectangle.Height = getFloatValue(block, 9);
            float value = getFloatValue(block, 3);
            int colorIndex;
            if (isRepair(block))
                colorIndex = 22;
            else if (isFault(block))
                colorIndex = 21;
            else if (isBad(block))
                colorIndex = 20;
            else if (isOld(block, 16))
                colorIndex = 23;
            else if (value < getFloatValue(block, 15))
                colorIndex = 17;
            else if (value > getFloatValue(block, 12))
                colorIndex = 17;
            else if (value < getFloatValue(block, 14))
                colorIndex = 18;
            else if (value > getFloatValue(block, 13))
                colorIndex = 18;
            else
                colorIndex = 19;

            setBackColor(rectangle, getColor(block, colorIndex));
            StringEntity label = block[1] as StringEntity;
            label.Font = getFont(block, 10);
            string text;
            // 20 to 22 (status) and 23 (stale) show the text four slots on, 24 to 27; otherwise
            // the value is formatted with the format in property 11.
            if (colorIndex >= 20)
                text = getString(block, colorIndex + 4);
            else
                text = block.Format(value, getFormat(block, 11));
            label.Text = text;
            label.Location = new PointF(rectangle.Width / 2, rectangle.Height / 2);
        }
    }

    // Аналоговый прямоугольник с индикацией давности и стрелкой
    public class FloatRectAgeArrow : FloatRectAge
    {
        /// <summary>
        /// Adds a trend arrow (child 2) that shows whether the value last rose or fell.
        /// </summary>
        public override void Execute(ParameterizedBlock block, Draft draft)
        {
            // The base call runs first so the rectangle already has this call's size when the
            // arrow is positioned.
            base.Execute(block, draft);

            // Получение блоков-субсвойств
            Block arrow = (Block)block[2];

            // Under a status flag or stale data, the previous value is dropped so the first good
            // value afterwards is not compared with one from before the gap.
            if (isRepair(block) || isFault(block) || isBad(block) || isOld(block, 16))
            {
                block.Tag = null;
                arrow.Visible = false;
            }
            else
            {
                arrow.Visible = true;
                float value = getFloatValue(block, 3);
                // Tag holds the previous value as a boxed float and must not hold any other type.
                // On the first good call it is null, so the value is only stored.
                if (block.Tag != null)
                {
                    float lastValue = (float)block.Tag;
                    // For example, last 5 and now 3 gives 180, showing a fall. Equal values leave
                    // the angle as it was, so the arrow keeps the last direction.
                    if (lastValue != value)
                        arrow.Angle = lastValue > value ? 180 : 0;
                }
                block.Tag = value;
            }

            // Позиционируем стрелку независимо от состояния
            ksRectangle rect = block[0] as ksRectangle;
            // The arrow sits 5 units inside the right edge, vertically centered, using the size
            // set in base.Execute.
            arrow.X = rect.Width - 5;
            arrow.Y = rect.Height / 2;
        }

    }



    // Надпись динамической величины
    public class StringIndicator : Indicator
    {
        /// <summary>
        /// Shows a string property with a chosen alignment and status-dependent background.
        /// </summary>
        public override void Execute(ParameterizedBlock block, Draft draft)
        {
            StringEntity entity = block[0] as StringEntity;
            entity.Font = getFont(block, 8);
            System.Drawing.ContentAlignment[] alignments = { System.Drawing.ContentAlignment.MiddleLeft,
                            System.Drawing.ContentAlignment.MiddleCenter,
                            System.Drawing.ContentAlignment.MiddleRight };
            // The enum's CurrentIndex must be 0, 1 or 2 (left, center, right); any other index
            // throws IndexOutOfRangeException.
            PropertyEnum property = block.Properties[9] as PropertyEnum;
            entity.Alignment = alignments[property.CurrentIndex];
            int index;
            if (isRepair(block))
                index = 12;
            else if (isFault(block))
                index = 11;
            else if (isBad(block))
                index = 10;
            else
                index = -1;

            // The normal state shows string property 3; status texts are 12/11/10.
            entity.Text = getString(block, index == -1 ? 3 : index);
            // Black background in the normal state; status backgrounds are read three slots after
            // the status text (15/14/13).
            setBackColor(entity, index == -1 ? Color.Black : getColor(block, index + 3));
        }

    }

    // Надпись динамической величины 5-й проход
    public class StringServer : Indicator
    {
        /// <summary>
        /// Shows string property 1, or the fallback text in property 9 when it is blank.
        /// </summary>
        public override void Execute(ParameterizedBlock block, Draft draft)
        {
            StringEntity entity = block[0] as StringEntity;
            entity.Font = getFont(block, 8);
            string text = getString(block, 1);
            // Trim covers whitespace-only values as well as empty ones.
            if (text == null || text.Trim() == "")
                text = getString(block, 9);

            entity.Text = text;
            System.Drawing.ContentAlignment[] alignments = { System.Drawing.ContentAlignment.MiddleLeft,
                            System.Drawing.ContentAlignment.MiddleCenter,
                            System.Drawing.ContentAlignment.MiddleRight };
            // Alignment comes from enum property 10, which must also be in the range 0 to 2.
            PropertyEnum property = block.Properties[10] as PropertyEnum;
            entity.Alignment = alignments[property.CurrentIndex];
        }

    }

    // Надпись динамической величины 6-й проход
    public class StringTag : Indicator
    {
        /// <summary>
        /// Same as StringServer but the main text is string property 2.
        /// </summary>
        public override void Execute(ParameterizedBlock block, Draft draft)
        {
            StringEntity entity = block[0] as StringEntity;
            entity.Font = getFont(block, 8);
            string text = getString(block, 2);
            if (text == null || text.Trim() == "")
                text = getString(block, 9);

            entity.Text = text;
            System.Drawing.ContentAlignment[] alignments = { System.Drawing.ContentAlignment.MiddleLeft,
                            System.Drawing.ContentAlignment.MiddleCenter,
                            System.Drawing.ContentAlignment.MiddleRight };
            PropertyEnum property = block.Properties[10] as PropertyEnum;
            entity.Alignment = alignments[property.CurrentIndex];
        }

    }

    // Столбиковый индикатор 1-й вариант
    public class ColumnIndicator1 : Indicator
    {

        /// <summary>
        /// Horizontal bar: child 0 is the background track and child 1 is the value bar.
        /// </summary>
        public override void Execute(ParameterizedBlock block, Draft draft)
        {
            // Status indices are 16/15/14; -1 means normal.
            int baseIndex;
            if (isRepair(block))
                baseIndex = 16;
            else if (isFault(block))
                baseIndex = 15;
            else if (isBad(block))
                baseIndex = 14;
            else
                baseIndex = -1;

            float width = getFloatValue(block, 8);
            float kScale = getFloatValue(block, 9);
            Line back = block[0] as Line;
            // PointF is a value type, so the end point is copied, changed and assigned back;
            // changing the copy alone would not move the line.
            PointF location = back[1];
            // The track always spans kScale (property 9) units from the line's origin.
            location.X = back.X + kScale;
            back[1] = location;
            PenForeground fore = back.Foreground as PenForeground;
            fore.Width = width;
            // The track takes color 13 in the normal state and the status color otherwise.
            fore.Color = getColor(block, baseIndex == -1 ? 13 : baseIndex);
            Line line = block[1] as Line;
            location = line[1];
            // In the normal state the value is clamped to [min, max] and mapped linearly onto the
            // track length. For example, with kScale 100, min 0, max 50 and value 20, k=2 and the
            // end lies 40 units from the origin.
            if (baseIndex == -1)
            {
                float value = getFloatValue(block, 3);
                float max = getFloatValue(block, 10);
                float min = getFloatValue(block, 11);
                // With max equal to min this float division yields infinity or NaN rather than
                // throwing.
                float k = kScale / (max - min);
                if (value > max) value = max;
                if (value < min) value = min;
                location.X = line.X + k * (value - min);
                line[1] = location;
                fore = line.Foreground as PenForeground;
                fore.Width = width;
                fore.Color = getColor(block, 12);
            }
            else
            {
                // Under a status flag the bar collapses to zero length by moving its end onto its
                // first point; its pen color is left as it was.
                location.X = line[0].X;
                line[1] = location;
            }
        }

    }

    // Столбиковый индикатор 2-й вариант
    public class ColumnIndicator2 : Indicator
    {
        /// <summary>
        /// Bar with nominal and reactor limit zones: child 0 is the track, children 1 to 4 are zone
        /// lines and child 5 is the value bar.
        /// </summary>
        public override void Execute(ParameterizedBlock block, Draft draft)
        {
            float width = getFloatValue(block, 8);
            float backValue = getFloatValue(block, 9);
            float maxValue = getFloatValue(block, 10);
            float minValue = getFloatValue(block, 11);
            // k converts scale units to drawing units. For example, with backValue 200, min 0 and
            // max 100, k=2.
            float k = backValue / (maxValue - minValue);
            bool repair = isRepair(block);
            bool fault = isFault(block);
            bool bad = isBad(block);
            Line back = block[0] as Line;
            Color baseColor;
            if (repair)
                baseColor = getColor(block, 22);
            else if (fault)
                baseColor = getColor(block, 21);
            else if (bad)
                baseColor = getColor(block, 20);
            else
                baseColor = getColor(block, 19);
            // The track is drawn from min to max, so its length equals backValue.
            SetRect(back, maxValue, minValue, k, baseColor, width);
            // Under any status flag every child except the track is hidden, leaving only the
            // status-colored track.
            if (repair || fault || bad)
            {
                for (int i = 1; i < block.Count; i++)
                {
                    block[i].Visible = false;
                }
            }
            else
            {
                for (int i = 1; i < block.Count; i++)
                {
                    block[i].Visible = true;
                }
                // The value is clamped into [min, max] before drawing, so the bar never runs past
                // the track.
                float value = getFloatValue(block, 3);
                if (value > maxValue)
                    value = maxValue;
                if (value < minValue)
                    value = minValue;
                float nomMax = getFloatValue(block, 12);
                float nomMin = getFloatValue(block, 13);
                float reactorMax = getFloatValue(block, 14);
                float reactorMin = getFloatValue(block, 15);
                Color foreColor1 = getColor(block, 17);
                Color foreColor2 = getColor(block, 18);
                float startPosition = back[1].X;
                SetRect(block[1] as Line, reactorMax, minValue, k, foreColor2, width);
                Line line = block[2] as Line;
                SetRect(line, maxValue - nomMin + minValue, minValue, k, foreColor2, width);
                line.Move(startPosition - line[1].X, 0);
                SetRect(block[3] as Line, reactorMin, minValue, k, foreColor1, width);
                line = block[4] as Line;
                SetRect(line, maxValue - nomMax + minValue, minValue, k, foreColor1, width);
                line.Move(startPosition - line[1].X, 0);
                baseColor = getColor(block, 16);
                // The value bar is drawn last from property 3, in color 16.
                SetRect(block[5] as Line, value, minValue, k, baseColor, width);
            }
        }

        /// <summary>
        /// Sets the line's end point to k*(value-min) from its origin and applies pen width and
        /// color; the pen must be a PenForeground.
        /// </summary>
        private void SetRect(Line line, float value, float min, float k, Color color, float width)
        {
            PointF location = line[1];
            location.X = line.X + k * (value - min);
            line[1] = location;
            PenForeground fore = line.Foreground as PenForeground;
            fore.Width = width;
            fore.Color = color;
        }
    }

    // Столбиковый индикатор 3-й вариант
    public class ColumnIndicator3 : ColumnIndicator1
    {
        /// <summary>
        /// Adds a marker block (child 2) at the tip of ColumnIndicator1's value bar.
        /// </summary>
        public override void Execute(ParameterizedBlock block, Draft draft)
        {
            base.Execute(block, draft);
            Block start = (Block)block[2];
            // Under a status flag the marker is hidden and left where it was.
            if (isRepair(block) || isFault(block) || isBad(block))
            {
                start.Visible = false;
                return;
            }
            start.Visible = true;
            Line line = block[1] as Line;
            // Сдвиг начала к концу линии
            PointF location = line[1];
            // Only X follows the tip; Y keeps whatever the block had.
            start.X = location.X;
        }
    }

    // Индикатор Арка для ручного управления 1-го прохода
    public class ArrowIndicator1 : Indicator
    {
        /// <summary>
        /// Maps the clamped value in property 3 onto an angle between properties 10 and 11.
        /// </summary>
        public override void Execute(ParameterizedBlock block, Draft draft)
        {
            float value = getFloatValue(block, 3);
            float max = getFloatValue(block, 8);
            float min = getFloatValue(block, 9);
            float minAngle = getFloatValue(block, 10);
            float maxAngle = getFloatValue(block, 11);
            // The degrees per unit are computed from the limits before clamping. For example, with
            // min 0, max 100, minAngle -45 and maxAngle 45 it is 0.9, so 50 gives 0 and 150 is
            // clamped to 45.
            float unitAngle = (maxAngle - minAngle) / (max - min);
            if (value > max) value = max;
            if (value < min) value = min;
            ((AngleEntity)block[0]).Angle = minAngle + (value - min) * unitAngle;
        }

    }

    // Индикатор Арка для АРМ управления 2-го прохода 
    public class ArrowIndicator2 : Indicator
    {
        /// <summary>
        /// Sets five arcs from fixed parameters only; the block's value in property 3 is not read.
        /// </summary>
        public override void Execute(ParameterizedBlock block, Draft draft)
        {
            // Получение параметров
            float limitMinAngle = getFloatValue(block, 8);
            float limitMaxAngle = getFloatValue(block, 9);
            float setpointMinAngle = getFloatValue(block, 10);
            float setpointMaxAngle = getFloatValue(block, 11);
            Color limitLowColor = getColor(block, 12);
            Color limitHighColor = getColor(block, 13);
            Color setpointColor = getColor(block, 14);
            float setpointLowLimit = getFloatValue(block, 15);
            float setpointHighLimit = getFloatValue(block, 16);
            float limitLowLimit = getFloatValue(block, 17);
            float limitHighLimit = getFloatValue(block, 18);
            // The pen width in property 19 is shared by all five arcs.
            float width = getFloatValue(block, 19);

            // Расчет масштаба угла
            float angleScale = (setpointMaxAngle - setpointMinAngle) / (limitMinAngle - limitMaxAngle);

            // Настройка дуги уставки
            Arc arc1 = (Arc)block[0];
            // Arc 1 (child 0) spans the whole range from setpointMinAngle to setpointMaxAngle.
            SetArc(arc1, setpointMinAngle, setpointMaxAngle - setpointMinAngle, width, setpointColor);

            // Настройка дуги LimitLowLimit
            Arc arc2 = (Arc)block[1];
            // For example, with setpointMin 0, setpointMax 90, limitMinAngle 0 and limitMaxAngle
            // 100, angleScale is -0.9, and limitLowLimit 80 gives (80-100)*-0.9 = 18 degrees from
            // the start angle.
            SetArc(arc2, setpointMinAngle, (limitLowLimit - limitMaxAngle) * angleScale, width, limitHighColor);

            // Настройка дуги LimitHighLimit
            Arc arc4 = (Arc)block[3];
            // Child 3 is set here and child 2 below; each arc depends only on the parameters, so
            // the order of these calls does not matter.
            SetArc(arc4, setpointMinAngle, (limitHighLimit - limitMaxAngle) * angleScale, width, limitLowColor);

            // Настройка дуги SetpointHighLimit
            Arc arc3 = (Arc)block[2];
            // Arcs 3 and 5 start at setpointMaxAngle and measure from limitMinAngle. With the
            // numbers above, setpointHighLimit 20 gives -18, a negative central angle.
            SetArc(arc3, setpointMaxAngle, (setpointHighLimit - limitMinAngle) * angleScale, width, limitHighColor);

            // Настройка дуги SetpointLowLimit
            Arc arc5 = (Arc)block[4];
            SetArc(arc5, setpointMaxAngle, (setpointLowLimit - limitMinAngle) * angleScale, width, limitLowColor);
        }

        /// <summary>
        /// The arc's foreground must be a PenForeground; otherwise the as-cast gives null and
        /// setting the width throws.
        /// </summary>
        private void SetArc(Arc arc, float startAngle, float centralAngle, float width, Color color)
        {
            arc.StartAngle = startAngle; // Начальный угол
            arc.CentralAngle = centralAngle; // Общий угол дуги
            PenForeground fore = arc.Foreground as PenForeground;
            fore.Width = width; // Толщина дуги
            fore.Color = color; // Цвет дуги
        }
    }

    // 2D не масштабируемый
    public class Indicator2D_1 : Indicator
    {
        /// <summary>
        /// Places a circular marker inside a rectangle at a position set by two clamped values.
        /// </summary>
        public override void Execute(ParameterizedBlock block, Draft draft)
        {
            Circle circle = (Circle)block[1];
            // The marker is hidden under the base status flags, when bool property 15 or 14 is
            // set, or when Int32 property 12 is not 192, which is the same good-quality test isBad
            // applies to property 4.
            if (isRepair(block) || isFault(block) || isBad(block) ||
                getBoolValue(block, 15) || getBoolValue(block, 14) ||
                 getIntValue(block, 12) != 192)
            {
                circle.Visible = false;
            }
            else
            {
                circle.Visible = true;
                float value1 = getFloatValue(block, 3);
                float value2 = getFloatValue(block, 11);
                float min1 = getFloatValue(block, 18);
                float max1 = getFloatValue(block, 19);
                float min2 = getFloatValue(block, 20);
                float max2 = getFloatValue(block, 21);
                ksRectangle rectangle = (ksRectangle)block[0];
                Color color = getColor(block, 16);
                // An outline pen is created on demand, but the rectangle and circle must already
                // have SolidBackground fills or the casts below throw.
                if (rectangle.Foreground == null)
                    rectangle.Foreground = new PenForeground();
                ((SolidBackground)rectangle.Background).Color = color;
                ((PenForeground)rectangle.Foreground).Color = color;
                // The block itself must be a RectangleParameterizedBlock; its Size drives the
                // rectangle.
                rectangle.Size = ((RectangleParameterizedBlock)block).Size;
                // Property 22 is the marker's diameter.
                circle.Radius = getFloatValue(block, 22) / 2;
                ((SolidBackground)circle.Background).Color = getColor(block, 17);
                // Both values are clamped into their ranges (18 to 19 for X, 20 to 21 for Y) so
                // the marker stays inside the rectangle.
                value1 = value1 < min1 ? min1 : (value1 > max1 ? max1 : value1);
                value2 = value2 < min2 ? min2 : (value2 > max2 ? max2 : value2);
                float k1 = rectangle.Width / (max1 - min1);
                float k2 = rectangle.Height / (max2 - min2);
                circle.X = rectangle.X + k1 * (value1 - min1);
                // Y is measured up from the bottom edge. For example, with a rectangle at Y 0 and
                // height 100, range 0 to 50 and value 10, k2=2 and Y=100-20=80.
                circle.Y = rectangle.Y + rectangle.Height - k2 * (value2 - min2);
            }
        }
    }
}
