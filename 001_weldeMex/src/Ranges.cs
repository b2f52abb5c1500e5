using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace weldeMex
{
	/// <summary>
	/// Класс периода, который характеризуется минимальной и максимальной датой.
	/// </summary>
	public class Range
	{
		public DateTime min = DateTime.MinValue;
		public DateTime max = DateTime.MaxValue;

		public Range(DateTime min, DateTime max)
		{
			this.min = min;
			this.max = max;
		}

		#region ---=== Содержит или нет заданные даты и периоды ===---

		/// <summary>
		/// Содержится ли в данном периоде указанная дата.
		/// </summary>
		/// <param name="time">Дата, которая проверяется.</param>
		/// <returns>Логическое значение, показывающее, удалось ли проверить дату относительно периода.</returns>
		public bool contains(DateTime time)
		{
			return time >= min && time < max;
		}

		/// <summary>
		/// Проверяет, что данный диапазон находится до переданного диапазона.
		/// </summary>
		/// <param name="range">Диапазон, подлежащий проверке.</param>
		/// <returns>Логичекое значение, показывающее, удалось ли выполнить проверку переданного диапазона относительно данного диапазона.</returns>
		public bool isBeforeTo(Range range)
		{
			return max < range.min;
		}

		/// <summary>
		/// Проверяет, что данный диапазон находится после переданного диапазона.
		/// </summary>
		/// <param name="range">Диапазон, который подлежит проверке.</param>
		/// <returns>Признак того, находится ли данный диапазон после проверяемого.</returns>
		public bool isAfterTo(Range range)
		{
			return min > range.max;
		}

		/// <summary>
		/// Пересекается ли данный диапазон с указанным диапазоном.
		/// </summary>
		/// <param name="range">Диапазон, который подлежит проверке на взаимное пересечение.</param>
		/// <returns>Признак того, являются ли диапазоны взаимно пересеченными.</returns>
		public bool intersects(Range range)
		{
			return contains(range.min) ? !contains(range.max) : contains(range.max);
		}

		/// <summary>
		/// Включает ли в себя данный диапазон указанный диапазон.
		/// </summary>
		/// <param name="range">Диапазон, который подлежит проверке на принадлежность к данному</param>
		/// <returns>Признак того, является ли данный диапазон родительским по отношению к проверяемому.</returns>
		public bool includes(Range range)
		{
			return contains(range.min) && contains(range.max);
		}

		/// <summary>
		/// Являются ли данный диапазон и указанный диапазон равными.
		/// </summary>
		/// <param name="range">Диапазон, который подлежит проверке на равенство к диапазону.</param>
		/// <returns>Признак того, являются ли диапазоны равными.</returns>
		public bool equals(Range range)
		{
			return min == range.min && max == range.max;
		}

		#endregion
		#region ---=== Пересечение и поиск диапазонов по дату ===---

		/// <summary>
		/// Определяет, какие периоды находятся в периоде.
		/// </summary>
		/// <param name="begin">Начало периода, данные о котором нужно получить.</param>
		/// <param name="end">Конец периода, данные о котором нужно получить.</param>
		/// <param name="ranges">Диапазоны для выполнения анализа.</param>
		/// <returns>Возвращает диапазоны, входящие в задпнный период.</returns>
		public static Range[] getRanges(DateTime begin, DateTime end, Range[] ranges)
		{
			List<Range> foundRanges = new List<Range>();

			foreach (Range range in ranges)
			{
				if (range.min > end) // так как диапазоны в массиве отсортированы, то можно прервать проверку
					break;

				if (range.max < begin)
					continue;

				if (range.contains(begin) || range.contains(end) || range.min > begin)
					foundRanges.Add(range);
			}

			return foundRanges.ToArray();
		}

		/// <summary>
		/// Возвращает диапазон, содержащий дату из указанной коллекции диапазонов.
		/// </summary>
		/// <param name="time">Дата, по которой нужно получить диапазон.</param>
		/// <param name="ranges">Диапазоны, по которым выполняется поиск.</param>
		public static Range getRange(DateTime time, Range[] ranges)
		{
			foreach (var range in ranges)
			{
				if (range.contains(time))
					return range;
			}

			return null;
		}

		/// <summary>
		/// Разбивает диапазоны на диапазоны по диапазонам-границам.
		/// </summary>
		/// <param name="ranges">Диапазоны, которые подлежат разбиению</param>
		/// <param name="splitRanges">Диапазоны разбиения.</param>
		/// <returns>Диапазоны после разбиения.</returns>
		public static Range[] split(Range[] ranges, Range[] splitRanges)
		{
			List<Range> foundRanges = new List<Range>();
			int _ranges = 0, _splitRanges = 0;
			Range splitRange = splitRanges.FirstOrDefault();
			ranges = ranges.Select(r => new Range(r.min, r.max)).ToArray();

			while (_ranges < ranges.Length)
			{
				Range range = ranges[_ranges];

				if (_splitRanges == splitRanges.Length || range.isBeforeTo(splitRange))
				{
					foundRanges.Add(range);
					_ranges++;
				}
				else if (range.includes(splitRange))
				{
					foundRanges.Add(new Range(range.min, splitRange.min));
					foundRanges.Add(splitRange);

					range.min = splitRange.max;

					if (++_splitRanges < splitRanges.Length)
						splitRange = splitRanges[_splitRanges];
				}
				else if (splitRange.max <= range.min)
				{
					if (++_splitRanges < splitRanges.Length)
						splitRange = splitRanges[_splitRanges];
				}
				else if (range.contains(splitRange.min))
				{
					foundRanges.Add(new Range(range.min, splitRange.min));
					foundRanges.Add(new Range(splitRange.min, range.max));

					_ranges++;
				}
				else if (range.contains(splitRange.max))
				{
					foundRanges.Add(new Range(range.min, splitRange.max));

					range.min = splitRange.max;
				}
				else
				{
					foundRanges.Add(range);
					_ranges++;
				}
			}

			return foundRanges.ToArray();
		}

		/// <summary>
		/// Исключает из диапазонов указанные диапазоны.
		/// </summary>
		/// <param name="ranges">Диапазоны, из которых нужно исключить диапазоны.</param>
		/// <param name="rangesToExclude">Диапазоны, которые нужно исключить из исходных диапазонов.</param>
		/// <returns>Возвращает результат исключения диапазонов.</returns>
		public static Range[] exclude(Range[] ranges, Range[] rangesToExclude)
		{
			var splitRanges = split(ranges, rangesToExclude);
			var foundRanges = new List<Range>();

			foreach (var range in splitRanges)
			{
				if (!range.belongs(rangesToExclude) && getRange(range.min, rangesToExclude) == null)
					foundRanges.Add(range);
			}

			return foundRanges.ToArray();
		}

		/// <summary>
		/// Принадлежит ли данный диапазон указанных диапазонам.
		/// </summary>
		/// <param name="ranges">Диапазоны, которые подлежат проверке на принадлежность к данному диапазону.</param>
		/// <returns>Признак того, является ли данный диапазон идентичным одному из указанных диапазонов.</returns>
		public bool belongs(Range[] ranges)
		{
			foreach (Range range in ranges)
			{
				if (equals(range))
					return true;
			}

			return false;
		}

		#endregion
		#region ---=== Сериализация и десериализация диапазонов ===---

		public static byte[] toBytes(Range[] ranges)
		{
			using (MemoryStream ms = new MemoryStream())
			{
				using (BinaryWriter writer = new BinaryWriter(ms))
				{
					if (ranges == null)
					{
						writer.Write(0);
					}
					else
					{
						writer.Write(ranges.Length);

						foreach (Range range in ranges)
						{
							writer.Write(range.min.ToBinary());
							writer.Write(range.max.ToBinary());
						}
					}

					return Zip.zip(ms.ToArray());
				}
			}
		}

		public static Range[] fromBytes(byte[] bytes)
		{
			using (MemoryStream ms = new MemoryStream(Zip.unzip(bytes)))
			{
				using (BinaryReader reader = new BinaryReader(ms))
				{
					Range[] ranges = new Range[reader.ReadInt32()];

					for (int i = 0; i < ranges.Length; i++)
					{
						ranges[i] = new Range(DateTime.FromBinary(reader.ReadInt64()), DateTime.FromBinary(reader.ReadInt64()));
					}

					return ranges;
				}
			}
		}

		#endregion
	}

	/// <summary>
	/// Класс коллекции сортированных диапазонов дат.
	/// </summary>
	public class SortedRanges : List<Range>
	{
		/// <summary>
		/// Добавить диапазон в текущую коллекцию диапазонов.
		/// </summary>
		/// <param name="range">Диапазон, который подлежит добавлению в текущую коллекцию диапазонов.</param>
		public void add(Range range)
		{
			if (Count == 0)
			{
				Add(range);
				return;
			}

			for (int i = 0; i < Count; i++)
			{
				if (this[i].min > range.min)
				{
					Insert(i, range);
					return;
				}
			}

			Add(range);
		}

		/// <summary>
		/// Получает максимальное значение даты в коллекции диапазонов.
		/// </summary>
		/// <returns>Максимальная дата в коллекции диапазонов.</returns>
		public DateTime getMax()
		{
			DateTime result = DateTime.MinValue;

			foreach (var range in this)
			{
				if (range.max > result)
					result = range.max;
			}

			return result;
		}
	}
}
