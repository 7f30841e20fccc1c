/*
 * Applies one calendar change to a local cache: CacheDB holds each item's properties and Storage
 * holds its data stream, linked by the item's "loc_id" property. Configure must run before Apply,
 * or both are null. Apply either deletes cached items, matched within a calendar by event id
 * prefix or by matter id when the parent is flagged deleted, or replaces the item's stream and
 * writes its properties, then returns the affected X-UID values.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace CyvaVio.Desktop.Agent.ADC.Calendars
{
    public class CalendarChangeApplicator : ICalendarChangeApplicator
    {
        #region Interface implementation

        private ICalendarCacheDB CacheDB { get; set; }
        private ICalendarItemCacheStorage Storage { get; set; }

        public void Configure(ICalendarCacheDB cacheDB, ICalendarItemCacheStorage storage)
        {
            CacheDB = cacheDB;
            Storage = storage;
        }

        /// <summary>
        /// Both flags are lower-cased before comparing, so "True" or "TRUE" also count. Without a
        /// delete flag, dbValues must hold "X-UID", and the dictionary itself gains "loc_id".
        /// </summary>
        public IEnumerable<string> Apply(Dictionary<string, string> dbValues, Stream data, out bool deleted)
        {
            deleted = false;
            if (dbValues.ContainsKey("X-ISDELETED")
                && dbValues["X-ISDELETED"].ToLower() == "true")
            {
                // StartsWith picks the item whose event id equals the given one plus any whose id
                // extends it, e.g. "E1" also matches "E1-2".
                var values = CacheDB
                    .GetAll()
                    .Where(item => item.Properties["X-TRCALID"] == dbValues["X-TRCALID"]
                        && item.Properties["X-TREVENTID"].StartsWith(dbValues["X-TREVENTID"]))
                    ;
                var keys = new List<ICalendarCacheDBItem>(values);
                // When nothing matches, a list holding one empty string is returned and deleted
                // stays false.
                if (!keys.Any())
                    return new List<string> { "" };

                // Remove enties corresponding to parent and all child items.
                CacheDB.Remove(keys.Select(item => item.Properties["X-UID"]));

                foreach (var key in keys)
                {
                    Storage.Remove(key.Properties["loc_id"]);
                }

                deleted = true;
                return keys.Select(item => item.Properties["X-UID"]).ToList();
            }

            if (dbValues.ContainsKey("X-PARENTISDELETED")
                && dbValues["X-PARENTISDELETED"].ToLower() == "true")
            {
                var values = CacheDB
                    .GetAll()
                    .Where(item => item.Properties["X-TRMATTERID"] == dbValues["X-TRMATTERID"])
                    ;
                var keys = new List<ICalendarCacheDBItem>(values);
                if (!keys.Any())
                    return new List<string> { "" };

                // Remove entries corresponding to parent and all child items.
                CacheDB.Remove(keys.Select(item => item.Properties["X-UID"]));

                foreach (var key in keys)
                {
                    Storage.Remove(key.Properties["loc_id"]);
                }

                deleted = true;
                return keys.Select(item => item.Properties["X-UID"]);
            }

            // The old stream is removed before the new one is created, so Storage keeps one stream
            // per cached item.
            if (CacheDB.Contains(dbValues["X-UID"]))
            {
                var items = CacheDB.Get(new List<string> { dbValues["X-UID"] });
                foreach (var item in items)
                {
                    Storage.Remove(item.Properties["loc_id"]);
                }
            }

            // Storage.Create runs first so the new loc_id is in dbValues when CreateOrUpdate
            // receives them.
            dbValues["loc_id"] = Storage.Create(data);
            CacheDB.CreateOrUpdate(dbValues);

            return new List<string> { dbValues["X-UID"] };
        }

        #endregion
    }
}
