/*
 * Disposable calendar cache strategy: Configure supplies the cache, stream processor, resource
 * provider, client and mapping IDs and root directory, item updates arrive as streams or strings,
 * and deletions arrive as streams.
 */
using System;
using System.IO;

namespace CyvaVio.Desktop.Agent.ADC.Calendars
{
    public interface ICalendarCacheStrategy : IDisposable
    {
        void Configure(ICalendarItemCache cache, ICalendarStreamProcessor streamProcessor, IADCResourceProvider provider, string clientID, string mappingUID, string cacheRootDirectory);

        void Clear();

        void CalendarItemUpdate(Stream calendarItem);

        void CalendarItemUpdate(string content);

        void CalendarItemDeleted(Stream calendarItem);

        void Start();
    }
}
