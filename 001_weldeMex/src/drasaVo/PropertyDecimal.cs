/*
 * Keeps a decimal Value with inclusive Min and Max bounds. Parse is the checked path for text
 * typed by a user: it reports whether the text was a number within bounds, and changes Value only
 * when it was. FromString sets any one of the three fields from text with no check. Write and
 * ReadProperties handle Value, Min and Max in the same order after the base data.
 */
using System.IO;

namespace weldeMex.drasaVo
	{
	/// <summary>
	/// Numeric property stored under property type code 10.
	/// </summary>
	public class PropertyDecimal : Property
		{
		#region Свойства

		public decimal Value { get; set; }
		public decimal Min { get; set; }
		public decimal Max { get; set; }
		#endregion

		#region Конструктор

		public PropertyDecimal() : base (TYPE_DECIMAL)
			{
			// The default bounds span the whole decimal range.
			Min = decimal.MinValue;
			Max = decimal.MaxValue;
			}
		#endregion

		#region Методы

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
			Value = reader.ReadDecimal();
			Min = reader.ReadDecimal();
			Max = reader.ReadDecimal();
			}

		public override ParseResult Parse(string text)
			{
			decimal value;
			if (!decimal.TryParse(text, NumberStyles, NumberFormat, out value))
				return ParseResult.bad;
			else
				{
				// Bounds are inclusive: with Min 0 and Max 100, "100" is good, while "150" gives
				// aboveMax and Value keeps its old number.
				if (value < Min)
					return ParseResult.belowMin;
				if (value > Max)
					return ParseResult.aboveMax;
				Value = value;
				return ParseResult.good;
				}
			}

		public override string ToString()
			{
			// Uses the shared NumberFormat, so the text has the same decimal separator that Parse
			// and FromString accept.
			return Value.ToString(NumberFormat);
			}

		public override void FromString(string @string, FromStringEnum type)
			{
			// decimal.Parse throws on bad text, and no bounds check applies here.
			decimal value = decimal.Parse(@string, NumberFormat);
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
		/// Only Value is copied, not the bounds. A non-decimal property throws InvalidCastException.
		/// </summary>
		public override void AssignTo(Property property)
			{
			((PropertyDecimal)property).Value = Value;
			}

		public override void Swap(Property property)
			{
			decimal t = Value;
			// Only Value changes hands; each side keeps its own Min and Max, so a swapped Value
			// may lie outside its new bounds.
			Value = ((PropertyDecimal)property).Value;
			((PropertyDecimal)property).Value = t;
			}

		public override bool IsEqual(Property property)
			{
			bool result = base.IsEqual (property);
			if (result)
				{
				var propertyDecimal = property as PropertyDecimal;
				result = propertyDecimal != null && Value == propertyDecimal.Value &&
					Min == propertyDecimal.Min && Max == propertyDecimal.Max;
				}
			return result;
			}

		#endregion

		}
	}
