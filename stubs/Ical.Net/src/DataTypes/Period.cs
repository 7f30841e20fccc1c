// Stand-in replacing the Ical.Net 2.x library: Ical.Net.DataTypes.Period, PeriodList (the values of an
// EXDATE / RDATE line, RFC 5545 3.8.5.1-2) and Occurrence (one instance of a recurring event).
// Written from the callers and RFC 5545.
using System;
using System.Collections.Generic;
using Ical.Net.Interfaces.DataTypes;

namespace Ical.Net.DataTypes
{
    /// <summary>A DATE, DATE-TIME or PERIOD value. EndTime is null for a plain date or date-time.</summary>
    public class Period
    {
        public Period(IDateTime start)
        {
            StartTime = start;
        }

        internal Period(IDateTime start, IDateTime end)
        {
            StartTime = start;
            EndTime = end;
        }

        public IDateTime StartTime { get; internal set; }

        public virtual IDateTime EndTime { get; set; }

        /// <summary>For a PERIOD written as start/duration.</summary>
        internal TimeSpan? Duration { get; set; }

        public override bool Equals(object obj)
        {
            var other = obj as Period;
            return other != null && Equals(other.StartTime, StartTime) && Equals(other.EndTime, EndTime);
        }

        public override int GetHashCode()
        {
            return (StartTime == null ? 0 : StartTime.GetHashCode()) ^ (EndTime == null ? 0 : EndTime.GetHashCode() * 31);
        }
    }

    /// <summary>The values of one EXDATE / RDATE line. TzId is written as the line's TZID.</summary>
    public class PeriodList : List<Period>, IPeriodList
    {
        public string TzId { get; set; }

        public void Add(IDateTime dateTime)
        {
            Add(new Period(dateTime));
        }
    }

    /// <summary>One instance of an event: its start and end.</summary>
    public class Occurrence
    {
        internal Occurrence(Period period)
        {
            Period = period;
        }

        public Period Period { get; private set; }

        public override bool Equals(object obj)
        {
            var other = obj as Occurrence;
            return other != null && Equals(other.Period, Period);
        }

        public override int GetHashCode()
        {
            return Period.GetHashCode();
        }
    }
}
