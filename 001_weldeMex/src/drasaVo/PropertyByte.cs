/*
 * A byte-valued property that keeps its value inside an adjustable Min to Max range, 0 to 255 by
 * default. It writes Value, Min and Max after the base data and reads them back in that order.
 * Only Parse checks the range; FromString, ReadProperties, AssignTo and Swap set values without
 * it.
 */
using System;
using System.Drawing.Drawing2D;
using System.IO;

namespace weldeMex.drasaVo
{
    #region PropertyByte

    //свойство типа byte
    public class PropertyByte : Property
    {
        public Byte Value { get; set; }
        public Byte Min { get; set; }
        public Byte Max { get; set; }

        public PropertyByte()
            : base(Property.TYPE_BYTE)
        {
            Min = 0;
            Max = 255;
        }

        public override void Write(BinaryWriter writer)
        {
            base.Write(writer);

            writer.Write((Byte)Value);
            writer.Write((Byte)Min);
            writer.Write((Byte)Max);
        }

        public override void ReadProperties(BinaryReader reader)
        {
            base.ReadProperties(reader);
            Value = reader.ReadByte();
            Min = reader.ReadByte();
            Max = reader.ReadByte();
        }
        /// <summary>
        /// Checks user text in order: text that is not a number from 0 to 255 gives bad, then Min
        /// and then Max are checked, and Value changes only on good. E.g. with Min 10 and Max 20,
        /// "25" returns aboveMax and keeps the old Value.
        /// </summary>
        public override ParseResult Parse(String text)
        {
            Byte value;

            if (!Byte.TryParse(text, out value))
            {
                return ParseResult.bad;
            }
            else if (value < Min)
            {
                return ParseResult.belowMin;
            }
            else if (value > Max)
            {
                return ParseResult.aboveMax;
            }
            else
            {
                Value = value;
                return ParseResult.good;
            }
        }

        public override String ToString()
        {
            return Value.ToString();
        }

        /// <summary>
        /// Sets Value, Min or Max from text according to type; Byte.Parse throws on text that is
        /// not a number from 0 to 255.
        /// </summary>
        public override void FromString(String @string, FromStringEnum type)
        {
            Byte value = Byte.Parse(@string);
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
        /// Copies only Value; the target's Min and Max stay as they were. The cast throws if the
        /// target is not a PropertyByte.
        /// </summary>
        public override void AssignTo(Property property)
        {
            ((PropertyByte)property).Value = Value;
        }

        /// <summary>
        /// Exchanges only Value with another PropertyByte, leaving both ranges as they are.
        /// </summary>
        public override void Swap(Property property)
        {
            Byte value = Value;
            Value = ((PropertyByte)property).Value;
            ((PropertyByte)property).Value = value;
        }

        /// <summary>
        /// Equal only if the base comparison holds and Value, Min and Max all match.
        /// </summary>
        public override bool IsEqual(Property property)
        {
            Boolean result = base.IsEqual(property);

            if (result)
            {
                PropertyByte propertyByte = property as PropertyByte;
                result = propertyByte != null && Value == propertyByte.Value && Min == propertyByte.Min && Max == propertyByte.Max;
            }

            return result;
        }
    }
    #endregion
}
