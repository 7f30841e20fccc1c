/*
 * Declares one creation method for each calendar cache collaborator: strategy, database, item
 * storage, schema, change applicator and stream processor.
 */
namespace CyvaVio.Desktop.Agent.ADC.Calendars
{
    public interface ICalendarCacheFactory
    {
        ICalendarCacheStrategy CreateStrategy();

        ICalendarCacheDB CreateDB();

        ICalendarItemCacheStorage CreateStorage();

        ICalendarCacheSchema CreateSchema();

        ICalendarChangeApplicator CreateApplicator();

        ICalendarStreamProcessor CreateStreamProcessor();
    }
}
