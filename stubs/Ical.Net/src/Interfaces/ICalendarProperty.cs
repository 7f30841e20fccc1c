// Stand-in replacing the Ical.Net 2.x library: the content-line interface (Ical.Net.Interfaces.General).
// Written from the callers and RFC 5545.
using Ical.Net.General;

namespace Ical.Net.Interfaces.General
{
    /// <summary>One content line: name, parameters and (typed) value.</summary>
    public interface ICalendarProperty
    {
        string Name { get; }
        object Value { get; set; }
        CalendarParameterList Parameters { get; }
    }
}
