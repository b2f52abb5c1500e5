/*
 * Holds a free-text property value, with binary persistence, parsing that accepts any text, and
 * value copying for the Property base.
 */
using System.IO;

namespace weldeMex.drasaVo
{
    public class PropertyString : Property
    {
        public string Value { get; set; }

        public PropertyString() : base(Property.TYPE_STRING)
        {
            Value = "";
        }

        public override void Write(BinaryWriter writer)
        {
            base.Write(writer);
            // BinaryWriter.Write(string) throws on null, so a null Value is stored as an empty
            // string and reads back as "".
            writer.Write(Value ?? "");
        }

        public override void ReadProperties(BinaryReader reader)
        {
            base.ReadProperties(reader);
            Value = reader.ReadString();
        }

        public override ParseResult Parse(string text)
        {
            // Any text, including an empty string, is accepted, so this never returns bad or a
            // range result.
            Value = text;
            return ParseResult.good;
        }

        public override string ToString()
        {
            return Value;
        }

        public override void AssignTo(Property property)
        {
            ((PropertyString)property).Value = Value;
        }

        public override void Swap(Property property)
        {
            string value = Value;
            Value = ((PropertyString)property).Value;
            ((PropertyString)property).Value = value;
        }

        public override bool IsEqual(Property property)
        {
            bool result = base.IsEqual(property);
            if (result)
            {
                PropertyString other = property as PropertyString;
                // String == compares contents, so two separate instances holding the same text are
                // equal.
                result = other != null && Value == other.Value;
            }
            return result;
        }
    }
}
