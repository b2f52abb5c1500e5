/*
 * Stores an unsigned 16-bit value with Min and Max limits, which start at the full UInt16 range.
 * Value, Min and Max are written in that order after the base data, and ReadProperties must read
 * them back in the same order. Parse checks text against the limits before storing it, while
 * FromString sets the value or one of the limits with no range check.
 */
using System;
using System.IO;

namespace weldeMex.drasaVo
{
	public class PropertyUInt16 : Property
	{
		public UInt16 Value {get; set;}
		public UInt16 Min {get; set;}
		public UInt16 Max {get; set;}

		public PropertyUInt16() : base(Property.TYPE_UINT16)
		{
			Min = UInt16.MinValue;
			Max = UInt16.MaxValue;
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
			Value = reader.ReadUInt16();
			Min = reader.ReadUInt16();
			Max = reader.ReadUInt16();
		}

		/// <summary>
		/// Value changes only on success; e.g. with Min = 10, "5" gives belowMin, "70000" fails
		/// TryParse and gives bad, and "12" is stored.
		/// </summary>
		public override ParseResult Parse(string text)
		{
			UInt16 v;

			if (!UInt16.TryParse(text, out v)) return ParseResult.bad;
			if (v < Min) return ParseResult.belowMin;
			if (v > Max) return ParseResult.aboveMax;
			Value = v;
			return ParseResult.good;
		}

		public override string ToString()
		{
			return Value.ToString();
		}

		/// <summary>
		/// UInt16.Parse throws on text that isn't a valid UInt16, unlike Parse, and no check
		/// against Min or Max is made.
		/// </summary>
		public override void FromString(string @string, FromStringEnum type)
		{
			UInt16 value = UInt16.Parse(@string);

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
		/// Copies only Value; the target keeps its own Min and Max.
		/// </summary>
		public override void AssignTo(Property property)
		{
			((PropertyUInt16)property).Value = this.Value;
		}

        public override void Swap(Property property)
		{
			UInt16 value = this.Value;
			this.Value = ((PropertyUInt16)property).Value;
			((PropertyUInt16)property).Value = value;
		}

        public override bool IsEqual(Property property)
		{
			bool result = base.IsEqual(property);

			if (result)
			{
				PropertyUInt16 p = property as PropertyUInt16;
				// Equality also requires identical Min and Max, not just the same Value.
				result = (p != null) && (this.Value == p.Value) && (this.Min == p.Min) &&
					(this.Max == p.Max);
			}
			return result;
		}
	}
}
