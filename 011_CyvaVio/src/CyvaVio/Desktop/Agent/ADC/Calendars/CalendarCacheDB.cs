using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;

using MellaLor.Utilities;

namespace CyvaVio.Desktop.Agent.ADC.Calendars
{

    /// <summary>
    /// This class is a DB implementation for the calendar cache.
    /// </summary>
    public class CalendarCacheDB : ICalendarCacheDB
    {
        /// <summary>
        /// Null until Configure runs and again after Dispose. Every data member below dereferences
        /// it, so calling them outside that window throws.
        /// </summary>
        private ICalendarCacheDBStore DBData { get; set; }
        private ICalendarCacheSchema Schema { get; set; }

        private string CalendarID { get; set; }
        private string RootDirectory { get; set; }

        public CalendarCacheDB()
        {}

        public void Dispose()
        {
            // The guard lets Dispose be called twice, or before Configure, without error.
            if (DBData != null)
            {
                DBData.Dispose();
                DBData = null;
            }
        }

        /// <summary>
        /// <para>
        /// Configures the underlying store and the root directory to use.
        /// Depends upon the Calendar API to provide a unique CalendarId that
        /// will identify the filename for the calendar store.
        /// </para>
        /// <para>
        /// The root directory will be created if it does not already exist.
        /// </para>
        /// </summary>
        /// <param name="rootDirectory"></param>
        /// <param name="calendarID"></param>
        public void Configure(string rootDirectory, string calendarID)
        {
            CalendarID = calendarID;
            RootDirectory = rootDirectory;

            if (!Directory.Exists(RootDirectory))
            {
                Directory.CreateDirectory(RootDirectory);
            }
            // Each calendar gets its own store file named from its id. For example, root
            // "C:\cache" and id "abc" give "C:\cache\abc.db". The schema is read back from the
            // store so GetSchema reflects what that file holds.
            DBData = new CalendarCacheDBStore(Path.Combine(rootDirectory, String.Format("{0}.db", calendarID)));
            Schema = DBData.GetSchema();
        }
        public void Clear()
        {
            DBData.Clear();
        }
        public bool Contains(string identifier)
        {
            return DBData.ContainsKey(identifier);
        }

        /// <summary>
        /// This add operation operates as a create or update. If the item already exists
        /// as noted by the identifying UID (from the item's properties), then the item
        /// will be removed from the store before it is added.
        /// </summary>
        /// <param name="properties">The item as a set of identifier-value pairs (X-UID required).</param>
        public void CreateOrUpdate(Dictionary<string, string> properties)
        {
            // X-UID is the store key, so an item without it has no identity and is rejected.
            if (!properties.ContainsKey("X-UID"))
            {
                throw new Exception("No UID provided");
            }

            // Removing first means the new properties fully replace the old item instead of
            // merging with it.
            if (DBData.ContainsKey(properties["X-UID"]))
            {
                DBData.Remove(properties["X-UID"]);
            }

            // The dictionary is copied, so later changes to the caller's dictionary do not reach
            // the stored item.
            DBData[properties["X-UID"]] = new Dictionary<string, string>(properties);
        }
        /// <summary>
        /// Retrieves the items from the store that exist.
        /// </summary>
        /// <param name="ids"></param>
        /// <returns></returns>
        public IEnumerable<ICalendarCacheDBItem> Get(IEnumerable<string> ids)
        {
            // The result is lazy: lookups and warnings run each time it is enumerated, not when
            // Get is called. Ids with no stored item are logged and dropped, so the result can be
            // shorter than the input.
            return ids.Select(id =>
                              {
                                  var item = DBData[id];
                                  if (item != null)
                                  {
                                      return new CalendarCacheDBItem(item);
                                  }

                                  Context.Current.Logger.WarnFormat("The requested calendar item {0} wasn't found in Cache DB.", id);

                                  return null;
                              }).Where(item => item != null);
        }

        /// <summary>
        /// Retrieve all of calendar cache DB items
        /// </summary>
        /// <returns></returns>
        public IEnumerable<ICalendarCacheDBItem> GetAll()
        {
            return DBData.Select(item => new CalendarCacheDBItem(item));
        }

        /// <summary>
        /// Returns all UIDs in the current store
        /// </summary>
        /// <returns></returns>
        public IEnumerable<String> GetIdentifiers()
        {
            return DBData.GetIdentifiers();
        }

        /// This remove operation will remove any item that matches the identifier.
        /// An item matches an identifier if its identifier starts with the provided
        /// identifier. This can occur for events that are recurring or have child
        /// components.
        /// <param name="ids">The list of unique identifiers for Calendar items.</param>
        public bool Remove(IEnumerable<string> ids)
        {
            // The ids are materialised once so the Any test below does not re-enumerate the
            // caller's sequence for every stored identifier.
            var identifiers = new List<string>(ids);
            IEnumerable<string> allIdentifiers = DBData.GetIdentifiers();

            // Remove any item that starts with a supplied identifier
            IEnumerable<String> itemsToRemove = allIdentifiers.Where(item => identifiers.Any(item.StartsWith));

            // This is a prefix match, so "A" removes "A" and "A-1" but also "AB".
            foreach (string item in itemsToRemove)
            {
                DBData.Remove(item);
            }

            // Returns true whether or not anything matched.
            return true;
        }
        public ICalendarCacheSchema GetSchema()
        {
            return Schema;
        }

        /// <summary>
        /// This schema is used everytime an item is persisted, and maps the item's properties (items as noted
        /// in iCal's RFC) to somewhat generalized values.
        /// </summary>
        /// <param name="schema"></param>
        /// <returns></returns>
        public bool SetSchema(ICalendarCacheSchema schema)
        {
            // The schema is kept here and pushed to the store so both use the same mapping.
            Schema = schema;
            DBData.SetSchema(Schema);
            return true;
        }
    }
}
