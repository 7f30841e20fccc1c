// Stand-in replacing the Ical.Net 2.x library: the iCalendar reader (internal): line unfolding, content
// lines with parameters, the BEGIN/END component tree and typed values.
// Written from RFC 5545 (3.1 content lines, 3.2 parameters, 3.4 iCalendar object).
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Ical.Net.General;
using Ical.Net.Serialization.iCalendar.Serializers.DataTypes;
using Ical.Net.Utility;

namespace Ical.Net.Serialization
{
    internal static class CalendarReader
    {
        /// <summary>Every VCALENDAR in the text; components found outside one (e.g. a bare VEVENT)
        /// are gathered into a calendar of their own.</summary>
        internal static CalendarCollection ReadCalendars(TextReader reader)
        {
            var result = new CalendarCollection();
            Calendar loose = null;
            foreach (var component in ReadComponents(reader))
            {
                var calendar = component as Calendar;
                if (calendar != null)
                {
                    result.Add(calendar);
                    loose = null;
                    continue;
                }
                if (loose == null)
                {
                    loose = new Calendar();
                    result.Add(loose);
                }
                loose.Children.Add(component);
            }
            return result;
        }

        /// <summary>The top-level components of the text. A missing END closes at the end of the
        /// text; lines that are not content lines are skipped.</summary>
        internal static List<CalendarComponent> ReadComponents(TextReader reader)
        {
            var roots = new List<CalendarComponent>();
            var open = new List<CalendarComponent>();
            foreach (var line in Unfold(reader))
            {
                string name;
                List<CalendarParameter> parameters;
                string value;
                if (!TryParseContentLine(line, out name, out parameters, out value)) continue;
                if (name == "BEGIN")
                {
                    var component = Create(value.Trim().ToUpperInvariant());
                    if (open.Count > 0) open[open.Count - 1].Children.Add(component);
                    else roots.Add(component);
                    open.Add(component);
                    continue;
                }
                if (name == "END")
                {
                    var target = value.Trim().ToUpperInvariant();
                    var index = open.FindLastIndex(c => c.Name == target);
                    if (index < 0) continue;
                    for (var i = open.Count - 1; i >= index; i--)
                    {
                        Close(open[i]);
                        open.RemoveAt(i);
                    }
                    continue;
                }
                if (open.Count == 0) continue;
                var calendar = open.OfType<Calendar>().LastOrDefault();
                open[open.Count - 1].Properties.Add(PropertyCodec.Read(name, parameters, value, calendar));
            }
            for (var i = open.Count - 1; i >= 0; i--) Close(open[i]);
            return roots;
        }

        private static CalendarComponent Create(string name)
        {
            switch (name)
            {
                case "VCALENDAR": return new Calendar();
                case "VEVENT": return new Event(false);
                case "VALARM": return new Alarm();
                case "VTIMEZONE": return new VTimeZone();
                default: return new CalendarComponent(name);
            }
        }

        private static void Close(CalendarComponent component)
        {
            var zone = component as VTimeZone;
            if (zone != null) TimeZoneResolver.Register(zone);
        }

        /// <summary>Joins folded lines: a line that starts with a space or a tab continues the one
        /// before it, less that first character.</summary>
        private static IEnumerable<string> Unfold(TextReader reader)
        {
            StringBuilder current = null;
            string line;
            while ((line = reader.ReadLine()) != null)
            {
                if (line.Length > 0 && (line[0] == ' ' || line[0] == '\t'))
                {
                    if (current != null) current.Append(line, 1, line.Length - 1);
                    continue;
                }
                if (current != null) yield return current.ToString();
                current = line.Length == 0 ? null : new StringBuilder(line);
            }
            if (current != null) yield return current.ToString();
        }

        /// <summary>name *(";" param) ":" value, where a parameter value may be quoted and may list
        /// several values.</summary>
        private static bool TryParseContentLine(string line, out string name, out List<CalendarParameter> parameters, out string value)
        {
            name = null;
            value = null;
            parameters = new List<CalendarParameter>();
            var i = 0;
            while (i < line.Length && line[i] != ';' && line[i] != ':') i++;
            if (i >= line.Length) return false;
            name = line.Substring(0, i).Trim().ToUpperInvariant();
            if (name.Length == 0) return false;
            while (i < line.Length && line[i] == ';')
            {
                i++;
                var nameStart = i;
                while (i < line.Length && line[i] != '=' && line[i] != ';' && line[i] != ':') i++;
                var parameterName = line.Substring(nameStart, i - nameStart).Trim().ToUpperInvariant();
                var values = new List<string>();
                if (i < line.Length && line[i] == '=')
                {
                    i++;
                    while (true)
                    {
                        if (i < line.Length && line[i] == '"')
                        {
                            var quoteStart = ++i;
                            while (i < line.Length && line[i] != '"') i++;
                            values.Add(line.Substring(quoteStart, i - quoteStart));
                            if (i < line.Length) i++;
                            while (i < line.Length && line[i] != ',' && line[i] != ';' && line[i] != ':') i++;
                        }
                        else
                        {
                            var valueStart = i;
                            while (i < line.Length && line[i] != ',' && line[i] != ';' && line[i] != ':') i++;
                            values.Add(line.Substring(valueStart, i - valueStart));
                        }
                        if (i < line.Length && line[i] == ',')
                        {
                            i++;
                            continue;
                        }
                        break;
                    }
                }
                if (parameterName.Length > 0) parameters.Add(new CalendarParameter(parameterName, values));
            }
            if (i >= line.Length || line[i] != ':') return false;
            value = line.Substring(i + 1);
            return true;
        }
    }
}
