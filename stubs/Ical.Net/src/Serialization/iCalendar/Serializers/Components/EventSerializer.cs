// Stand-in replacing the Ical.Net 2.x library: Ical.Net.Serialization.iCalendar.Serializers.Components.EventSerializer,
// which writes a lone VEVENT and reads one back (the callers copy events this way).
// Written from the callers and RFC 5545.
using System;
using System.IO;
using System.Linq;
using System.Text;

namespace Ical.Net.Serialization.iCalendar.Serializers.Components
{
    public class EventSerializer
    {
        public EventSerializer()
        {
        }

        public string SerializeToString(object obj)
        {
            var component = obj as CalendarComponent;
            if (component == null) throw new ArgumentException("Not a calendar component.", "obj");
            var output = new StringBuilder();
            ComponentWriter.Write(component, output);
            return output.ToString();
        }

        /// <summary>Reads the first VEVENT of the text (alone or inside a VCALENDAR); null when there
        /// is none.</summary>
        public object Deserialize(TextReader reader)
        {
            foreach (var component in CalendarReader.ReadComponents(reader))
            {
                if (component is Event) return component;
                var inner = component.Children.OfType<Event>().FirstOrDefault();
                if (inner != null) return inner;
            }
            return null;
        }
    }
}
