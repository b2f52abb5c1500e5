/*
 * Keeps an unsigned 32-bit Value with inclusive Min and Max bounds. Parse checks text against the
 * bounds and reports the outcome, while FromString sets Value, Min or Max with no check. Value,
 * Min and Max are written and read in the same order after the base data.
 */
using System;
using System.IO;

namespace weldeMex.drasaVo
{
	/// <summary>
	/// Typed unsigned 32-bit setting with an inclusive Min..Max range; defaults to the full
	/// 0..4294967295 range.
	/// </summary>
	public class PropertyUInt32 : Property
	{
		public UInt32 Value {get; set;}
		public UInt32 Min {get; set;}
		public UInt32 Max {get; set;}

		public PropertyUInt32() : base(TYPE_UINT32)
		{
			Min = UInt32.MinValue;
			Max = UInt32.MaxValue;
		}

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
			Value = reader.ReadUInt32();
			Min = reader.ReadUInt32();
			Max = reader.ReadUInt32();
		}

		public override ParseResult Parse(string text)
		{
			UInt32 v;

			// Unlike the decimal property, this uses the plain TryParse, so the current culture
			// applies; negative text such as "-1" does not fit and returns bad.
			if (!UInt32.TryParse(text, out v)) return ParseResult.bad;
			// Value changes only when the number lies within Min..Max inclusive.
			if (v < Min) return ParseResult.belowMin;
			if (v > Max) return ParseResult.aboveMax;
			Value = v;
			return ParseResult.good;
		}

		public override string ToString()
		{
			return Value.ToString();
		}

		public override void FromString(string @string, FromStringEnum type)
		{
			// Throws on text that is not a valid UInt32, unlike Parse which reports bad.
			UInt32 value = UInt32.Parse(@string);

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

		public override void AssignTo(Property property)
		{
			((PropertyUInt32)property).Value = this.Value;
		}

        public override void Swap(Property property)
		{
			UInt32 value = this.Value;
			this.Value = ((PropertyUInt32)property).Value;
			((PropertyUInt32)property).Value = value;
		}

        public override bool IsEqual(Property property)
		{
			bool result = base.IsEqual(property);

			if (result)
			{
				PropertyUInt32 p = property as PropertyUInt32;
				// All three fields must match, so equal values with different bounds compare
				// unequal.
				result = (p != null) && (this.Value == p.Value) && (this.Min == p.Min) &&
					(this.Max == p.Max);
			}
			return result;
		}
	}
}
