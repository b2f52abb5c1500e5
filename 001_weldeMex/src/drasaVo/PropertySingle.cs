/*
 * Holds a float property value with an inclusive Min/Max range, adding binary persistence, text
 * parsing with range checks, and value copying on top of the Property base.
 */
using System.IO;

namespace weldeMex.drasaVo
{
    public class PropertySingle : Property
    {
        public float Value { get; set; }

        public float Min { get; set; }

        public float Max { get; set; }

        public PropertySingle() : base(Property.TYPE_SINGLE)
        {
            // The defaults span the whole float range, so Parse rejects nothing for range until
            // limits are set.
            Min = float.MinValue;
            Max = float.MaxValue;
        }

        public override void Write(BinaryWriter writer)
        {
            base.Write(writer);
            // The order Value, Min, Max after the base data must match ReadProperties.
            writer.Write(Value);
            writer.Write(Min);
            writer.Write(Max);
        }

        public override void ReadProperties(BinaryReader reader)
        {
            base.ReadProperties(reader);
            Value = reader.ReadSingle();
            Min = reader.ReadSingle();
            Max = reader.ReadSingle();
        }

        public override ParseResult Parse(string text)
        {
            float value;
            if (!float.TryParse(text, NumberStyles, NumberFormat, out value))
            {
                return ParseResult.bad;
            }

            // Text that is out of range or unparsable leaves Value unchanged: with Min 0 and Max
            // 10, "12" returns aboveMax and the old value stays.
            if (value < Min) return ParseResult.belowMin;
            if (value > Max) return ParseResult.aboveMax;

            Value = value;
            return ParseResult.good;
        }

        public override string ToString()
        {
            return Value.ToString(NumberFormat);
        }

        public override void FromString(string @string, FromStringEnum type)
        {
            // Unlike Parse, this throws on non-numeric text and stores into the field chosen by
            // type without any range check.
            float value = float.Parse(@string, NumberFormat);
            switch (type)
            {
                case FromStringEnum.value: Value = value; break;
                case FromStringEnum.min: Min = value; break;
                case FromStringEnum.max: Max = value; break;
            }
        }

        /// <summary>
        /// AssignTo and Swap copy or exchange only Value, so each instance keeps its own limits.
        /// The cast throws if property is not a PropertySingle.
        /// </summary>
        public override void AssignTo(Property property)
        {
            ((PropertySingle)property).Value = Value;
        }

        public override void Swap(Property property)
        {
            float value = Value;
            Value = ((PropertySingle)property).Value;
            ((PropertySingle)property).Value = value;
        }

        public override bool IsEqual(Property property)
        {
            bool result = base.IsEqual(property);
            if (result)
            {
                PropertySingle other = property as PropertySingle;
                // Equality also compares the limits, which AssignTo and Swap leave alone.
                result = other != null && Value == other.Value
                    && Min == other.Min && Max == other.Max;
            }
            return result;
        }
    }
}
