// Stand-in replacing the Ical.Net 2.x library: the calendar interfaces the callers name
// (Ical.Net.Interfaces.ICalendar, IICalendarCollection). Written from the callers and RFC 5545.
using System.Collections.Generic;
using Ical.Net.Interfaces.Components;

namespace Ical.Net.Interfaces
{
    /// <summary>A VCALENDAR object: its events and its VTIMEZONE definitions.</summary>
    public interface ICalendar : ICalendarComponent
    {
        IList<IEvent> Events { get; }
        IList<VTimeZone> TimeZones { get; }
    }

    /// <summary>The calendars read from one stream (a stream may hold several VCALENDAR objects).</summary>
    public interface IICalendarCollection : IList<ICalendar>
    {
    }
}
