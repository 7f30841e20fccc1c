// Stand-in replacing the Ical.Net 2.x library: Ical.Net.DataTypes.RecurrencePattern and WeekDay, the
// RECUR value of RRULE / EXRULE (RFC 5545 3.3.10). Written from the callers and RFC 5545.
using System;
using System.Collections.Generic;
using System.Linq;
using Ical.Net.Interfaces.DataTypes;
using Ical.Net.Serialization.iCalendar.Serializers.DataTypes;

namespace Ical.Net.DataTypes
{
    public class RecurrencePattern : IRecurrencePattern
    {
        private DateTime _until = DateTime.MinValue;

        public RecurrencePattern()
        {
            Interval = 1;
            FirstDayOfWeek = DayOfWeek.Monday;
            ByDay = new List<IWeekDay>();
            ByMonthDay = new List<int>();
            BySetPosition = new List<int>();
            ByMonth = new List<int>();
            ByYearDay = new List<int>();
            ByWeekNo = new List<int>();
            ByHour = new List<int>();
            ByMinute = new List<int>();
            BySecond = new List<int>();
        }

        public FrequencyType Frequency { get; set; }

        public int Interval { get; set; }

        public int Count { get; set; }

        /// <summary>DateTime.MinValue when there is no UNTIL. A UTC DateTime is compared with the
        /// instants of the instances, any other with their wall-clock times.</summary>
        public DateTime Until
        {
            get { return _until; }
            set
            {
                _until = value;
                UntilIsDate = false;
            }
        }

        public List<IWeekDay> ByDay { get; private set; }

        public List<int> ByMonthDay { get; private set; }

        public List<int> BySetPosition { get; private set; }

        /// <summary>WKST; Monday by default (RFC 5545).</summary>
        public DayOfWeek FirstDayOfWeek { get; set; }

        internal List<int> ByMonth { get; private set; }
        internal List<int> ByYearDay { get; private set; }
        internal List<int> ByWeekNo { get; private set; }
        internal List<int> ByHour { get; private set; }
        internal List<int> ByMinute { get; private set; }
        internal List<int> BySecond { get; private set; }

        /// <summary>UNTIL was read as a DATE value.</summary>
        internal bool UntilIsDate { get; set; }

        public override bool Equals(object obj)
        {
            var other = obj as RecurrencePattern;
            if (other == null) return false;
            return ValueFormat.FormatRecur(this) == ValueFormat.FormatRecur(other);
        }

        public override int GetHashCode()
        {
            return ValueFormat.FormatRecur(this).GetHashCode();
        }
    }

    /// <summary>A BYDAY entry: a weekday, with an ordinal (e.g. 2TU, -1FR) or without one (0).</summary>
    public class WeekDay : IWeekDay
    {
        public WeekDay(DayOfWeek day) : this(day, 0)
        {
        }

        internal WeekDay(DayOfWeek day, int offset)
        {
            DayOfWeek = day;
            Offset = offset;
        }

        public DayOfWeek DayOfWeek { get; private set; }

        internal int Offset { get; private set; }

        public override bool Equals(object obj)
        {
            var other = obj as WeekDay;
            return other != null && other.DayOfWeek == DayOfWeek && other.Offset == Offset;
        }

        public override int GetHashCode()
        {
            return (int)DayOfWeek * 397 ^ Offset;
        }
    }
}
