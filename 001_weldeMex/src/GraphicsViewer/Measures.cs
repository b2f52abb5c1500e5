/*
 * Keeps each tag's archived measurements in a tree that is built as data arrives. ItemTypeMeasures
 * caches one ItemMeasures per tag id, and each ItemMeasures keeps one Measures per session Range.
 * Each Measures splits its data into YearMeasures for 2016–2035, then MonthMeasures and
 * DayMeasures, and the DayMeasures lists are where Measure objects are stored. A measure enters
 * through ItemMeasures.add, which finds the range holding its time and creates any missing year,
 * month and day nodes before appending. Each level's Min/Max setters push a new extreme to its
 * parent, and the month and year Count setters pass their change upward. Range queries walk down
 * the same tree, and the Next/Prev properties step across siblings and over month and year
 * borders.
 */
using weldeMex.Archivator;
using weldeMex.Device;
using System;
using System.Collections.Generic;

namespace weldeMex.GraphicsViewer
{
    /// <summary>
    /// Each slot is filled on first request and reused afterwards, so ids that map to the same
    /// index share one ItemMeasures.
    /// </summary>
    public class ItemTypeMeasures
    {
        private WorkSessions _sessions;
        /// <summary>
        /// Indexed by OpcDevice.GetItemIndex(id), not by the id itself, so that index must fall
        /// within 0..4095.
        /// </summary>
        private ItemMeasures[] items = new ItemMeasures[4096];

        public ItemTypeMeasures(WorkSessions sessions)
        {
            _sessions = sessions;
        }

        public ItemMeasures get(ushort id)
        {
            int i = OpcDevice.GetItemIndex(id);
            if (items[i] == null)
            {
                items[i] = new ItemMeasures(_sessions, id);
            }
            return items[i];
        }
    }

    public class ItemMeasures
    {
        public ushort id;
        private WorkSessions _sessions;

        public double min = double.MaxValue;
        public double max = double.MinValue;
        public double currentMin = double.MaxValue;
        public double currentMax = double.MinValue;

        private List<Measures> _list = new List<Measures>();

        /// <summary>
        /// Builds one Measures per Range in the order WorkSessions enumerates them; getRanges
        /// depends on that order being ascending by time.
        /// </summary>
        public ItemMeasures(WorkSessions sessions, ushort id)
        {
            this.id = id;
            _sessions = sessions;
            foreach (Range item in sessions)
            {
                _list.Add(new Measures(this) { range = item });
            }
        }

        /// <summary>
        /// Получить интервал по времени
        /// </summary>
        /// <param name="time"></param>
        /// <returns></returns>
        public Measures getRange(DateTime time)
        {
            // Linear scan where the first range whose contains accepts the time wins, so when
            // ranges overlap the one earlier in the list is chosen.
            foreach (var item in _list)
            {
                if (item.range.contains(time)) return item;
            }
            return null;
        }
        /// <summary>
        /// Получить измерения за день
        /// </summary>
        /// <param name="time"></param>
        /// <returns></returns>
        public DayMeasures getDay(DateTime time)
        {
            // A time outside every session range gives null here, and add then drops that measure
            // without storing it.
            var range = getRange(time);
            if (range == null) return null;
            return range.getDay(time);
        }
        public Measures[] getRanges(DateTime begin, DateTime end)
        {
            var list = new List<Measures>();
            foreach (var item in _list)
            {
                // The loop stops at the first range starting after end, and a range is kept when
                // its max lies after begin; example: begin 10:00, end 12:00, ranges 08–09, 09–11
                // and 13–14 keep only 09–11 (09 is not after 10, and 13 ends the loop).
                if (item.range.min > end) break;
                if (item.range.max > begin) list.Add(item);
            }
            return list.ToArray();
        }
        /// <summary>
        /// Добавление массива измерений
        /// </summary>
        /// <param name="measures"></param>
        public void add(Measure[] measures)
        {
            foreach (var item in measures)
            {
                add(item);
            }
        }
        /// <summary>
        /// Добавление одного измерения
        /// </summary>
        /// <param name="measure"></param>
        public void add(Measure measure)
        {
            // getDay creates any missing year, month and day nodes on the way down, so this lookup
            // builds the tree before the value is stored.
            var day = getDay(measure.time);
            if (day != null)
            {
                day.add(measure);
            }
        }
    }

    /// <summary>
    /// One session range of a tag, holding up to 20 year slots and forwarding its extremes to the
    /// owning ItemMeasures.
    /// </summary>
    public class Measures
    {
        /// <summary>
        /// Родительский элемент
        /// </summary>
        public ItemMeasures Parent { get; private set; }
        /// <summary>
        /// Интервал опроса, для которого есть архив
        /// </summary>
        public Range range;
        /// <summary>
        /// Минимальное значение за этот период
        /// </summary>
        public double Min
        {
            get { return _min; }
            set
            {
                _min = value;
                // The parent minimum is only ever lowered here, so raising a period minimum later
                // leaves the tag-wide value unchanged.
                if (Parent.min > _min) Parent.min = _min;
            }
        }
        /// <summary>
        /// Максимальное значение за этот период
        /// </summary>
        public double Max
        {
            get { return _max; }
            set
            {
                _max = value;
                if (Parent.max < _max) Parent.max = _max;
            }
        }
        /// <summary>
        /// Количество измерений
        /// </summary>
        public int Count;
        private double _min = double.MaxValue;
        private double _max = double.MinValue;
        /// <summary>
        /// Первое измерение
        /// </summary>
        public Measure First
        {
            get
            {
                if (years == null) return null;
                // Takes the earliest created year and returns its First even when that is null,
                // without checking later years.
                foreach (var year in years)
                {
                    if (year != null) return year.First;
                }
                return null;
            }
        }
        /// <summary>
        /// Последнее измерение
        /// </summary>
        public Measure Last
        {
            get
            {
                if (years == null) return null;
                // Mirrors First from the other end: the latest created year decides, even if its
                // Last is null.
                for (int i = years.Length - 1; i >= 0; i--)
                {
                    if (years[i] != null) return years[i].Last;
                }
                return null;
            }
        }
        /// <summary>
        /// Измерения
        /// </summary>
        public YearMeasures[] years;
        public Measures(ItemMeasures parent)
        {
            Parent = parent;
        }
        /// <summary>
        /// Получить измерения за год
        /// </summary>
        /// <param name="year">Год</param>
        /// <returns></returns>
        public YearMeasures getYear(int year)
        {
            // The array covers years 2016 through 2035 (20 slots); a year outside that span gives
            // an index outside the array and the access throws.
            if (years == null) years = new YearMeasures[2036 - 2016];
            int index = year - 2016;
            // Created on first use, so calling getYear just to look up a year already adds an
            // empty year that First, Last and the Next/Prev walks will see.
            if (years[index] == null) years[index] = new YearMeasures(this, year);
            return years[index];
        }
        /// <summary>
        /// Получить дату
        /// </summary>
        /// <param name="time">Дата, день, месяц и год</param>
        /// <returns></returns>
        public DayMeasures getDay(DateTime time)
        {
            // Each step creates missing nodes; example: 2020-03-15 lands in years[4], then
            // months[2], then days[14].
            return getYear(time.Year).getMonth(time.Month).getDay(time.Day);
        }
        /// <summary>
        /// Получить массив измерений за указанный период по дням
        /// </summary>
        /// <param name="begin"></param>
        /// <param name="end"></param>
        /// <returns></returns>
        public DayMeasures[] getDays(DateTime begin, DateTime end)
        {
            // No year has been created yet, so there is nothing to return.
            if (years == null) return new DayMeasures[0];
            var list = new List<DayMeasures>();
            // getYears returns only years from 2016 to 2035, which keeps years[item - 2016] in
            // bounds.
            var yearNumbers = getYears(begin, end);
            foreach (var item in yearNumbers)
            {
                var yearMeasures = years[item - 2016];
                if (yearMeasures != null) list.AddRange(yearMeasures.getDays(begin, end));
            }
            return list.ToArray();
        }
        /// <summary>
        /// Получить список годов за которые есть данные
        /// </summary>
        /// <param name="begin"></param>
        /// <param name="end"></param>
        /// <returns></returns>
        public int[] getYears(DateTime begin, DateTime end)
        {
            var list = new List<int>();
            // Steps from 1 January of begin's year while before end; example: begin 2020-06-10 and
            // end 2021-03-01 give 2020 and 2021, while an end of exactly 2021-01-01 gives only
            // 2020.
            for (var year = new DateTime(begin.Year, 1, 1); year < end; year = year.AddYears(1))
            {
                if (year.Year >= 2016 && year.Year < 2036) list.Add(year.Year);
            }
            return list.ToArray();
        }
    }

    /// <summary>
    /// One calendar year of a range, with 12 month slots that are filled on demand.
    /// </summary>
    public class YearMeasures
    {
        /// <summary>
        /// Родительский элемент
        /// </summary>
        public Measures Parent { get; private set; }
        /// <summary>
        /// Год
        /// </summary>
        public int Year;
        /// <summary>
        /// Минимальное значение за этот период
        /// </summary>
        public double Min
        {
            get { return _min; }
            set
            {
                _min = value;
                // Same upward push as in Measures, so a new day extreme climbs Day, Month, Year,
                // Measures and then ItemMeasures.
                if (Parent.Min > _min) Parent.Min = _min;
            }
        }
        /// <summary>
        /// Максимальное значение за этот период
        /// </summary>
        public double Max
        {
            get { return _max; }
            set
            {
                _max = value;
                if (Parent.Max < _max) Parent.Max = _max;
            }
        }
        private int _count;
        /// <summary>
        /// Количество измерений
        /// </summary>
        public int Count
        {
            get { return _count; }
            set
            {
                // Only the difference is passed up; example: setting 5 when _count was 4 adds 1 to
                // Parent.Count.
                int change = value - _count;
                _count = value;
                Parent.Count += change;
            }
        }
        private double _min = double.MaxValue;
        private double _max = double.MinValue;
        /// <summary>
        /// Первое измерения
        /// </summary>
        public Measure First
        {
            get
            {
                if (months == null) return null;
                foreach (var item in months)
                {
                    if (item != null) return item.First;
                }
                return null;
            }
        }
        /// <summary>
        /// Последнее измерение
        /// </summary>
        public Measure Last
        {
            get
            {
                if (months == null) return null;
                for (int i = months.Length - 1; i >= 0; i--)
                {
                    if (months[i] != null) return months[i].Last;
                }
                return null;
            }
        }
        /// <summary>
        /// Следующий год
        /// </summary>
        public YearMeasures NextYear
        {
            get
            {
                // Year - 2016 is this year's own slot, so the scan starts one slot later and
                // returns the nearest later year that exists.
                for (int i = Year - 2016 + 1; i < Parent.years.Length; i++)
                {
                    if (Parent.years[i] != null) return Parent.years[i];
                }
                return null;
            }
        }
        /// <summary>
        /// Предыдущий год
        /// </summary>
        public YearMeasures PrevYear
        {
            get
            {
                // Scans backward from the slot just before this year's own and returns the nearest
                // earlier year that exists.
                for (int i = Year - 2016 - 1; i >= 0; i--)
                {
                    if (Parent.years[i] != null) return Parent.years[i];
                }
                return null;
            }
        }
        /// <summary>
        /// Измерения
        /// </summary>
        public MonthMeasures[] months;
        /// <summary>
        /// Первый месяц
        /// </summary>
        public MonthMeasures FirstMonth
        {
            get
            {
                foreach (var month in months)
                {
                    if (month != null) return month;
                }
                return null;
            }
        }
        /// <summary>
        /// Последний месяц
        /// </summary>
        public MonthMeasures LastMonth
        {
            get
            {
                for (int i = months.Length - 1; i >= 0; i--)
                {
                    if (months[i] != null) return months[i];
                }
                return null;
            }
        }
        /// <summary>
        /// Первое число года
        /// </summary>
        public DateTime Start
        {
            get { return new DateTime(Year, 1, 1); }
        }
        public YearMeasures(Measures parent, int year)
        {
            Year = year; Parent = parent;
        }
        /// <summary>
        /// Получить измерения за месяц
        /// </summary>
        /// <param name="month">Месяц</param>
        /// <returns></returns>
        public MonthMeasures getMonth(int month)
        {
            // Months are 1-based, so index is month - 1 and only 1..12 fit the array.
            if (months == null) months = new MonthMeasures[12];
            int index = month - 1;
            if (months[index] == null) months[index] = new MonthMeasures(this, month);
            return months[index];
        }
        /// <summary>
        /// Получить массив дней, в которых есть измерения
        /// </summary>
        /// <param name="begin"></param>
        /// <param name="end"></param>
        /// <returns></returns>
        public DayMeasures[] getDays(DateTime begin, DateTime end)
        {
            if (months == null) return new DayMeasures[0];
            var m = new List<DayMeasures>();
            foreach (var month in months)
            {
                if (month != null)
                {
                    // Months are scanned in calendar order, so the first one starting at or after
                    // end stops the loop; a month is passed on when Start plus one month is at or
                    // after begin, and month.getDays filters by day.
                    if (month.Start >= end) break;
                    if (month.Start.AddMonths(1) >= begin)
                    {
                        m.AddRange(month.getDays(begin, end));
                    }
                }
            }
            return m.ToArray();
        }
    }

    /// <summary>
    /// One month of a year with 31 day slots, whatever the month's real length.
    /// </summary>
    public class MonthMeasures
    {
        /// <summary>
        /// Родительский элемент
        /// </summary>
        public YearMeasures Parent { get; private set; }
        /// <summary>
        /// Месяц
        /// </summary>
        public int Month;
        /// <summary>
        /// Минимальное значение за этот период
        /// </summary>
        public double Min
        {
            get { return _min; }
            set
            {
                _min = value;
                if (Parent.Min > _min) Parent.Min = _min;
            }
        }
        /// <summary>
        /// Максимальное значение за этот период
        /// </summary>
        public double Max
        {
            get { return _max; }
            set
            {
                _max = value;
                if (Parent.Max < _max) Parent.Max = _max;
            }
        }
        private int _count;
        /// <summary>
        /// Количество измерений
        /// </summary>
        public int Count
        {
            get { return _count; }
            set
            {
                // Same difference forwarding as YearMeasures.Count; DayMeasures.add increments
                // this, which is how each stored measure reaches the year and Measures totals.
                int change = value - _count;
                _count = value;
                Parent.Count += change;
            }
        }
        private double _min = double.MaxValue;
        private double _max = double.MinValue;
        /// <summary>
        /// Первое измерение
        /// </summary>
        public Measure First
        {
            get
            {
                if (days == null) return null;
                foreach (var day in days)
                {
                    if (day != null) return day.First;
                }
                return null;
            }
        }
        /// <summary>
        /// Последнее измерение
        /// </summary>
        public Measure Last
        {
            get
            {
                if (days == null) return null;
                for (int i = days.Length - 1; i >= 0; i--)
                {
                    if (days[i] != null) return days[i].Last;
                }
                return null;
            }
        }
        /// <summary>
        /// Измерения
        /// </summary>
        public DayMeasures[] days;
        /// <summary>
        /// Первый день
        /// </summary>
        public DayMeasures FirstDay
        {
            get
            {
                foreach (var day in days)
                {
                    if (day != null) return day;
                }
                return null;
            }
        }
        /// <summary>
        /// Последний день
        /// </summary>
        public DayMeasures LastDay
        {
            get
            {
                for (int i = days.Length - 1; i >= 0; i--)
                {
                    if (days[i] != null) return days[i];
                }
                return null;
            }
        }
        /// <summary>
        /// Следующий месяц
        /// </summary>
        public MonthMeasures NextMonth
        {
            get
            {
                // Month is 1-based, so Month is the array index of the following month: for March
                // (3) the scan starts at months[3], April; with none left in this year it moves to
                // the next existing year's first month.
                for (int i = Month; i < Parent.months.Length; i++)
                {
                    if (Parent.months[i] != null) return Parent.months[i];
                }
                var nextYear = Parent.NextYear;
                if (nextYear != null) return nextYear.FirstMonth;
                return null;
            }
        }
        /// <summary>
        /// Предыдущий месяц
        /// </summary>
        public MonthMeasures PrevMonth
        {
            get
            {
                if (Month > 1)
                {
                    // Month - 2 is the index of the previous month; for January the scan is
                    // skipped and the previous existing year's last month is used.
                    for (int i = Month - 2; i >= 0; i--)
                    {
                        if (Parent.months[i] != null) return Parent.months[i];
                    }
                }
                var prevYear = Parent.PrevYear;
                if (prevYear != null) return prevYear.LastMonth;
                return null;
            }
        }
        /// <summary>
        /// Первое число месяца
        /// </summary>
        public DateTime Start
        {
            // Example: Month 3 of 2020 gives 2020-01-01 plus two months, which is 2020-03-01.
            get { return Parent.Start.AddMonths(Month - 1); }
        }
        public MonthMeasures(YearMeasures parent, int month)
        {
            Month = month; Parent = parent;
        }
        /// <summary>
        /// Получить сохранённые данные за день
        /// </summary>
        /// <param name="day">День</param>
        /// <returns></returns>
        public DayMeasures getDay(int day)
        {
            // Every month gets 31 slots; day is 1-based and must be 1..31.
            if (days == null) days = new DayMeasures[31];
            int index = day - 1;
            if (days[index] == null) days[index] = new DayMeasures(this, day);
            return days[index];
        }
        /// <summary>
        /// Получить массив дней, в которых есть измерения
        /// </summary>
        /// <param name="begin"></param>
        /// <param name="end"></param>
        /// <returns></returns>
        public DayMeasures[] getDays(DateTime begin, DateTime end)
        {
            if (days == null) return new DayMeasures[0];
            var d = new List<DayMeasures>();
            foreach (var day in days)
            {
                if (day != null)
                {
                    // Day-level version of the month filter; example: with begin 2020-03-10 00:00,
                    // day 9 is kept because its Start plus one day equals begin and the test is
                    // >=.
                    if (day.Start >= end) break;
                    if (day.Start.AddDays(1) >= begin) d.Add(day);
                }
            }
            return d.ToArray();
        }
    }

    /// <summary>
    /// The leaf level: measures of one day, in the order they were added, along with that day's
    /// extremes.
    /// </summary>
    public class DayMeasures : List<Measure>
    {
        /// <summary>
        /// Родительский элемент
        /// </summary>
        public MonthMeasures Parent { get; private set; }
        /// <summary>
        /// День
        /// </summary>
        public int Day;
        /// <summary>
        /// Taken once from OpcDevice.GetTypeIndex for the tag, and used by getValue to decide
        /// whether values take part in Min/Max.
        /// </summary>
        byte _typeIndex;
        /// <summary>
        /// Минимальное значение за этот период
        /// </summary>
        public double Min
        {
            get { return _min; }
            set
            {
                _min = value;
                if (Parent.Min > _min) Parent.Min = _min;
            }
        }
        /// <summary>
        /// Максимальное значение за этот период
        /// </summary>
        public double Max
        {
            get { return _max; }
            set
            {
                _max = value;
                if (Parent.Max < _max) Parent.Max = _max;
            }
        }
        private double _min = double.MaxValue;
        private double _max = double.MinValue;

        public Measure First
        {
            get
            {
                if (Count == 0) return null;
                return this[0];
            }
        }

        public Measure Last
        {
            get
            {
                if (Count == 0) return null;
                return this[Count - 1];
            }
        }

        public DayMeasures NextDay
        {
            get
            {
                // Day is 1-based, so Day indexes the next day's slot; past the last existing day
                // the walk moves to the next month's first day, which can cross into a later year.
                for (int i = Day; i < Parent.days.Length; i++)
                {
                    if (Parent.days[i] != null) return Parent.days[i];
                }
                var nextMonth = Parent.NextMonth;
                if (nextMonth != null) return nextMonth.FirstDay;
                return null;
            }
        }

        public DayMeasures PrevDay
        {
            get
            {
                if (Day > 1)
                {
                    // Day - 2 is the previous day's slot; for day 1 the walk goes straight to the
                    // previous month's last day.
                    for (int i = Day - 2; i >= 0; i--)
                    {
                        if (Parent.days[i] != null) return Parent.days[i];
                    }
                }
                var prevMonth = Parent.PrevMonth;
                if (prevMonth != null) return prevMonth.LastDay;
                return null;
            }
        }

        public DateTime Start
        {
            // Example: day 15 of March 2020 gives 2020-03-15 00:00.
            get { return Parent.Start.AddDays(Day - 1); }
        }

        public DayMeasures(MonthMeasures parent, int day)
        {
            Day = day;
            Parent = parent;

            // Goes through Month, Year and Measures up to ItemMeasures to reach the tag id.
            ushort id = Parent.Parent.Parent.Parent.id;
            _typeIndex = OpcDevice.GetTypeIndex(id);
        }

        public void add(Measure measure)
        {
            // The measure is appended before its value is checked, so it is stored and counted
            // even when its value does not affect Min/Max.
            Add(measure);
            // normalize gets the cached type index, and getValue reads measure.value only after
            // this call.
            measure.normalize(_typeIndex);
            double value = getValue(measure.value);
            // NaN, which getValue returns for type indexes 0, 12 and 13, leaves the extremes
            // untouched.
            if (!double.IsNaN(value))
            {
                if (Min > value) Min = value;
                if (Max < value) Max = value;
            }
            // Increments the month count, whose setter forwards the +1 to the year and to
            // Measures; this list's own Count is just its length.
            Parent.Count++;
        }

        /// <summary>
        /// Найти первое измерение, созданное не раньше указанного времени
        /// </summary>
        /// <param name="t"></param>
        /// <returns></returns>
        public int findTime(DateTime t, int begin, int end)
        {
            // Spans shorter than 20 are scanned one by one from begin to end inclusive.
            if (end - begin < 20)
            {
                for (int i = begin; i <= end; i++)
                {
                    if (t <= this[i].time) return i;
                }
                return -1;
            }
            // Example: begin 0 and end 99 give c = 49; if t falls after this[48] and at or before
            // this[49] the result is 49, otherwise the search goes on in 0..49 or 49..99. With a
            // span of 20 or more, c - 1 is never below begin.
            int c = (begin + end) / 2;
            if (t <= this[c].time)
            {
                if (t > this[c - 1].time) return c;
                return findTime(t, begin, c);
            }
            return findTime(t, c, end);
        }

        double getValue(object value)
        {
            switch (_typeIndex)
            {
                case 0:
                case 12:
                case 13:
                    return double.NaN;
                default:
                    return Convert.ToDouble(value);
            }
        }
    }
}
