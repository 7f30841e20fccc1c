/*
 * Configured with a cache database and item storage, Apply takes properties and an item stream,
 * returns identifiers and reports deletions through an out flag.
 */
using System.Collections.Generic;
using System.IO;

namespace CyvaVio.Desktop.Agent.ADC.Calendars
{
    public interface ICalendarChangeApplicator
    {
        void Configure(ICalendarCacheDB cacheDB, ICalendarItemCacheStorage storage);

        IEnumerable<string> Apply(Dictionary<string, string> value, Stream key, out bool deleted);
    }
}
