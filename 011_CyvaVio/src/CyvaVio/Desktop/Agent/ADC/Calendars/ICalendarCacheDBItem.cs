/*
 * Describes a cached calendar entry as a mutable string-to-string property map.
 */
using System.Collections.Generic;

namespace CyvaVio.Desktop.Agent.ADC.Calendars
{
    public interface ICalendarCacheDBItem
    {
        Dictionary<string, string> Properties { get; set; }
    }
}
