// Stand-in replacing the Ical.Net 2.x library: Ical.Net.Utility.RecurrenceUtil.GetOccurrences, the
// instances of an event in a time range: DTSTART, RRULE and RDATE instances less EXDATE and EXRULE
// ones (RFC 5545 3.8.5). Written from the callers and RFC 5545.
using System;
using System.Collections.Generic;
using System.Linq;
using Ical.Net.DataTypes;
using Ical.Net.Interfaces.Components;
using Ical.Net.Interfaces.DataTypes;

namespace Ical.Net.Utility
{
    public static class RecurrenceUtil
    {
        /// <summary>The instances of the event that overlap [periodStart, periodEnd), in start order.
        /// Each has the event's duration and is in the time zone of its DTSTART. DTSTART is an instance
        /// when the event has no rule, when a rule or RDATE produces it, and always when
        /// includeReferenceDateInResults is true (it then counts towards COUNT, as RFC 5545 says).</summary>
        public static HashSet<Occurrence> GetOccurrences(IEvent recurrable, IDateTime periodStart, IDateTime periodEnd,
            bool includeReferenceDateInResults)
        {
            var result = new HashSet<Occurrence>();
            var start = recurrable == null ? null : recurrable.Start;
            if (start == null) return result;

            var calendar = start is CalDateTime ? ((CalDateTime)start).AssociatedCalendar : null;
            var tzId = start.IsUniversalTime ? null : start.TzId;
            var dateOnly = !start.HasTime;
            var startWall = DateTime.SpecifyKind(dateOnly ? start.Value.Date : start.Value, DateTimeKind.Unspecified);
            Func<DateTime, CalDateTime> make = wall =>
                new CalDateTime(wall, tzId, start.IsUniversalTime, !dateOnly) { AssociatedCalendar = calendar };
            Func<DateTime, DateTime> toUtc = wall => make(wall).AsUtc;
            Func<IDateTime, DateTime> toWall = value =>
            {
                if (value.IsUniversalTime == start.IsUniversalTime && string.Equals(value.TzId, tzId, StringComparison.OrdinalIgnoreCase))
                    return DateTime.SpecifyKind(value.Value, DateTimeKind.Unspecified);
                if (!value.IsUniversalTime && value.TzId == null && tzId == null)
                    return DateTime.SpecifyKind(value.Value, DateTimeKind.Unspecified);
                return start.IsUniversalTime ? value.AsUtc : TimeZoneResolver.UtcToWallClock(value.AsUtc, tzId, calendar);
            };

            var duration = Duration(recurrable, start, dateOnly);
            var low = periodStart == null ? DateTime.MinValue : periodStart.AsUtc;
            var high = periodEnd == null ? DateTime.MaxValue : periodEnd.AsUtc;

            var instances = new SortedDictionary<DateTime, TimeSpan>();
            var rules = recurrable.RecurrenceRules.OfType<RecurrencePattern>().ToList();
            var rdates = recurrable.Properties.AllNamed("RDATE").Select(p => p.Value).OfType<IList<Period>>().ToList();

            if (rules.Count == 0 && rdates.Count == 0) instances[startWall] = duration;
            if (rules.Count > 0 && includeReferenceDateInResults) instances[startWall] = duration;
            foreach (var rule in rules)
            {
                foreach (var wall in RecurrenceEvaluator.Enumerate(rule, startWall, dateOnly, toUtc, includeReferenceDateInResults))
                {
                    if (toUtc(wall) >= high) break;
                    instances[wall] = duration;
                }
            }
            foreach (var period in rdates.SelectMany(list => list).Where(p => p != null && p.StartTime != null))
            {
                var wall = dateOnly ? period.StartTime.Value.Date : toWall(period.StartTime);
                var length = period.EndTime != null ? period.EndTime.AsUtc - period.StartTime.AsUtc
                    : period.Duration ?? duration;
                instances[DateTime.SpecifyKind(wall, DateTimeKind.Unspecified)] = length;
            }

            foreach (var period in recurrable.ExceptionDates.SelectMany(list => list).Where(p => p != null && p.StartTime != null))
            {
                var excluded = period.StartTime;
                if (!excluded.HasTime)
                {
                    foreach (var wall in instances.Keys.Where(w => w.Date == excluded.Value.Date).ToList()) instances.Remove(wall);
                }
                else
                {
                    instances.Remove(DateTime.SpecifyKind(toWall(excluded), DateTimeKind.Unspecified));
                }
            }
            foreach (var exrule in recurrable.Properties.AllNamed("EXRULE").Select(p => p.Value).OfType<RecurrencePattern>())
            {
                foreach (var wall in RecurrenceEvaluator.Enumerate(exrule, startWall, dateOnly, toUtc, false))
                {
                    if (toUtc(wall) >= high) break;
                    instances.Remove(wall);
                }
            }

            foreach (var instance in instances)
            {
                var begin = make(instance.Key);
                var end = make(instance.Key + instance.Value);
                var beginUtc = begin.AsUtc;
                if (beginUtc >= high) break;
                var endUtc = end.AsUtc;
                if (beginUtc >= low || endUtc > low)
                {
                    result.Add(new Occurrence(new Period(begin, end)));
                }
            }
            return result;
        }

        /// <summary>DTEND - DTSTART (in wall-clock time when both are in the same zone), DURATION, or a
        /// day for an all-day event without either.</summary>
        private static TimeSpan Duration(IEvent evt, IDateTime start, bool dateOnly)
        {
            var end = evt.End;
            if (end == null) return dateOnly ? TimeSpan.FromDays(1) : TimeSpan.Zero;
            if (dateOnly) return end.Value.Date - start.Value.Date;
            var sameZone = end.IsUniversalTime == start.IsUniversalTime
                           && string.Equals(end.TzId, start.TzId, StringComparison.OrdinalIgnoreCase);
            var span = sameZone ? end.Value - start.Value : end.AsUtc - start.AsUtc;
            return span < TimeSpan.Zero ? TimeSpan.Zero : span;
        }
    }
}
