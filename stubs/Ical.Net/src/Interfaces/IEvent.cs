// Stand-in replacing the Ical.Net 2.x library: component interfaces (Ical.Net.Interfaces.Components).
// Written from the callers and RFC 5545.
using System.Collections.Generic;
using Ical.Net.DataTypes;
using Ical.Net.General;
using Ical.Net.Interfaces.DataTypes;

namespace Ical.Net.Interfaces.Components
{
    /// <summary>Any BEGIN/END block: its name and its content lines.</summary>
    public interface ICalendarComponent
    {
        string Name { get; }
        CalendarPropertyList Properties { get; }
    }

    /// <summary>A VEVENT (RFC 5545 3.6.1). Every member reads or writes the event's content lines.</summary>
    public interface IEvent : ICalendarComponent
    {
        IDateTime Start { get; set; }
        IDateTime End { get; set; }
        bool IsAllDay { get; }
        string Uid { get; set; }
        string Summary { get; set; }
        string Description { get; set; }
        string Location { get; set; }
        IDateTime LastModified { get; set; }
        IDateTime RecurrenceId { get; set; }
        int Sequence { get; set; }
        Organizer Organizer { get; set; }
        IList<IAttendee> Attendees { get; }
        IList<IAttachment> Attachments { get; }
        IList<Alarm> Alarms { get; }
        IList<string> Categories { get; }
        IList<IRecurrencePattern> RecurrenceRules { get; }
        IList<IPeriodList> ExceptionDates { get; }
    }
}
