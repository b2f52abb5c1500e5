/*
 * Records which calendar days have been loaded for each named table, as a tree of table, year
 * list, 12 months and 31 day flags, each level allocated on the first check. isLoaded reads only
 * the year, month and day of a time. The set of table names is fixed by the constructor.
 */
using System;
using System.Collections.Generic;

namespace weldeMex.GraphicsViewer
{
	public class TablesData
	{
		List<TableData> _tables;

		public TablesData(string[] tables)
		{
			_tables = new List<TableData>();

			foreach (var table in tables)
			{
				_tables.Add(new TableData { name = table });
			}
		}

		public void check(string table, DateTime time)
		{
			getTable(table).check(time);
		}

		/// <summary>
		/// Steps one day at a time from begin and keeps begin's time of day. Example: begin 1 Mar
		/// 10:00 and end 3 Mar 09:00 test 1 Mar 10:00 and 2 Mar 10:00 only.
		/// </summary>
		public DateTime[] selectUnloaded(string table, DateTime begin, DateTime end)
		{
			List<DateTime> foundDates = new List<DateTime>();

			for (DateTime day = begin; day <= end; day = day.AddDays(1))
			{
				if (!isLoaded(table, day))
				{
					foundDates.Add(day);
				}
			}

			return foundDates.ToArray();
		}

		public bool isLoaded(string table, DateTime time)
		{
			return getTable(table).isLoaded(time);
		}

		/// <summary>
		/// Exact-name linear search. An unknown name returns null, so check and isLoaded then throw
		/// NullReferenceException.
		/// </summary>
		TableData getTable(string table)
		{
			foreach (TableData tableData in _tables)
			{
				if (table == tableData.name)
					return tableData;
			}

			return null;
		}

		class TableData
		{
			public string name;
			List<TableYear> _years;

			public void check(DateTime time)
			{
				if (_years == null)
					_years = new List<TableYear>();

				TableYear year = getYear(time.Year);

				if (year == null)
				{
					year = new TableYear { year = time.Year };
					_years.Add(year);
				}

				year.check(time.Month, time.Day);
			}

			public bool isLoaded(DateTime time)
			{
				if (_years == null)
					return false;

				TableYear year = getYear(time.Year);

				if (year == null)
					return false;

				return year.isLoaded(time.Month, time.Day);
			}

			TableYear getYear(int year)
			{
				foreach (TableYear tableYear in _years)
				{
					if (tableYear.year == year)
						return tableYear;
				}

				return null;
			}
		}

		class TableYear
		{
			public int year;
			TableMonth[] _months;

			/// <summary>
			/// Month 1..12 maps to index 0..11.
			/// </summary>
			public void check(int month, int day)
			{
				if (_months == null)
					_months = new TableMonth[12];

				int i = month - 1;

				if (_months[i] == null)
					_months[i] = new TableMonth();

				_months[i].check(day);
			}

			public bool isLoaded(int month, int day)
			{
				return _months != null && _months[month - 1] != null && _months[month - 1].isLoaded(day);
			}
		}

		class TableMonth
		{
			bool[] _days;

			/// <summary>
			/// Day 1..31 maps to index 0..30; in shorter months the spare slots stay false.
			/// </summary>
			public void check(int day)
			{
				if (_days == null)
					_days = new bool[31];

				_days[day - 1] = true;
			}

			public bool isLoaded(int day)
			{
				return _days != null && _days[day - 1];
			}
		}
	}
}
