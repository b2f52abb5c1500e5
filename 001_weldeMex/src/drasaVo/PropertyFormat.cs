/*
 * Holds a number format string that must be one of a fixed list of choices, with ".00"
 * preselected. The value and the whole list are written after the base property data and read back
 * in the same order. Text input is accepted only when it matches a list entry exactly, and
 * equality requires the same value and the same list in the same order.
 */
using System;
using System.IO;

namespace weldeMex.drasaVo
{
	public class PropertyFormat : Property
	{
		public String Value {get; set;}
		public String[] PossibleValues {get; set;}

		public PropertyFormat() : base(Property.TYPE_FORMAT)
		{
			Value = ".00";
			PossibleValues = new String[] {".000", ".00", ".0", "", "0", "00", "000"};
		}

		public override void Write(BinaryWriter writer)
		{
			base.Write(writer);
			writer.Write(Value);
			// A null list is written as a count of 0, so it reads back as an empty array rather
			// than null.
			if (PossibleValues == null) writer.Write(0);
			else
			{
				writer.Write(PossibleValues.Length);
				foreach (String s in PossibleValues) writer.Write(s);
			}
		}

		public override void ReadProperties(BinaryReader reader)
		{
			base.ReadProperties(reader);
			Value = reader.ReadString();
			PossibleValues = null;
			int length = reader.ReadInt32();
			PossibleValues = new string[length];
			for (int i = 0; i < length; i++)
			{
				PossibleValues[i] = reader.ReadString();
			}
		}

		/// <summary>
		/// Matching is exact string equality: ".00" is accepted and becomes Value, while "0.00" or
		/// " .00" gives bad and leaves Value unchanged.
		/// </summary>
		public override ParseResult Parse(string text)
		{
			foreach (String s in PossibleValues)
			{
				if (s == text)
				{
					Value = s;
					return ParseResult.good;
				}
			}
			return ParseResult.bad;
		}

		public override string ToString()
		{
			return Value;
		}

		/// <summary>
		/// Only Value is copied; the target keeps its own PossibleValues.
		/// </summary>
		public override void AssignTo(Property property)
		{
			((PropertyFormat)property).Value = this.Value;
		}

        public override void Swap(Property property)
		{
			String value = this.Value;
			this.Value = ((PropertyFormat)property).Value;
			((PropertyFormat)property).Value = value;
		}

        public override bool IsEqual(Property property)
		{
			bool result = base.IsEqual(property);

			if (result)
			{
				PropertyFormat p = property as PropertyFormat;
				// Lists must match element by element; the first differing entry returns false at
				// once.
				result = (p != null) && (this.Value == p.Value) &&
					(this.PossibleValues.Length == p.PossibleValues.Length);
				if (result)
					for (int i = 0; i < this.PossibleValues.Length; i++)
						if (this.PossibleValues[i] != p.PossibleValues[i]) return false;
			}
			return result;
		}
	}
}
