/*
 * Holds a signed byte with an allowed range. Parse and FromString are the text paths in, ToString
 * is the text path out, and Write and ReadProperties store Value, Min and Max after the base data.
 * The overriding methods cast their argument to PropertySByte, so AssignTo and Swap only work
 * between properties of this type.
 */
using System.IO;

namespace weldeMex.drasaVo
{
    public class PropertySByte : Property
    {
        public sbyte Value { get; set; }
        public sbyte Min { get; set; }
        public sbyte Max { get; set; }

        /// <summary>
        /// With no limits set, the range is the whole sbyte span, -128 to 127.
        /// </summary>
        public PropertySByte() : base(Property.TYPE_SBYTE)
        {
            Min = sbyte.MinValue;
            Max = sbyte.MaxValue;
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
            Value = reader.ReadSByte();
            Min = reader.ReadSByte();
            Max = reader.ReadSByte();
        }

        /// <summary>
        /// With Min -10 and Max 10, "20" returns aboveMax, while "200" returns bad because it lies
        /// outside sbyte and TryParse fails. In those cases Value keeps its old value.
        /// </summary>
        public override ParseResult Parse(string text)
        {
            sbyte value;
            if (!sbyte.TryParse(text, out value))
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
            // sbyte.Parse throws on bad or overflowing text, and no range check is made against
            // Min or Max.
            sbyte value = sbyte.Parse(@string);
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
            ((PropertySByte) property).Value = Value;
        }

        public override void Swap(Property property)
        {
            sbyte value = Value;
            Value = ((PropertySByte) property).Value;
            ((PropertySByte) property).Value = value;
        }

        public override bool IsEqual(Property property)
        {
            bool res = base.IsEqual(property);
            if (res)
            {
                PropertySByte p = property as PropertySByte;
                // Two properties match only when value and both limits agree and the base
                // comparison passed.
                res = p != null && Value == p.Value &&
                           Min == p.Min && Max == p.Max;
            }
            return res;
        }
    }
}
