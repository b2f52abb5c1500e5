using System;
using System.Globalization;

namespace weldeMex.Device
{
	/// <summary>
	/// Измерение: значение, качество и отметка времени.
	/// </summary>
	public class Measure
	{
		public object value;
		public ushort quality;
		public DateTime time;

		public Measure() { }

		/// <summary>Значение, качество и время совпадают</summary>
		public bool equals(Measure measure)
		{
			return measure != null && Equals(value, measure.value) && quality == measure.quality && time == measure.time;
		}

		/// <summary>Приводит значение к типу тега (значения из SQL-архива приходят в типах столбцов)</summary>
		public void normalize(byte typeIndex)
		{
			value = OpcDevice.checkValue(typeIndex, value);
		}

		/// <summary>Числовое значение; NaN для логических, строковых значений и даты</summary>
		public float asFloat(ushort typeIndex)
		{
			switch (typeIndex)
			{
				case 0:
				case 12:
				case 13:
					return float.NaN;
				default:
					return Convert.ToSingle(value);
			}
		}

		/// <summary>Целое значение; 0 для строк и даты</summary>
		public long asInt(ushort typeIndex)
		{
			switch (typeIndex)
			{
				case 12:
				case 13:
					return 0;
				default:
					return Convert.ToInt64(value);
			}
		}

		/// <summary>Значение в виде текста; логическое как "1"/"0", вещественные по формату nfi</summary>
		public string asString(ushort typeIndex, NumberFormatInfo nfi)
		{
			if (value == null)
				return "";

			switch (typeIndex)
			{
				case 0: return Convert.ToBoolean(value) ? "1" : "0";
				case 10: return Convert.ToSingle(value).ToString(nfi);
				case 11: return Convert.ToDouble(value).ToString(nfi);
				default: return value.ToString();
			}
		}
	}
}
