/*
 * Stores item content under a configured root directory, keyed by the string identifier that
 * Create returns.
 */
using System.IO;

namespace CyvaVio.Desktop.Agent.ADC.Calendars
{
    public interface ICalendarItemCacheStorage
    {
        void Configure(string rootDirectory);

        string Create(Stream content);

        void Update(string identifier, Stream content);

        Stream GetStream(string identifier);

        bool Remove(string identifier);

        void Clear();
    }
}
