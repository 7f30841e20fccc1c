using System.Collections.Generic;
using System.IO;

namespace CyvaVio.Desktop.Agent.ADC.Calendars
{
    /// <summary>
    /// Calendar cache for many mappings, each identified by mapperUID.
    /// </summary>
    public interface ICalendarItemCache
    {
        /// <summary>
        /// Returns the sorted identifiers that changed under "update" and those removed under
        /// "delete", which callers pass to FireCacheChange and FireItemsRemoved.
        /// </summary>
        IDictionary<string, SortedSet<string>> Update(string mapperUID, IEnumerable<KeyValuePair<Stream, Dictionary<string, string>>> parse);

        bool UpdateFromStream(string mapperUID, Stream stream);

        bool DeleteFromStream(string mapperUID, Stream stream);

        bool UpdateFromString(string mapperUID, string content);

        ICalendarCacheSchema GetSchema(string mapperUID);

        /// <summary>
        /// Notifies listeners that the listed items in the folder changed.
        /// </summary>
        void FireCacheChange(string folderId, IEnumerable<string> ids);

        void FireItemsRemoved(string folderId, IEnumerable<string> ids);

        /// <summary>
        /// Returns the requested items combined into a single stream.
        /// </summary>
        Stream GetItems(string mapperUID, IEnumerable<string> ids);

        Stream GetAllItems(string mapperUID);

        IEnumerable<string> GetItemIdentifiers(string mapperUID);

        void Clear(string mapperUID);
    }
}
