// Stand-in replacing the Ical.Net 2.x library: the component base class and the enums the callers use
// (Ical.Net.FrequencyType, Ical.Net.AlarmAction). Written from the callers and RFC 5545.
using System;
using System.Collections.Generic;
using System.Globalization;
using Ical.Net.General;
using Ical.Net.Interfaces.Components;

namespace Ical.Net
{
    /// <summary>RRULE FREQ values (RFC 5545 3.3.10).</summary>
    public enum FrequencyType
    {
        None,
        Secondly,
        Minutely,
        Hourly,
        Daily,
        Weekly,
        Monthly,
        Yearly
    }

    /// <summary>VALARM ACTION values (RFC 5545 3.8.6.1).</summary>
    public enum AlarmAction
    {
        Audio,
        Display,
        Email,
        Procedure
    }

    /// <summary>A BEGIN:name ... END:name block: its content lines in order and its sub-components.
    /// Components the stand-in has no class for (STANDARD, DAYLIGHT, VTODO, X-...) are kept as they
    /// are and written back.</summary>
    public class CalendarComponent : ICalendarComponent
    {
        internal CalendarComponent(string name)
        {
            Name = name;
            Children = new List<CalendarComponent>();
        }

        public string Name { get; internal set; }

        public CalendarPropertyList Properties { get; } = new CalendarPropertyList();

        internal List<CalendarComponent> Children { get; private set; }

        internal T GetValue<T>(string name) where T : class
        {
            var line = Properties[name];
            return line == null ? null : line.Value as T;
        }

        internal string GetText(string name)
        {
            var line = Properties[name];
            if (line == null || line.Value == null) return null;
            return line.Value as string ?? Convert.ToString(line.Value, CultureInfo.InvariantCulture);
        }
    }
}
