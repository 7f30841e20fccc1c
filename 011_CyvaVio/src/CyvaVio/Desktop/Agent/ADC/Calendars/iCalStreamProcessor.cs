/*
 * Turns iCalendar streams into per-event items and merges several streams into one. Parse loads
 * each stream and wraps every event in its own single-event PUBLISH 2.0 calendar inside an
 * iCalItem. Aggregate copies the events from all input streams into one calendar and returns it
 * serialized as UTF-8. An iCalItem serializes its calendar again on each request, and it reads the
 * properties a cache schema asks for from its one event.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Ical.Net;
using Ical.Net.Serialization.iCalendar.Serializers;
using Ical.Net.ExtensionMethods;


namespace CyvaVio.Desktop.Agent.ADC.Calendars
{
    public class iCalStreamProcessor : ICalendarStreamProcessor<Calendar>
    {
        /// <summary>
        /// Parse is an iterator, so LoadFromStream runs only when enumeration starts and the stream
        /// must stay open until then. One item is yielded per event: a stream holding 2 calendars
        /// with 3 events in all gives 3 items.
        /// </summary>
        public IEnumerable<ICalendarItem> Parse(Stream stream)
        {
            var calendars = Calendar.LoadFromStream(stream);
            foreach (var cal in calendars)
            {
                foreach (var evt in cal.Events)
                {
                    // Each event gets its own calendar so that every iCalItem holds exactly one
                    // event, which GetProperties relies on when it reads Events[0].
                    Calendar evCal = new Calendar
                                         {
                                             Method = "PUBLISH",
                                             Version = "2.0"
                                         };
                    evCal.AddChild(evt);
                    var item = new iCalItem(evCal);
                    yield return item;
                }
            }
        }

        public Stream Aggregate(IEnumerable<Stream> streams)
        {
            var resultCalendar = new Calendar
                             {
                                 Method = "PUBLISH",
                                 Version = "2.0"
                             };
            var serializer = new CalendarSerializer();
            foreach (var stream in streams)
            {
                var calendars = Calendar.LoadFromStream(stream);
                foreach (var calendar in calendars)
                {
                    foreach (var evt in calendar.Events)
                    {
                        // Events are appended in stream order and then calendar order. With no
                        // streams or no events, the result is a serialized calendar with no
                        // events.
                        resultCalendar.Events.Add(evt);
                    }
                }
            }
            Stream result = new MemoryStream();
            serializer.Serialize(resultCalendar, result, Encoding.UTF8);
            // Rewinding lets the caller read from the start; the caller owns the returned
            // MemoryStream.
            result.Seek(0,SeekOrigin.Begin);

            return result;
        }

        public Stream Aggregate(IEnumerable<ICalendarItem<Calendar>> calendarItems)
        {
            return null;
        }

        public static KeyValuePair<Stream, Dictionary<string, string>> GetItemData(iCalItem item, ICalendarCacheSchema schema)
        {
            // Each call serializes the item again, so every call returns a new stream.
            return new KeyValuePair<Stream, Dictionary<string, string>>(item.GetItemStream(), item.GetProperties(schema));
        }
    }

    public class iCalItem : ICalendarItem<Calendar>
    {
        public Stream GetItemStream()
        {
            var serializer = new CalendarSerializer();
            var stream = new MemoryStream();
            serializer.Serialize(CalendarItem, stream, Encoding.UTF8);
            stream.Seek(0,SeekOrigin.Begin);
            return stream;
        }
        private Calendar CalendarItem { get; set; }

        internal iCalItem(Calendar calendar)
        {
            CalendarItem = calendar;
        }

        public Dictionary<string, string> GetProperties(ICalendarCacheSchema schema)
        {
            var props = new Dictionary<string, string>();

            // Only schema names found on the event are copied, and values pass through
            // Convert.ToString. A name that the schema lists twice makes Dictionary.Add throw.
            foreach(var key in schema.GetProperties())
            {
                if (key == "loc_id") continue; //Not available in Calendar Item
                if (CalendarItem.Events[0].Properties.ContainsKey(key))
                {
                    props.Add(key, Convert.ToString(CalendarItem.Events[0].Properties[key].Value));
                }
            }

            return props;
        }
    }
}
