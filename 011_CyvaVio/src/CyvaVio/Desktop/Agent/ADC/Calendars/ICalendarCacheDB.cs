/*
 * Declares the contract for a cache of property dictionaries: Configure takes a root directory and
 * calendar ID, then entries are read, written and removed by identifier, and the property schema
 * can be read or set.
 */
using System;
using System.Collections.Generic;

namespace CyvaVio.Desktop.Agent.ADC.Calendars
{
    public interface ICalendarCacheDB : IDisposable
    {
        void Configure(string rootDirectory, string calendarID);

        void Clear();

        bool Contains(string identifier);

        void CreateOrUpdate(Dictionary<string, string> properties);

        IEnumerable<ICalendarCacheDBItem> Get(IEnumerable<string> ids);

        IEnumerable<ICalendarCacheDBItem> GetAll();

        IEnumerable<string> GetIdentifiers();

        bool Remove(IEnumerable<string> ids);

        ICalendarCacheSchema GetSchema();

        bool SetSchema(ICalendarCacheSchema schema);
    }
}
