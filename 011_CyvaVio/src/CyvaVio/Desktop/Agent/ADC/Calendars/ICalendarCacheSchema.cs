/*
 * Exposes a calendar cache schema as an enumerable of property-name strings.
 */
using System.Collections.Generic;

namespace CyvaVio.Desktop.Agent.ADC.Calendars
{
    public interface ICalendarCacheSchema
    {
        IEnumerable<string> GetProperties();
    }
}
