/*
 * Stores a boolean property value and serializes it after the base property fields. Parse and
 * FromString read text differently: Parse is lenient and always reports good, while FromString
 * accepts only fixed tokens.
 */
using System;
using System.IO;

namespace weldeMex.drasaVo
{
    public class PropertyBool : Property
    {
        public bool Value { get; set; }

        public PropertyBool() : base(Property.TYPE_BOOL) 
        { }

        public override void Write(BinaryWriter writer)
        {
            base.Write(writer);
            writer.Write(Value);
        }

        public override void ReadProperties(BinaryReader reader)
        {
            base.ReadProperties(reader);
            Value = reader.ReadBoolean();
        }

        /// <summary>
        /// After trimming and upper-casing, only empty, "0", "NO", "-" and "FALSE" give false; any
        /// other text, such as "maybe", gives true.
        /// </summary>
        public override ParseResult Parse(string text)
        {
            string s = text.Trim().ToUpper();
            Value = !(s == "" || s == "0" || s == "NO" || s == "-" || s == "FALSE");
            return ParseResult.good;
        }

        public override string ToString()
        {
            return Value.ToString();
        }

        /// <summary>
        /// There is no trimming here, and anything outside the listed tokens throws; the
        /// FromStringEnum argument is ignored. ToString yields "True" or "False", which upper-case
        /// to accepted tokens, so values round-trip.
        /// </summary>
        public override void FromString(string @string, FromStringEnum type)
        {
            switch (@string.ToUpper())
            {
                case "":
                case "0":
                case "NO":
                case "-":
                case "FALSE":
                    Value = false;
                    break;
                case "1":
                case "YES":
                case "+":
                case "TRUE":
                    Value = true;
                    break;
                default:
                    throw new ArgumentException();
            }
        }

        public override void AssignTo(Property property)
        {
            (property as PropertyBool).Value = Value;
        }

        public override void Swap(Property property)
        {
            bool b = Value;
            Value = (property as PropertyBool).Value;
            (property as PropertyBool).Value = b;
        }

        /// <summary>
        /// Equal only when the base comparison holds and the other property is also a PropertyBool
        /// with the same value.
        /// </summary>
        public override bool IsEqual(Property property)
        {
            bool b = base.IsEqual(property);
            if (b)
            {
                PropertyBool p = property as PropertyBool;
                b = p != null &&
                    Value == p.Value;
            }
            return b;
        }
    }
}
