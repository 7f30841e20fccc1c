// Stand-in replacing the Ical.Net 2.x library: turning one content line into a typed property and back
// (internal). Written from RFC 5545 (3.1 content lines and folding, 3.2 parameters, 3.3 value types,
// 3.8 properties).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using Ical.Net.DataTypes;
using Ical.Net.ExtensionMethods;
using Ical.Net.General;
using Ical.Net.Interfaces.DataTypes;
using Ical.Net.Interfaces.General;

namespace Ical.Net.Serialization.iCalendar.Serializers.DataTypes
{
    internal static class PropertyCodec
    {
        private static readonly HashSet<string> DateTimeNames = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            "DTSTART", "DTEND", "DUE", "RECURRENCE-ID", "DTSTAMP", "CREATED", "LAST-MODIFIED", "COMPLETED"
        };

        /// <summary>Properties whose value RFC 5545 requires in UTC.</summary>
        private static readonly HashSet<string> UtcNames = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            "DTSTAMP", "CREATED", "LAST-MODIFIED", "COMPLETED"
        };

        private static readonly HashSet<string> IntegerNames = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            "SEQUENCE", "PRIORITY", "PERCENT-COMPLETE", "REPEAT"
        };

        /// <summary>Properties whose value type is not TEXT (no backslash escaping).</summary>
        private static readonly HashSet<string> NonTextNames = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            "DTSTART", "DTEND", "DUE", "RECURRENCE-ID", "DTSTAMP", "CREATED", "LAST-MODIFIED", "COMPLETED",
            "EXDATE", "RDATE", "RRULE", "EXRULE", "DURATION", "TRIGGER", "ATTENDEE", "ORGANIZER", "ATTACH",
            "SEQUENCE", "PRIORITY", "PERCENT-COMPLETE", "REPEAT", "GEO", "URL", "TZURL", "TZOFFSETFROM",
            "TZOFFSETTO", "FREEBUSY"
        };

        // ---- reading ----

        internal static ICalendarProperty Read(string name, List<CalendarParameter> parameters, string raw, Calendar calendar)
        {
            var valueType = Get(parameters, "VALUE");
            var tzId = Get(parameters, "TZID");
            object value = null;
            var consumed = new List<string>();
            switch (name)
            {
                case "EXDATE":
                case "RDATE":
                    value = ReadPeriodList(raw, tzId, valueType, calendar);
                    consumed.Add("TZID");
                    consumed.Add("VALUE");
                    break;
                case "RRULE":
                case "EXRULE":
                    value = ValueFormat.ParseRecur(raw);
                    break;
                case "DURATION":
                    TimeSpan duration;
                    if (ValueFormat.TryParseDuration(raw, out duration)) value = duration;
                    break;
                case "TRIGGER":
                    value = ReadTrigger(raw, valueType, Get(parameters, "RELATED"), calendar);
                    consumed.Add("VALUE");
                    consumed.Add("RELATED");
                    break;
                case "ATTENDEE":
                    value = new Attendee(raw, ToList(parameters));
                    consumed.AddRange(parameters.Select(p => p.Name));
                    break;
                case "ORGANIZER":
                    value = new Organizer(raw, ToList(parameters));
                    consumed.AddRange(parameters.Select(p => p.Name));
                    break;
                case "ATTACH":
                    value = ReadAttachment(raw, parameters, valueType);
                    consumed.AddRange(parameters.Select(p => p.Name));
                    break;
                case "CATEGORIES":
                case "RESOURCES":
                    value = ValueFormat.SplitTextList(raw);
                    break;
                default:
                    if (DateTimeNames.Contains(name))
                    {
                        var dateTime = ValueFormat.ParseDateTime(raw, tzId);
                        if (dateTime != null)
                        {
                            if (string.Equals(valueType, "DATE", StringComparison.OrdinalIgnoreCase)) dateTime.HasTime = false;
                            dateTime.AssociatedCalendar = calendar;
                            value = dateTime;
                            consumed.Add("TZID");
                            consumed.Add("VALUE");
                        }
                    }
                    else if (IntegerNames.Contains(name))
                    {
                        int number;
                        if (int.TryParse(raw.Trim(), NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture, out number)) value = number;
                    }
                    else if (IsText(name, valueType))
                    {
                        value = ValueFormat.UnescapeText(raw);
                    }
                    break;
            }
            if (value == null)
            {
                value = raw;
                consumed.Clear();
            }
            var property = new CalendarProperty(name, value);
            foreach (var parameter in parameters)
            {
                if (!consumed.Contains(parameter.Name, StringComparer.OrdinalIgnoreCase)) property.Parameters.Add(parameter);
            }
            return property;
        }

        private static PeriodList ReadPeriodList(string raw, string tzId, string valueType, Calendar calendar)
        {
            var list = new PeriodList { TzId = tzId };
            var dateOnly = string.Equals(valueType, "DATE", StringComparison.OrdinalIgnoreCase);
            foreach (var item in raw.Split(','))
            {
                if (item.Trim().Length == 0) continue;
                var slash = item.IndexOf('/');
                var start = ValueFormat.ParseDateTime(slash < 0 ? item : item.Substring(0, slash), tzId);
                if (start == null) return null;
                if (dateOnly) start.HasTime = false;
                start.AssociatedCalendar = calendar;
                var period = new Period(start);
                if (slash >= 0)
                {
                    var second = item.Substring(slash + 1);
                    TimeSpan duration;
                    if (ValueFormat.TryParseDuration(second, out duration))
                    {
                        period.Duration = duration;
                    }
                    else
                    {
                        var end = ValueFormat.ParseDateTime(second, tzId);
                        if (end == null) return null;
                        end.AssociatedCalendar = calendar;
                        period.EndTime = end;
                    }
                }
                list.Add(period);
            }
            return list;
        }

        private static Trigger ReadTrigger(string raw, string valueType, string related, Calendar calendar)
        {
            var trigger = new Trigger { Related = related };
            if (string.Equals(valueType, "DATE-TIME", StringComparison.OrdinalIgnoreCase))
            {
                var at = ValueFormat.ParseDateTime(raw, null);
                if (at == null) return null;
                at.AssociatedCalendar = calendar;
                trigger.DateTime = at;
                return trigger;
            }
            TimeSpan duration;
            if (!ValueFormat.TryParseDuration(raw, out duration)) return null;
            trigger.Duration = duration;
            return trigger;
        }

        private static Attachment ReadAttachment(string raw, List<CalendarParameter> parameters, string valueType)
        {
            var attachment = new Attachment();
            var encoding = Get(parameters, "ENCODING");
            foreach (var parameter in parameters)
            {
                if (string.Equals(parameter.Name, "ENCODING", StringComparison.OrdinalIgnoreCase)) continue;
                if (string.Equals(parameter.Name, "VALUE", StringComparison.OrdinalIgnoreCase)) continue;
                attachment.Parameters.Add(parameter);
            }
            if (string.Equals(encoding, "BASE64", StringComparison.OrdinalIgnoreCase)
                || string.Equals(valueType, "BINARY", StringComparison.OrdinalIgnoreCase))
            {
                try
                {
                    attachment.Data = Convert.FromBase64String(raw.Trim());
                }
                catch (FormatException)
                {
                    return null;
                }
            }
            else
            {
                attachment.Uri = CalAddress.Parse(raw);
            }
            return attachment;
        }

        private static CalendarParameterList ToList(IEnumerable<CalendarParameter> parameters)
        {
            var list = new CalendarParameterList();
            list.AddAll(parameters);
            return list;
        }

        private static string Get(IEnumerable<CalendarParameter> parameters, string name)
        {
            var parameter = parameters.FirstOrDefault(p => string.Equals(p.Name, name, StringComparison.OrdinalIgnoreCase));
            return parameter == null ? null : parameter.Value;
        }

        private static bool IsText(string name, string valueType)
        {
            return !NonTextNames.Contains(name)
                   && (valueType == null || string.Equals(valueType, "TEXT", StringComparison.OrdinalIgnoreCase));
        }

        // ---- writing ----

        /// <summary>The unfolded content line of a property.</summary>
        internal static string Format(ICalendarProperty property)
        {
            var name = (property.Name ?? string.Empty).ToUpperInvariant();
            var parameters = new List<CalendarParameter>();
            var text = FormatValue(name, property.Value, parameters, Get(property.Parameters, "VALUE"));
            foreach (var parameter in property.Parameters)
            {
                if (!parameters.Any(p => string.Equals(p.Name, parameter.Name, StringComparison.OrdinalIgnoreCase)))
                {
                    parameters.Add(parameter);
                }
            }
            var sb = new StringBuilder(name);
            foreach (var parameter in parameters)
            {
                sb.Append(';').Append(parameter.Name.ToUpperInvariant()).Append('=');
                sb.Append(string.Join(",", parameter.Values.Select(QuoteParameterValue)));
            }
            sb.Append(':').Append(text);
            return sb.ToString();
        }

        private static string FormatValue(string name, object value, List<CalendarParameter> parameters, string valueType)
        {
            if (value == null) return string.Empty;

            var text = value as string;
            if (text != null) return IsText(name, valueType) ? ValueFormat.EscapeText(text) : text;

            if (value is DateTime) value = new CalDateTime((DateTime)value);
            var dateTime = value as IDateTime;
            if (dateTime != null)
            {
                var forceUtc = UtcNames.Contains(name);
                if (!forceUtc && !dateTime.IsUniversalTime && dateTime.TzId != null) parameters.Add(new CalendarParameter("TZID", dateTime.TzId));
                if (!dateTime.HasTime) parameters.Add(new CalendarParameter("VALUE", "DATE"));
                return ValueFormat.FormatDateTime(dateTime, forceUtc);
            }

            var periods = value as IList<Period>;
            if (periods != null) return FormatPeriods(periods, parameters);

            var rule = value as RecurrencePattern;
            if (rule != null) return ValueFormat.FormatRecur(rule);

            if (value is TimeSpan) return ValueFormat.FormatDuration((TimeSpan)value);

            var trigger = value as Trigger;
            if (trigger != null)
            {
                if (trigger.DateTime != null)
                {
                    parameters.Add(new CalendarParameter("VALUE", "DATE-TIME"));
                    return ValueFormat.FormatDateTime(trigger.DateTime, true);
                }
                if (string.Equals(trigger.Related, "END", StringComparison.OrdinalIgnoreCase))
                {
                    parameters.Add(new CalendarParameter("RELATED", "END"));
                }
                return ValueFormat.FormatDuration(trigger.Duration.GetValueOrDefault());
            }

            var attendee = value as Attendee;
            if (attendee != null)
            {
                parameters.AddRange(attendee.Parameters);
                return attendee.Value == null ? string.Empty : attendee.Value.OriginalString;
            }

            var organizer = value as Organizer;
            if (organizer != null)
            {
                parameters.AddRange(organizer.Parameters);
                return organizer.Value == null ? string.Empty : organizer.Value.OriginalString;
            }

            var attachment = value as IAttachment;
            if (attachment != null)
            {
                parameters.AddRange(attachment.Parameters.Where(p =>
                    !string.Equals(p.Name, "ENCODING", StringComparison.OrdinalIgnoreCase)
                    && !string.Equals(p.Name, "VALUE", StringComparison.OrdinalIgnoreCase)));
                if (attachment.Data != null)
                {
                    parameters.Add(new CalendarParameter("ENCODING", "BASE64"));
                    parameters.Add(new CalendarParameter("VALUE", "BINARY"));
                    return Convert.ToBase64String(attachment.Data);
                }
                return attachment.Uri == null ? string.Empty : attachment.Uri.OriginalString;
            }

            var bytes = value as byte[];
            if (bytes != null) return Convert.ToBase64String(bytes);

            if (value is bool) return (bool)value ? "TRUE" : "FALSE";

            var many = value as IEnumerable;
            if (many != null)
            {
                return string.Join(",", many.Cast<object>().Where(o => o != null)
                    .Select(o => ValueFormat.EscapeText(Convert.ToString(o, CultureInfo.InvariantCulture))));
            }

            var plain = Convert.ToString(value, CultureInfo.InvariantCulture);
            return IsText(name, valueType) ? ValueFormat.EscapeText(plain) : plain;
        }

        /// <summary>One EXDATE / RDATE line: a shared TZID, VALUE=DATE when every value is a date,
        /// VALUE=PERIOD when any has an end or a duration.</summary>
        private static string FormatPeriods(IList<Period> periods, List<CalendarParameter> parameters)
        {
            var list = periods as PeriodList;
            var tzId = list == null ? null : list.TzId;
            if (string.IsNullOrEmpty(tzId))
            {
                var zoned = periods.FirstOrDefault(p => p.StartTime != null && !p.StartTime.IsUniversalTime && p.StartTime.TzId != null);
                tzId = zoned == null ? null : zoned.StartTime.TzId;
            }
            var usable = periods.Where(p => p != null && p.StartTime != null).ToList();
            var allDates = usable.Count > 0 && usable.All(p => !p.StartTime.HasTime);
            var anyPeriod = usable.Any(p => p.EndTime != null || p.Duration != null);
            if (!allDates && tzId != null) parameters.Add(new CalendarParameter("TZID", tzId));
            if (allDates) parameters.Add(new CalendarParameter("VALUE", "DATE"));
            else if (anyPeriod) parameters.Add(new CalendarParameter("VALUE", "PERIOD"));

            var items = new List<string>();
            foreach (var period in usable)
            {
                var item = FormatInList(period.StartTime, tzId, allDates);
                if (period.EndTime != null) item += "/" + FormatInList(period.EndTime, tzId, false);
                else if (period.Duration != null) item += "/" + ValueFormat.FormatDuration(period.Duration.Value);
                items.Add(item);
            }
            return string.Join(",", items);
        }

        private static string FormatInList(IDateTime value, string tzId, bool dateOnly)
        {
            if (dateOnly) return value.Value.ToString("yyyyMMdd", CultureInfo.InvariantCulture);
            var wrongZone = value.TzId != null && !string.Equals(value.TzId, tzId, StringComparison.OrdinalIgnoreCase);
            if (value.IsUniversalTime || wrongZone) return value.AsUtc.ToString("yyyyMMdd'T'HHmmss'Z'", CultureInfo.InvariantCulture);
            return value.Value.ToString("yyyyMMdd'T'HHmmss", CultureInfo.InvariantCulture);
        }

        private static string QuoteParameterValue(string value)
        {
            value = (value ?? string.Empty).Replace("\"", "").Replace("\r", "").Replace("\n", " ");
            return value.IndexOfAny(new[] { ':', ';', ',' }) >= 0 ? "\"" + value + "\"" : value;
        }

        /// <summary>Folds a content line into lines of at most 75 octets (UTF-8), each continuation
        /// starting with a space, never splitting a character.</summary>
        internal static void AppendFolded(StringBuilder output, string line)
        {
            var octets = 0;
            for (var i = 0; i < line.Length; i++)
            {
                var length = 1;
                if (char.IsHighSurrogate(line[i]) && i + 1 < line.Length && char.IsLowSurrogate(line[i + 1])) length = 2;
                var c = line[i];
                var size = length == 2 ? 4 : c < 0x80 ? 1 : c < 0x800 ? 2 : 3;
                if (octets + size > 75)
                {
                    output.Append("\r\n ");
                    octets = 1;
                }
                output.Append(line, i, length);
                octets += size;
                i += length - 1;
            }
            output.Append("\r\n");
        }
    }
}
