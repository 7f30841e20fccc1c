using System;
using System.Collections.Generic;
using Ical.Net.Interfaces.Components;
using TimeZoneConverter;

namespace MellaLor.ExtendedMapi.Business
{
    public class CalendarOccurrence
    {

        public byte[] MsgEntryId { get; set; }
        /// <summary>
        /// A null params array gives an empty exception list; the list is kept ordered by start
        /// time.
        /// </summary>
        public CalendarOccurrence(IEvent ev, params CalendarOccurrence[] occurrences)
        {
            Event = ev;
            ExceptionOccurrences = new List<CalendarOccurrence>(occurrences ?? new CalendarOccurrence[0]);
            Sort();
        }

        public IEvent Event { get; private set; }
        public List<CalendarOccurrence> ExceptionOccurrences { get; private set; }

        public void Add(CalendarOccurrence occurrence)
        {
            // Adjust timezone
            if (occurrence.Event.Start.TzId != Event.Start.TzId)
            {
                AdjustTimeZone(occurrence, Event.Start.TzId);
            }

            ExceptionOccurrences.Add(occurrence);
            Sort();
        }

        private void Sort()
        {
            // Sorting again after every Add keeps the ordering invariant without the caller having
            // to do it.
            ExceptionOccurrences.Sort((a, b) => a.Event.Start.CompareTo(b.Event.Start));
        }

        /// <summary>
        /// Used to adjust the event's time based on the recurrence's time zone component. This will allow recurring events where
        /// exceptions occur *after* a series of standard occurrences to properly display without adjusting the time zone. Something
        /// that could case the meetings to be off based on the server's time zone.
        /// </summary>
        /// <param name="occurrence"></param>
        /// <param name="recurTimeZoneId"></param>
        private void AdjustTimeZone(CalendarOccurrence occurrence, string recurTimeZoneId)
        {
            try
            {
                // This throws for iCalendar TZIDs that are not Windows zone ids; the catch then
                // keeps the original times.
                var recurTimeZone = TZConvert.GetTimeZoneInfo(recurTimeZoneId);
                var occurrenceDtStart = TimeZoneInfo.ConvertTimeFromUtc(occurrence.Event.Start.AsUtc, recurTimeZone);
                var occurrenceDtEnd = TimeZoneInfo.ConvertTimeFromUtc(occurrence.Event.End.AsUtc, recurTimeZone);

                // The wall-clock time is recomputed from UTC, so the instant stays the same and
                // only the zone label changes.
                occurrence.Event.Start = new Ical.Net.DataTypes.CalDateTime(occurrenceDtStart, recurTimeZoneId);
                occurrence.Event.End = new Ical.Net.DataTypes.CalDateTime(occurrenceDtEnd, recurTimeZoneId);
            }
            catch
            {
                // If we can't find the recurrence time zone, we can just leave
                // the time zone alone.
            }
        }
    }
}
