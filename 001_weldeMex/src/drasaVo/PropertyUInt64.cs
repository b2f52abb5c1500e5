/*
 * Holds an unsigned 64-bit editable value together with an allowed range. It implements the
 * Property contract for that value: binary persistence of value, minimum and maximum; parsing user
 * text with a range check; and copying or exchanging the value with another property of the same
 * kind.
 */
using System.IO;

namespace weldeMex.drasaVo
{
    public class PropertyUInt64 : Property
    {
        public ulong Value { get; set; }
        public ulong Min { get; set; }
        public ulong Max { get; set; }

        public PropertyUInt64()
            : base(Property.TYPE_UINT64)
        {
            // The default range covers every ulong, so Parse then rejects only text that is not a
            // number.
            Min = ulong.MinValue;
            Max = ulong.MaxValue;
        }

        public override void Write(BinaryWriter writer)
        {
            // Fields follow the base data in the order Value, Min, Max, which ReadProperties
            // consumes in the same order.
            base.Write(writer);
            writer.Write(Value);
            writer.Write(Min);
            writer.Write(Max);
        }

        public override void ReadProperties(BinaryReader reader)
        {
            base.ReadProperties(reader);
            Value = reader.ReadUInt64();
            Min = reader.ReadUInt64();
            Max = reader.ReadUInt64();
        }

        public override ParseResult Parse(string text)
        {
            ulong value;
            if (!ulong.TryParse(text, out value))
                return ParseResult.bad;
            // Range checks run only after a successful parse and leave Value unchanged on
            // rejection; with Min 5, the text "3" returns belowMin and Value keeps its old
            // content.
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
            // Unlike Parse, this uses ulong.Parse with no range check, so malformed text throws
            // instead of returning a result.
            ulong value = ulong.Parse(@string);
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
        /// AssignTo and Swap cast the other property directly, so it must be a PropertyUInt64; only
        /// Value is transferred, never Min or Max.
        /// </summary>
        public override void AssignTo(Property property)
        {
            ((PropertyUInt64)property).Value = Value;
        }

        public override void Swap(Property property)
        {
            var tmp = Value;
            Value = ((PropertyUInt64)property).Value;
            ((PropertyUInt64)property).Value = tmp;
        }

        public override bool IsEqual(Property property)
        {
            bool equal = base.IsEqual(property);
            if (equal)
            {
                PropertyUInt64 p = property as PropertyUInt64;
                equal = (p != null)
                    && (Value == p.Value)
                    && (Min == p.Min)
                    && (Max == p.Max);
            }
            return equal;
        }
    }
}
