/*
 * Keeps a copied list of calendar cache property names and hands it back through GetProperties.
 */
namespace CyvaVio.Desktop.Agent.ADC.Calendars
{
    using System.Collections.Generic;


    public class CalendarCacheSchema : ICalendarCacheSchema
    {
        private List<string> SchemaKeys { get; set; }

        public CalendarCacheSchema(IEnumerable<string> schemaKeys)
        {
            SchemaKeys = new List<string>(schemaKeys);
        }

        public IEnumerable<string> GetProperties()
        {
            // Returns the held list itself, not a new copy.
            return SchemaKeys;
        }
    }
}
