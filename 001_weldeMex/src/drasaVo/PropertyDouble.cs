/*
 * Double-valued property with optional limits: text input is parsed and range-checked before it
 * replaces the value, and value, minimum and maximum are saved and read back in that order.
 */
using System.IO;

namespace weldeMex.drasaVo
	{
	public class PropertyDouble : Property
		{
		#region Свойства

		public double Value { get; set; }
		public double Min { get; set; }
		public double Max { get; set; }
		#endregion

		#region Конструктор

		public PropertyDouble() : base (Property.TYPE_DOUBLE)
			{
			// By default the whole double range is allowed, so no input is rejected as out of
			// range.
			Min = double.MinValue;
			Max = double.MaxValue;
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
			Value = reader.ReadDouble();
			Min = reader.ReadDouble();
			Max = reader.ReadDouble();
			}

		public override ParseResult Parse(string text)
			{
			double value;
			// Parsing uses the number style and format from the base class. Out-of-range input
			// leaves Value unchanged; e.g. with Min 0 and Max 10, text 12 returns aboveMax.
			if (!double.TryParse(text, NumberStyles, NumberFormat, out value))
				return ParseResult.bad;
			else
				{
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
			return Value.ToString(NumberFormat);
			}

		public override void FromString(string @string, FromStringEnum type)
			{
			// Unlike Parse, bad text throws here, and no range check is made.
			double value = double.Parse(@string, NumberFormat);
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
		/// Only the value is copied or exchanged; the limits stay with each property.
		/// </summary>
		public override void AssignTo(Property property)
			{
			((PropertyDouble)property).Value = Value;
			}

		public override void Swap(Property property)
			{
			double t = Value;
			Value = ((PropertyDouble)property).Value;
			((PropertyDouble)property).Value = t;
			}

		public override bool IsEqual(Property property)
			{
			bool result = base.IsEqual (property);
			if (result)
				{
				var propertyDouble = property as PropertyDouble;
				result = propertyDouble != null && Value == propertyDouble.Value &&
					Min == propertyDouble.Min && Max == propertyDouble.Max;
				}
			return result;
			}

		#endregion

		}
	}
