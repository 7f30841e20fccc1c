/*
 * Defines a disposable store of string property dictionaries keyed by identifier, enumerable over
 * its dictionaries, with a get/set indexer, removal and schema access.
 */
using System;
using System.Collections.Generic;

namespace CyvaVio.Desktop.Agent.ADC.Calendars
{
    public interface ICalendarCacheDBStore : IEnumerable<Dictionary<string, string>>, IDisposable
    {
        ICalendarCacheSchema GetSchema();

        void SetSchema(ICalendarCacheSchema schema);

        bool ContainsKey(string key);

        IEnumerable<string> GetIdentifiers();

        void Remove(string identifier);

        Dictionary<string, string> this[string key] { get; set; }

        void Clear();
    }
}
