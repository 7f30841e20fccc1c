// Stand-in replacing the Ical.Net 2.x library: VTIMEZONE components (RFC 5545 3.6.5): reading the
// offsets they define, and building one from a system time zone for Calendar.AddTimeZone.
// Written from the callers and RFC 5545.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Ical.Net.DataTypes;
using Ical.Net.General;
using Ical.Net.Interfaces.DataTypes;
using Ical.Net.Serialization.iCalendar.Serializers.DataTypes;
using Ical.Net.Utility;

namespace Ical.Net
{
    public class VTimeZone : CalendarComponent
    {
        private readonly object _sync = new object();
        private readonly Dictionary<int, List<KeyValuePair<DateTime, TimeSpan>>> _onsetsByYear =
            new Dictionary<int, List<KeyValuePair<DateTime, TimeSpan>>>();

        internal VTimeZone() : base("VTIMEZONE")
        {
        }

        public string TzId
        {
            get { return GetText("TZID"); }
            internal set { Properties.SetOrRemove("TZID", value); }
        }

        /// <summary>The UTC offset in force at a wall-clock time of this zone: the TZOFFSETTO of the
        /// latest STANDARD/DAYLIGHT onset (DTSTART, RRULE, RDATE) at or before it. Null when the
        /// component has no usable observance.</summary>
        internal TimeSpan? GetUtcOffset(DateTime wallClock)
        {
            List<KeyValuePair<DateTime, TimeSpan>> onsets;
            TimeSpan? before;
            lock (_sync)
            {
                onsets = OnsetsThrough(wallClock.Year, out before);
            }
            if (onsets.Count == 0) return null;
            TimeSpan? result = null;
            foreach (var onset in onsets)
            {
                if (onset.Key <= wallClock) result = onset.Value;
                else break;
            }
            return result ?? before;
        }

        private List<KeyValuePair<DateTime, TimeSpan>> OnsetsThrough(int year, out TimeSpan? offsetBeforeFirst)
        {
            offsetBeforeFirst = null;
            DateTime? earliest = null;
            List<KeyValuePair<DateTime, TimeSpan>> cached;
            var found = _onsetsByYear.TryGetValue(year, out cached);
            var onsets = new List<KeyValuePair<DateTime, TimeSpan>>();
            var limit = new DateTime(year, 12, 31, 23, 59, 59);
            foreach (var observance in Children.Where(c => c.Name == "STANDARD" || c.Name == "DAYLIGHT"))
            {
                var start = observance.GetValue<IDateTime>("DTSTART");
                var to = ValueFormat.ParseUtcOffset(observance.GetText("TZOFFSETTO"));
                if (start == null || to == null) continue;
                var from = ValueFormat.ParseUtcOffset(observance.GetText("TZOFFSETFROM")) ?? to.Value;
                var startWall = DateTime.SpecifyKind(start.Value, DateTimeKind.Unspecified);
                if (earliest == null || startWall < earliest)
                {
                    earliest = startWall;
                    offsetBeforeFirst = from;
                }
                if (found) continue;
                if (startWall <= limit) onsets.Add(new KeyValuePair<DateTime, TimeSpan>(startWall, to.Value));
                var fromOffset = from;
                foreach (var line in observance.Properties.AllNamed("RRULE"))
                {
                    var rule = line.Value as RecurrencePattern;
                    if (rule == null) continue;
                    foreach (var onset in RecurrenceEvaluator.Enumerate(rule, startWall, false, w => w - fromOffset, false))
                    {
                        if (onset > limit) break;
                        if (onset != startWall) onsets.Add(new KeyValuePair<DateTime, TimeSpan>(onset, to.Value));
                    }
                }
                foreach (var line in observance.Properties.AllNamed("RDATE"))
                {
                    var dates = line.Value as PeriodList;
                    if (dates == null) continue;
                    foreach (var period in dates)
                    {
                        var onset = DateTime.SpecifyKind(period.StartTime.Value, DateTimeKind.Unspecified);
                        if (onset <= limit) onsets.Add(new KeyValuePair<DateTime, TimeSpan>(onset, to.Value));
                    }
                }
            }
            if (found) return cached;
            onsets.Sort((a, b) => a.Key.CompareTo(b.Key));
            _onsetsByYear[year] = onsets;
            return onsets;
        }

        /// <summary>Builds a VTIMEZONE for a system zone: the transitions of the current year become
        /// yearly rules (BYMONTH + ordinal BYDAY) starting in 1970; a zone without transitions gets a
        /// single STANDARD observance.</summary>
        internal static VTimeZone FromSystemTimeZone(TimeZoneInfo zone, string tzId)
        {
            var vtz = new VTimeZone();
            vtz.Properties.Add(new CalendarProperty("TZID", tzId));
            var year = DateTime.UtcNow.Year;
            var transitions = FindTransitions(zone, year);
            if (transitions.Count == 0)
            {
                var offset = zone.GetUtcOffset(DateTime.UtcNow);
                var standard = new CalendarComponent("STANDARD");
                standard.Properties.Add(new CalendarProperty("DTSTART", new CalDateTime(new DateTime(1970, 1, 1, 0, 0, 0), null, false, true)));
                standard.Properties.Add(new CalendarProperty("TZOFFSETFROM", ValueFormat.FormatUtcOffset(offset)));
                standard.Properties.Add(new CalendarProperty("TZOFFSETTO", ValueFormat.FormatUtcOffset(offset)));
                standard.Properties.Add(new CalendarProperty("TZNAME", zone.StandardName));
                vtz.Children.Add(standard);
                return vtz;
            }

            foreach (var transition in transitions)
            {
                var utc = transition.Item1;
                var before = transition.Item2;
                var after = transition.Item3;
                var onset = DateTime.SpecifyKind(utc + before, DateTimeKind.Unspecified);
                var daylight = zone.IsDaylightSavingTime(utc.AddMinutes(1));
                var observance = new CalendarComponent(daylight ? "DAYLIGHT" : "STANDARD");

                var daysInMonth = DateTime.DaysInMonth(onset.Year, onset.Month);
                var ordinal = onset.Day + 7 > daysInMonth ? -1 : (onset.Day - 1) / 7 + 1;
                var rule = new RecurrencePattern { Frequency = FrequencyType.Yearly };
                rule.ByMonth.Add(onset.Month);
                rule.ByDay.Add(new WeekDay(onset.DayOfWeek, ordinal));

                var first = NthWeekdayOfMonth(1970, onset.Month, onset.DayOfWeek, ordinal) + onset.TimeOfDay;
                observance.Properties.Add(new CalendarProperty("DTSTART", new CalDateTime(first, null, false, true)));
                observance.Properties.Add(new CalendarProperty("RRULE", rule));
                observance.Properties.Add(new CalendarProperty("TZOFFSETFROM", ValueFormat.FormatUtcOffset(before)));
                observance.Properties.Add(new CalendarProperty("TZOFFSETTO", ValueFormat.FormatUtcOffset(after)));
                observance.Properties.Add(new CalendarProperty("TZNAME", daylight ? zone.DaylightName : zone.StandardName));
                vtz.Children.Add(observance);
            }
            return vtz;
        }

        private static DateTime NthWeekdayOfMonth(int year, int month, DayOfWeek day, int ordinal)
        {
            if (ordinal > 0)
            {
                var first = new DateTime(year, month, 1);
                var shift = ((int)day - (int)first.DayOfWeek + 7) % 7;
                return first.AddDays(shift + 7 * (ordinal - 1));
            }
            var last = new DateTime(year, month, DateTime.DaysInMonth(year, month));
            var back = ((int)last.DayOfWeek - (int)day + 7) % 7;
            return last.AddDays(-back);
        }

        /// <summary>The instants (UTC) in the year where the zone's offset changes, found day by day
        /// and narrowed to the minute, with the offsets before and after.</summary>
        private static List<Tuple<DateTime, TimeSpan, TimeSpan>> FindTransitions(TimeZoneInfo zone, int year)
        {
            var result = new List<Tuple<DateTime, TimeSpan, TimeSpan>>();
            var day = new DateTime(year, 1, 1, 0, 0, 0, DateTimeKind.Utc);
            var end = day.AddYears(1);
            var previous = zone.GetUtcOffset(day);
            for (; day < end; day = day.AddDays(1))
            {
                var next = day.AddDays(1);
                var offset = zone.GetUtcOffset(next);
                if (offset == previous) continue;
                var low = day;
                var high = next;
                while ((high - low).TotalMinutes > 1)
                {
                    var middle = low.AddTicks((high - low).Ticks / 2);
                    middle = new DateTime(middle.Ticks - middle.Ticks % TimeSpan.TicksPerMinute, DateTimeKind.Utc);
                    if (middle <= low) break;
                    if (zone.GetUtcOffset(middle) == previous) low = middle;
                    else high = middle;
                }
                result.Add(Tuple.Create(high, previous, offset));
                previous = offset;
            }
            return result;
        }
    }
}
