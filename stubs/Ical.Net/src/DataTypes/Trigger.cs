// Stand-in replacing the Ical.Net 2.x library: Ical.Net.DataTypes.Trigger, the VALARM TRIGGER value
// (RFC 5545 3.8.6.3): a duration relative to the start (or end) or an absolute UTC date-time.
// Written from the callers and RFC 5545.
using System;
using Ical.Net.Interfaces.DataTypes;

namespace Ical.Net.DataTypes
{
    public class Trigger
    {
        internal Trigger()
        {
        }

        /// <summary>A trigger relative to the start; negative spans are before it.</summary>
        public Trigger(TimeSpan duration)
        {
            Duration = duration;
        }

        /// <summary>Null for an absolute trigger.</summary>
        public TimeSpan? Duration { get; set; }

        /// <summary>The absolute trigger time (VALUE=DATE-TIME), else null.</summary>
        internal IDateTime DateTime { get; set; }

        /// <summary>The RELATED parameter: "START" (default) or "END".</summary>
        internal string Related { get; set; }
    }
}
