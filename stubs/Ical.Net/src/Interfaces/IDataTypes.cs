// Stand-in replacing the Ical.Net 2.x library: data type interfaces (Ical.Net.Interfaces.DataTypes).
// Written from the callers and RFC 5545.
using System;
using System.Collections.Generic;
using Ical.Net.DataTypes;
using Ical.Net.General;

namespace Ical.Net.Interfaces.DataTypes
{
    /// <summary>A DATE or DATE-TIME value: UTC, floating, or wall-clock time in a TZID.</summary>
    public interface IDateTime : IComparable<IDateTime>
    {
        /// <summary>The value as written: UTC for UTC values, else the wall-clock time.</summary>
        DateTime Value { get; }
        DateTime AsUtc { get; }
        DateTime AsSystemLocal { get; }
        string TzId { get; }
        bool IsUniversalTime { get; }
        bool HasTime { get; }
        DateTime Date { get; }
        int Day { get; }
    }

    /// <summary>An ATTENDEE (cal-address with its parameters).</summary>
    public interface IAttendee
    {
        string Role { get; set; }
        Uri Value { get; }
    }

    /// <summary>An ATTACH value: a URI or inline BASE64 data.</summary>
    public interface IAttachment
    {
        CalendarParameterList Parameters { get; }
        Uri Uri { get; set; }
        byte[] Data { get; set; }
    }

    /// <summary>The values of one EXDATE or RDATE line.</summary>
    public interface IPeriodList : IList<Period>
    {
    }

    /// <summary>An RRULE / EXRULE value (RFC 5545 3.3.10).</summary>
    public interface IRecurrencePattern
    {
        FrequencyType Frequency { get; set; }
        int Interval { get; set; }
        /// <summary>COUNT; 0 when the rule has none.</summary>
        int Count { get; set; }
        /// <summary>UNTIL; DateTime.MinValue when the rule has none.</summary>
        DateTime Until { get; set; }
        List<IWeekDay> ByDay { get; }
        List<int> ByMonthDay { get; }
        List<int> BySetPosition { get; }
        DayOfWeek FirstDayOfWeek { get; set; }
    }

    /// <summary>A BYDAY entry.</summary>
    public interface IWeekDay
    {
        DayOfWeek DayOfWeek { get; }
    }
}
