/*
 * Builds the parts of a calendar cache. The strategy, database, storage, change applicator and
 * stream processor come from the generic type arguments, and each Create call makes a fresh one
 * through its parameterless constructor. The schema is built from the property names given at
 * construction. The new() constraints are what let each Create method instantiate its type
 * argument directly.
 */
namespace CyvaVio.Desktop.Agent.ADC.Calendars
{
    using System.Collections.Generic;


    public class CalendarCacheFactory<TStrategy, TCreateDB, TStorage, TApplicator, TStreamProcessor> : ICalendarCacheFactory 
        where TStrategy : class, ICalendarCacheStrategy, new() 
        where TCreateDB : class, ICalendarCacheDB, new()
        where TStorage : class, ICalendarItemCacheStorage, new()
        where TApplicator : class, ICalendarChangeApplicator, new()
        where TStreamProcessor : class, ICalendarStreamProcessor, new()
    {
        private List<string> SchemaProperties { get; set; }

        public CalendarCacheFactory(IEnumerable<string> list)
        {
            // Copies the names, so later changes to the caller's collection don't alter schemas
            // made afterwards. A null list throws ArgumentNullException.
            SchemaProperties = new List<string>(list);
        }

        public ICalendarCacheStrategy CreateStrategy()
        {
            return new TStrategy();
        }

        public ICalendarCacheDB CreateDB()
        {
            return new TCreateDB();
        }

        public ICalendarItemCacheStorage CreateStorage()
        {
            return new TStorage();
        }

        public ICalendarCacheSchema CreateSchema()
        {
            return new CalendarCacheSchema(SchemaProperties);
        }

        public ICalendarChangeApplicator CreateApplicator()
        {
            return new TApplicator();
        }

        public ICalendarStreamProcessor CreateStreamProcessor()
        {
            return new TStreamProcessor();
        }
    }
}
