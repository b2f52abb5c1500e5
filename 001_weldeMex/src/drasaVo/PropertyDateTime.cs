/*
 * Stores a date-time property with a value and an allowed range, serialized as three ToBinary
 * Int64 values after the base fields. Parse checks the range, while FromString sets whichever
 * field is named without checking it.
 */
using System;
using System.IO;

namespace weldeMex.drasaVo
{
    public class PropertyDateTime : Property
    {
        public DateTime Value { get; set; }
        public DateTime Min { get; set; }
        public DateTime Max { get; set; }
        public PropertyDateTime() : base(Property.TYPE_DATETIME) 
        {
            Min = DateTime.MinValue;
            Max = DateTime.MaxValue;
        }

        public override void Write(BinaryWriter writer)
        {
            base.Write(writer);
            writer.Write(Value.ToBinary());
            writer.Write(Min.ToBinary());
            writer.Write(Max.ToBinary());
        }

        public override void ReadProperties(BinaryReader reader)
        {
            base.ReadProperties(reader);
            Value = DateTime.FromBinary(reader.ReadInt64());
            Min = DateTime.FromBinary(reader.ReadInt64());
            Max = DateTime.FromBinary(reader.ReadInt64());
        }

        /// <summary>
        /// Returns a status instead of throwing. On unreadable or out-of-range text, Value is left
        /// unchanged.
        /// </summary>
        public override ParseResult Parse(string text)
        {
            DateTime value;
            if (!DateTime.TryParse(text, out value))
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
            // Uses the current culture's format, which DateTime.Parse and TryParse also read, so
            // text from here can be parsed back on the same machine.
            return Value.ToString();
        }

        public override void FromString(string @string, FromStringEnum type)
        {
            // DateTime.Parse throws FormatException on unreadable text before any field is
            // touched; a type outside the three cases parses but sets nothing.
            DateTime value = DateTime.Parse(@string);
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
        /// Only Value is copied; the target keeps its own Min and Max, so the copied value may lie
        /// outside them.
        /// </summary>
        public override void AssignTo(Property property)
        {
            (property as PropertyDateTime).Value = Value;
        }

        public override void Swap(Property property)
        {
            DateTime value = Value;
            Value = (property as PropertyDateTime).Value;
            (property as PropertyDateTime).Value = value;
        }

        /// <summary>
        /// Unlike AssignTo and Swap, equality also requires matching Min and Max.
        /// </summary>
        public override bool IsEqual(Property property)
        {
            bool b = base.IsEqual(property);
            if (b)
            {
                PropertyDateTime p = property as PropertyDateTime;
                b = p != null &&
                    Value == p.Value &&
                    Min == p.Min &&
                    Max == p.Max;
            }
            return b;
        }
    }
}
