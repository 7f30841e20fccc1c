// Stand-in replacing the Ical.Net 2.x library: Ical.Net.Serialization.iCalendar.Serializers.CalendarSerializer,
// which writes a calendar (or any component) as RFC 5545 text: CRLF line ends, lines folded at 75 octets.
// Written from the callers and RFC 5545.
using System;
using System.IO;
using System.Linq;
using System.Text;
using Ical.Net.Serialization.iCalendar.Serializers.DataTypes;

namespace Ical.Net.Serialization.iCalendar.Serializers
{
    public class CalendarSerializer
    {
        public CalendarSerializer()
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

        /// <summary>Writes the text in the given encoding (no byte-order mark) and leaves the stream
        /// open, positioned after it.</summary>
        public void Serialize(object obj, Stream stream, Encoding encoding)
        {
            var bytes = (encoding ?? Encoding.UTF8).GetBytes(SerializeToString(obj));
            stream.Write(bytes, 0, bytes.Length);
            stream.Flush();
        }
    }

    internal static class ComponentWriter
    {
        private const string DefaultProductId = "-//ical.net stand-in//NONSGML ical.net 2.x API//EN";

        internal static void Write(CalendarComponent component, StringBuilder output)
        {
            PropertyCodec.AppendFolded(output, "BEGIN:" + component.Name.ToUpperInvariant());
            if (component is Calendar)
            {
                // PRODID and VERSION are required in every iCalendar object (RFC 5545 3.6).
                if (!component.Properties.ContainsKey("PRODID")) PropertyCodec.AppendFolded(output, "PRODID:" + DefaultProductId);
                if (!component.Properties.ContainsKey("VERSION")) PropertyCodec.AppendFolded(output, "VERSION:2.0");
            }
            foreach (var property in component.Properties)
            {
                PropertyCodec.AppendFolded(output, PropertyCodec.Format(property));
            }
            // A calendar's VTIMEZONEs go first, so a reader meets each TZID's definition before
            // the values that use it; otherwise sub-components keep their order.
            var children = component is Calendar
                ? component.Children.Where(c => c is VTimeZone).Concat(component.Children.Where(c => !(c is VTimeZone)))
                : component.Children;
            foreach (var child in children)
            {
                Write(child, output);
            }
            PropertyCodec.AppendFolded(output, "END:" + component.Name.ToUpperInvariant());
        }
    }
}
