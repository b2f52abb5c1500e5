/*
 * Holds a 16-bit integer with an allowed range. Parse and FromString are the text paths in,
 * ToString is the text path out, and Write and ReadProperties store Value, Min and Max after the
 * base data. The overriding methods cast their argument to PropertyInt16, so AssignTo and Swap
 * only work between properties of this type.
 */
using System.IO;

namespace weldeMex.drasaVo
{
    public class PropertyInt16 : Property
    {
        public short Value { get; set; }
        public short Min { get; set; }
        public short Max { get; set; }

        /// <summary>
        /// With no limits set, the range is the whole of short.
        /// </summary>
        public PropertyInt16() : base(Property.TYPE_INT16)
        {
            Min = short.MinValue;
            Max = short.MaxValue;
        }

        /// <summary>
        /// Value, Min, Max follow the base data, matching ReadProperties.
        /// </summary>
        public override void Write(BinaryWriter writer)
        {
            base.Write(writer);
            writer.Write(Value);
            writer.Write(Min);
            writer.Write(Max);
        }

        public override void ReadProperties(BinaryReader reader)
        {
            base.ReadProperties(reader);
            Value = reader.ReadInt16();
            Min = reader.ReadInt16();
            Max = reader.ReadInt16();
        }

        /// <summary>
        /// With Min 0 and Max 10, "12" returns aboveMax and "abc" or "40000" returns bad, since
        /// TryParse fails on overflow. In those cases Value keeps its old value.
        /// </summary>
        public override ParseResult Parse(string text)
        {
            short value;
            if (!short.TryParse(text, out value))
                return ParseResult.bad;
            if (value < Min)
                return ParseResult.belowMin;
            if (value > Max)
                return ParseResult.aboveMax;

            Value = value;
            return ParseResult.good;
        }

        public override string ToString()
        {
            return Value.ToString();
        }

        public override void FromString(string @string, FromStringEnum type)
        {
            // short.Parse throws on bad or overflowing text, and no range check is made, so Min
            // and Max can be set to any order.
            short value = short.Parse(@string);
            switch (type)
            {
                case FromStringEnum.value:
                    Value = value;
                    break;
                case FromStringEnum.min:
                    Min = value;
                    break;
                case FromStringEnum.max:
                    Max = value;
                    break;
            }
        }

        /// <summary>
        /// Only Value is copied. The target's Min and Max stay as they were.
        /// </summary>
        public override void AssignTo(Property property)
        {
            ((PropertyInt16) property).Value = Value;
        }

        public override void Swap(Property property)
        {
            short value = Value;
            Value = ((PropertyInt16) property).Value;
            ((PropertyInt16) property).Value = value;
        }

        public override bool IsEqual(Property property)
        {
            bool res = base.IsEqual(property);
            if (res)
            {
                PropertyInt16 p = property as PropertyInt16;
                // Two properties match only when value and both limits agree and the base
                // comparison passed.
                res = p != null && Value == p.Value &&
                           Min == p.Min && Max == p.Max;
            }
            return res;
        }
    }
}
