using System.Collections.Generic;
using System.IO;

namespace CyvaVio.Desktop.Agent.ADC.Calendars
{
    /// <summary>
    /// A parsed calendar item: its properties follow the given schema, and its stream holds the raw
    /// content.
    /// </summary>
    public interface ICalendarItem
    {
        Dictionary<string, string> GetProperties(ICalendarCacheSchema schema);
        Stream GetItemStream();
    }

    /// <summary>
    /// A calendar item wrapping a calendar of type T.
    /// </summary>
    public interface ICalendarItem<T> : ICalendarItem
    {
    }
}
