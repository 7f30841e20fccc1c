/*
 * Holds one calendar cache entry as string properties. They are copied on construction, so later
 * edits to the caller's dictionary don't reach it.
 */
namespace CyvaVio.Desktop.Agent.ADC.Calendars
{
    using System.Collections.Generic;


    using Ical.Net.DataTypes;
    
    public class CalendarCacheDBItem : ICalendarCacheDBItem
    {
        public Dictionary<string, string> Properties { get; set; }

        public CalendarCacheDBItem(Dictionary<string, string> props)
        {
            Properties = new Dictionary<string, string>(props);
        }
    }
}
