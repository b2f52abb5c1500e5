/*
 * Integer property with inclusive bounds Min and Max, which default to the full Int32 range. Its
 * record stores Value, Min and Max after the base header, in the order ReadProperties reads them
 * back.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;

namespace weldeMex.drasaVo
{
    public class PropertyInt32 : Property
    {
        public PropertyInt32() : base(Property.TYPE_INT32)
        {
            Min = Int32.MinValue;
            Max = Int32.MaxValue;
        }

        public int Value { get; set; }
        public int Min { get; set; }
        public int Max { get; set; }

        public override void Write(BinaryWriter writer)
        {
            base.Write(writer);
            writer.Write(this.Value);
            writer.Write(this.Min);
            writer.Write(this.Max);
        }

        public override void ReadProperties(BinaryReader reader)
        {
            base.ReadProperties(reader);
            this.Value = reader.ReadInt32();
            this.Min = reader.ReadInt32();
            this.Max = reader.ReadInt32();
        }

        /// <summary>
        /// Value changes only when the text is a valid Int32 within [Min, Max]; with Min 0 and Max
        /// 10, "12" returns aboveMax and "x" returns bad.
        /// </summary>
        public override ParseResult Parse(string text)
        {
            int val;

            if (!Int32.TryParse(text, out val))
                return ParseResult.bad;

            if (val < Min)
                return ParseResult.belowMin;

            if (val > Max)
                return ParseResult.aboveMax;

            Value = val;
            return ParseResult.good;
        }

        public override string ToString()
        {
            return Value.ToString();
        }

        /// <summary>
        /// Uses Int32.Parse, so invalid or overflowing text throws instead of returning a result,
        /// and no bounds check is applied; any other type value changes nothing.
        /// </summary>
        public override void FromString(string @string, FromStringEnum type)
        {
            int val = Int32.Parse(@string);
            switch (type)
            {
                case FromStringEnum.value: Value = val; break;
                case FromStringEnum.min: Min = val; break;
                case FromStringEnum.max: Max = val; break;
            }
        }

        /// <summary>
        /// Only Value is copied here and in Swap; the target keeps its own Min and Max, although
        /// IsEqual compares all three.
        /// </summary>
        public override void AssignTo(Property property)
        {
            ((PropertyInt32)property).Value = this.Value;
        }

        public override void Swap(Property property)
        {
            int value = this.Value;
            this.Value = ((PropertyInt32)property).Value;
            ((PropertyInt32)property).Value = value;
        }

        public override bool IsEqual(Property property)
        {
            bool isEqual = base.IsEqual(property);

            if (isEqual)
            {
                PropertyInt32 property1 = property as PropertyInt32;
                isEqual = property1 != null && Value == property1.Value && Min == property1.Min && Max == property1.Max;
            }

            return isEqual;
        }
    }
}
