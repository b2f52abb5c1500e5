/*
 * Holds a single char property. It writes the value after the base Property fields and parses only
 * text of exactly one character. It copies, swaps and compares its value by casting the other
 * property to PropertyChar.
 */
using System.IO;

namespace weldeMex.drasaVo
{
	public class PropertyChar : Property
	{
		public char Value { get; set; }

		public PropertyChar()
			: base(Property.TYPE_CHAR)
		{
			// Nothing to do
		}

		public override void Write(BinaryWriter writer)
		{
			base.Write(writer);
			writer.Write(Value);
		}

		public override void ReadProperties(BinaryReader reader)
		{
			base.ReadProperties(reader);
			this.Value = reader.ReadChar();
		}

		public override ParseResult Parse(string text)
		{
			// Empty or longer text, such as "ab", is rejected and Value is left unchanged.
			if (text.Length == 1)
			{
				Value = text[0];
				return ParseResult.good;
			}
			return ParseResult.bad;
		}

		public override string ToString()
		{
			return Value.ToString();
		}

		public override void AssignTo(Property property)
		{
			// This is a direct cast, so a property of another type throws InvalidCastException.
			PropertyChar p = (PropertyChar)property;
			p.Value = Value;
		}

		public override void Swap(Property property)
		{
			char temp = this.Value;
			this.Value = ((PropertyChar)property).Value;
			((PropertyChar)property).Value = temp;
		}

		public override bool IsEqual(Property property)
		{
			bool result = base.IsEqual(property);
			if (result)
			{
				PropertyChar p = property as PropertyChar;
				result = (p != null && this.Value == p.Value);
			}
			return result;
		}
	}
}
