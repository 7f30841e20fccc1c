using System.Collections.Generic;
using System.IO;

namespace CyvaVio.Desktop.Agent.ADC.Calendars
{
    public interface ICalendarStreamProcessor
    {
        /// <summary>
        /// Splits a calendar stream into individual items.
        /// </summary>
        IEnumerable<ICalendarItem> Parse(Stream stream);

        /// <summary>
        /// Combines several item streams into one, the reverse of Parse.
        /// </summary>
        Stream Aggregate(IEnumerable<Stream> streams);
    }

    /// <summary>
    /// A stream processor whose items wrap calendars of type T.
    /// </summary>
    public interface ICalendarStreamProcessor<T> : ICalendarStreamProcessor
    {
        Stream Aggregate(IEnumerable<ICalendarItem<T>> calendarItems);
    }
}
