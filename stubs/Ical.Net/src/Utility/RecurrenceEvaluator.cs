// Stand-in replacing the Ical.Net 2.x library: expansion of one RRULE into instance times (internal).
// Written from RFC 5545 3.3.10 (FREQ, INTERVAL, COUNT, UNTIL, BYxxx expand/limit table, BYSETPOS, WKST).
using System;
using System.Collections.Generic;
using System.Linq;
using Ical.Net.DataTypes;
using Ical.Net.Interfaces.DataTypes;

namespace Ical.Net.Utility
{
    internal static class RecurrenceEvaluator
    {
        /// <summary>Periods in a row without an instance after which a rule is taken to yield no more
        /// (e.g. BYMONTH=2;BYMONTHDAY=30).</summary>
        private const int MaxEmptyPeriods = 5000;

        /// <summary>The instance times (wall clock of DTSTART's zone) of a rule, ascending, from
        /// DTSTART on. COUNT counts from DTSTART; when countStart is true DTSTART is taken as the first
        /// instance even if the rule does not produce it (RFC 5545), and is not yielded here.
        /// toUtc gives the instant of a wall-clock time, to compare with a UTC UNTIL.</summary>
        internal static IEnumerable<DateTime> Enumerate(RecurrencePattern rule, DateTime start, bool dateOnly,
            Func<DateTime, DateTime> toUtc, bool countStart)
        {
            start = DateTime.SpecifyKind(dateOnly ? start.Date : start, DateTimeKind.Unspecified);
            var interval = Math.Max(1, rule.Interval);
            var emitted = 0;
            if (countStart) emitted = 1;
            if (rule.Count > 0 && emitted >= rule.Count) yield break;

            var hasUntil = rule.Until != DateTime.MinValue;
            var untilUtc = rule.Until.Kind == DateTimeKind.Utc || rule.Until.Kind == DateTimeKind.Local;
            var until = untilUtc ? rule.Until.ToUniversalTime() : rule.Until;
            var untilByDate = rule.UntilIsDate || (dateOnly && !untilUtc);

            var empty = 0;
            for (var step = 0L; ; step++)
            {
                DateTime periodStart;
                List<DateTime> candidates;
                try
                {
                    candidates = Period(rule, start, dateOnly, step * interval, out periodStart);
                }
                catch (ArgumentOutOfRangeException)
                {
                    yield break;
                }
                if (hasUntil && periodStart.Date > until.Date.AddDays(2)) yield break;

                if (candidates.Count == 0)
                {
                    if (++empty > MaxEmptyPeriods) yield break;
                    continue;
                }
                empty = 0;

                foreach (var candidate in candidates)
                {
                    if (candidate < start) continue;
                    if (countStart && candidate == start) continue;
                    if (hasUntil)
                    {
                        bool past;
                        if (untilByDate) past = candidate.Date > until.Date;
                        else if (untilUtc) past = toUtc(candidate) > until;
                        else past = candidate > until;
                        if (past) yield break;
                    }
                    yield return candidate;
                    emitted++;
                    if (rule.Count > 0 && emitted >= rule.Count) yield break;
                }
            }
        }

        /// <summary>The sorted instances of the period that lies `offset` periods after the one
        /// holding DTSTART, BYSETPOS applied.</summary>
        private static List<DateTime> Period(RecurrencePattern rule, DateTime start, bool dateOnly, long offset, out DateTime periodStart)
        {
            IEnumerable<DateTime> days;
            var subDaily = false;
            switch (rule.Frequency)
            {
                case FrequencyType.Yearly:
                    var year = checked((int)(start.Year + offset));
                    periodStart = new DateTime(year, 1, 1);
                    days = YearDays(rule, start, year);
                    break;
                case FrequencyType.Monthly:
                    var month = new DateTime(start.Year, start.Month, 1).AddMonths(checked((int)offset));
                    periodStart = month;
                    days = MonthDays(rule, start, month.Year, month.Month);
                    break;
                case FrequencyType.Weekly:
                    var weekStart = start.Date.AddDays(-(((int)start.DayOfWeek - (int)rule.FirstDayOfWeek + 7) % 7)).AddDays(7 * offset);
                    periodStart = weekStart;
                    days = WeekDays(rule, start, weekStart);
                    break;
                case FrequencyType.Daily:
                    var day = start.Date.AddDays(offset);
                    periodStart = day;
                    days = DayMatches(rule, day) ? new[] { day } : new DateTime[0];
                    break;
                case FrequencyType.Hourly:
                case FrequencyType.Minutely:
                case FrequencyType.Secondly:
                    subDaily = true;
                    var unit = rule.Frequency == FrequencyType.Hourly ? TimeSpan.FromHours(1)
                        : rule.Frequency == FrequencyType.Minutely ? TimeSpan.FromMinutes(1) : TimeSpan.FromSeconds(1);
                    var truncated = new DateTime(start.Ticks - start.Ticks % unit.Ticks);
                    periodStart = truncated.AddTicks(unit.Ticks * offset);
                    days = DayMatches(rule, periodStart.Date) ? new[] { periodStart } : new DateTime[0];
                    break;
                default:
                    periodStart = DateTime.MaxValue.Date;
                    return new List<DateTime>();
            }

            var instances = new List<DateTime>();
            foreach (var d in days)
            {
                if (dateOnly)
                {
                    instances.Add(d.Date);
                    continue;
                }
                if (subDaily)
                {
                    instances.AddRange(SubDailyTimes(rule, start, d));
                    continue;
                }
                var hours = rule.ByHour.Count > 0 ? rule.ByHour : new List<int> { start.Hour };
                var minutes = rule.ByMinute.Count > 0 ? rule.ByMinute : new List<int> { start.Minute };
                var seconds = rule.BySecond.Count > 0 ? rule.BySecond : new List<int> { start.Second };
                foreach (var h in hours.Where(h => h >= 0 && h < 24))
                foreach (var m in minutes.Where(m => m >= 0 && m < 60))
                foreach (var s in seconds.Where(s => s >= 0 && s < 60))
                    instances.Add(d.Date.Add(new TimeSpan(h, m, s)));
            }
            instances = instances.Distinct().OrderBy(x => x).ToList();

            if (rule.BySetPosition.Count > 0 && instances.Count > 0)
            {
                var chosen = new List<DateTime>();
                foreach (var position in rule.BySetPosition)
                {
                    var index = position > 0 ? position - 1 : instances.Count + position;
                    if (position != 0 && index >= 0 && index < instances.Count) chosen.Add(instances[index]);
                }
                instances = chosen.Distinct().OrderBy(x => x).ToList();
            }
            return instances;
        }

        private static IEnumerable<DateTime> SubDailyTimes(RecurrencePattern rule, DateTime start, DateTime moment)
        {
            var minutes = rule.Frequency == FrequencyType.Hourly && rule.ByMinute.Count > 0 ? rule.ByMinute : new List<int> { moment.Minute };
            var seconds = rule.Frequency != FrequencyType.Secondly && rule.BySecond.Count > 0 ? rule.BySecond : new List<int> { moment.Second };
            foreach (var m in minutes.Where(m => m >= 0 && m < 60))
            foreach (var s in seconds.Where(s => s >= 0 && s < 60))
            {
                var time = new DateTime(moment.Year, moment.Month, moment.Day, moment.Hour, m, s);
                if (rule.ByHour.Count > 0 && !rule.ByHour.Contains(time.Hour)) continue;
                if (rule.Frequency != FrequencyType.Hourly && rule.ByMinute.Count > 0 && !rule.ByMinute.Contains(time.Minute)) continue;
                if (rule.Frequency == FrequencyType.Secondly && rule.BySecond.Count > 0 && !rule.BySecond.Contains(time.Second)) continue;
                yield return time;
            }
        }

        // ---- the days of one period ----

        private static IEnumerable<DateTime> YearDays(RecurrencePattern rule, DateTime start, int year)
        {
            var months = rule.ByMonth.Where(m => m >= 1 && m <= 12).Distinct().OrderBy(m => m).ToList();
            var yearStart = new DateTime(year, 1, 1);
            var daysInYear = DateTime.IsLeapYear(year) ? 366 : 365;

            if (rule.ByYearDay.Count > 0)
            {
                return rule.ByYearDay
                    .Where(n => n != 0 && Math.Abs(n) <= daysInYear)
                    .Select(n => yearStart.AddDays(n > 0 ? n - 1 : daysInYear + n))
                    .Where(d => (months.Count == 0 || months.Contains(d.Month)) && MonthDayMatches(rule, d) && WeekDayMatches(rule, d));
            }

            if (rule.ByWeekNo.Count > 0)
            {
                var result = new List<DateTime>();
                var firstWeek = FirstWeekStart(year, rule.FirstDayOfWeek);
                var weeks = (int)((FirstWeekStart(year + 1, rule.FirstDayOfWeek) - firstWeek).TotalDays / 7);
                var weekDays = rule.ByDay.Count > 0 ? rule.ByDay.Select(d => d.DayOfWeek).ToList() : new List<DayOfWeek> { start.DayOfWeek };
                foreach (var number in rule.ByWeekNo)
                {
                    if (number == 0 || Math.Abs(number) > weeks) continue;
                    var weekStart = firstWeek.AddDays(7 * (number > 0 ? number - 1 : weeks + number));
                    for (var i = 0; i < 7; i++)
                    {
                        var d = weekStart.AddDays(i);
                        if (d.Year != year || !weekDays.Contains(d.DayOfWeek)) continue;
                        if ((months.Count == 0 || months.Contains(d.Month)) && MonthDayMatches(rule, d)) result.Add(d);
                    }
                }
                return result;
            }

            if (rule.ByMonthDay.Count > 0)
            {
                var result = new List<DateTime>();
                foreach (var m in months.Count > 0 ? months : Enumerable.Range(1, 12).ToList())
                {
                    result.AddRange(ResolveMonthDays(rule.ByMonthDay, year, m).Where(d => WeekDayMatches(rule, d)));
                }
                return result;
            }

            if (rule.ByDay.Count > 0)
            {
                if (months.Count > 0)
                {
                    return months.SelectMany(m => ExpandByDay(rule.ByDay, new DateTime(year, m, 1), new DateTime(year, m, DateTime.DaysInMonth(year, m))));
                }
                return ExpandByDay(rule.ByDay, yearStart, new DateTime(year, 12, 31));
            }

            if (months.Count > 0)
            {
                return months.Where(m => start.Day <= DateTime.DaysInMonth(year, m)).Select(m => new DateTime(year, m, start.Day));
            }

            return start.Day <= DateTime.DaysInMonth(year, start.Month)
                ? new[] { new DateTime(year, start.Month, start.Day) }
                : new DateTime[0];
        }

        private static IEnumerable<DateTime> MonthDays(RecurrencePattern rule, DateTime start, int year, int month)
        {
            if (rule.ByMonth.Count > 0 && !rule.ByMonth.Contains(month)) return new DateTime[0];
            if (rule.ByMonthDay.Count > 0)
            {
                return ResolveMonthDays(rule.ByMonthDay, year, month).Where(d => WeekDayMatches(rule, d));
            }
            if (rule.ByDay.Count > 0)
            {
                return ExpandByDay(rule.ByDay, new DateTime(year, month, 1), new DateTime(year, month, DateTime.DaysInMonth(year, month)));
            }
            return start.Day <= DateTime.DaysInMonth(year, month)
                ? new[] { new DateTime(year, month, start.Day) }
                : new DateTime[0];
        }

        private static IEnumerable<DateTime> WeekDays(RecurrencePattern rule, DateTime start, DateTime weekStart)
        {
            var wanted = rule.ByDay.Count > 0 ? rule.ByDay.Select(d => d.DayOfWeek).ToList() : new List<DayOfWeek> { start.DayOfWeek };
            for (var i = 0; i < 7; i++)
            {
                var d = weekStart.AddDays(i);
                if (!wanted.Contains(d.DayOfWeek)) continue;
                if (rule.ByMonth.Count > 0 && !rule.ByMonth.Contains(d.Month)) continue;
                yield return d;
            }
        }

        /// <summary>BYMONTH, BYMONTHDAY, BYYEARDAY and BYDAY as limits (DAILY and shorter).</summary>
        private static bool DayMatches(RecurrencePattern rule, DateTime day)
        {
            if (rule.ByMonth.Count > 0 && !rule.ByMonth.Contains(day.Month)) return false;
            if (!MonthDayMatches(rule, day)) return false;
            if (rule.ByYearDay.Count > 0)
            {
                var daysInYear = DateTime.IsLeapYear(day.Year) ? 366 : 365;
                if (!rule.ByYearDay.Any(n => n == day.DayOfYear || n == day.DayOfYear - daysInYear - 1)) return false;
            }
            return WeekDayMatches(rule, day);
        }

        private static bool MonthDayMatches(RecurrencePattern rule, DateTime day)
        {
            if (rule.ByMonthDay.Count == 0) return true;
            var daysInMonth = DateTime.DaysInMonth(day.Year, day.Month);
            return rule.ByMonthDay.Any(n => n == day.Day || n == day.Day - daysInMonth - 1);
        }

        private static bool WeekDayMatches(RecurrencePattern rule, DateTime day)
        {
            return rule.ByDay.Count == 0 || rule.ByDay.Any(d => d.DayOfWeek == day.DayOfWeek);
        }

        private static IEnumerable<DateTime> ResolveMonthDays(IEnumerable<int> monthDays, int year, int month)
        {
            var daysInMonth = DateTime.DaysInMonth(year, month);
            foreach (var n in monthDays)
            {
                if (n == 0 || Math.Abs(n) > daysInMonth) continue;
                yield return new DateTime(year, month, n > 0 ? n : daysInMonth + n + 1);
            }
        }

        /// <summary>BYDAY within a month or a year: every such weekday, or the nth (from the end when
        /// negative) for an entry with an ordinal.</summary>
        private static IEnumerable<DateTime> ExpandByDay(IEnumerable<IWeekDay> byDay, DateTime first, DateTime last)
        {
            var result = new List<DateTime>();
            foreach (var entry in byDay)
            {
                var shift = ((int)entry.DayOfWeek - (int)first.DayOfWeek + 7) % 7;
                var matches = new List<DateTime>();
                for (var d = first.AddDays(shift); d <= last; d = d.AddDays(7)) matches.Add(d);
                var weekDay = entry as WeekDay;
                var ordinal = weekDay == null ? 0 : weekDay.Offset;
                if (ordinal == 0) result.AddRange(matches);
                else
                {
                    var index = ordinal > 0 ? ordinal - 1 : matches.Count + ordinal;
                    if (index >= 0 && index < matches.Count) result.Add(matches[index]);
                }
            }
            return result;
        }

        /// <summary>Week 1 is the first week (starting on WKST) with at least four days in the year.</summary>
        private static DateTime FirstWeekStart(int year, DayOfWeek weekStart)
        {
            var january1 = new DateTime(year, 1, 1);
            var delta = ((int)january1.DayOfWeek - (int)weekStart + 7) % 7;
            return delta <= 3 ? january1.AddDays(-delta) : january1.AddDays(7 - delta);
        }
    }
}
