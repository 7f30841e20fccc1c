// Stand-in replacing the Ical.Net 2.x library: reading and writing the RFC 5545 value types (internal):
// TEXT escaping (3.3.11), DATE / DATE-TIME (3.3.4-5), DURATION (3.3.6), RECUR (3.3.10), UTC-OFFSET
// (3.3.14). Written from RFC 5545.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using Ical.Net.DataTypes;
using Ical.Net.Interfaces.DataTypes;

namespace Ical.Net.Serialization.iCalendar.Serializers.DataTypes
{
    internal static class ValueFormat
    {
        private static readonly string[] DayCodes = { "SU", "MO", "TU", "WE", "TH", "FR", "SA" };

        // ---- TEXT ----

        internal static string EscapeText(string text)
        {
            if (string.IsNullOrEmpty(text)) return text ?? string.Empty;
            var sb = new StringBuilder(text.Length + 8);
            for (var i = 0; i < text.Length; i++)
            {
                var c = text[i];
                switch (c)
                {
                    case '\\': sb.Append("\\\\"); break;
                    case ';': sb.Append("\\;"); break;
                    case ',': sb.Append("\\,"); break;
                    case '\r':
                        if (i + 1 < text.Length && text[i + 1] == '\n') i++;
                        sb.Append("\\n");
                        break;
                    case '\n': sb.Append("\\n"); break;
                    default: sb.Append(c); break;
                }
            }
            return sb.ToString();
        }

        internal static string UnescapeText(string text)
        {
            if (string.IsNullOrEmpty(text) || text.IndexOf('\\') < 0) return text;
            var sb = new StringBuilder(text.Length);
            for (var i = 0; i < text.Length; i++)
            {
                var c = text[i];
                if (c == '\\' && i + 1 < text.Length)
                {
                    var next = text[++i];
                    sb.Append(next == 'n' || next == 'N' ? '\n' : next);
                }
                else
                {
                    sb.Append(c);
                }
            }
            return sb.ToString();
        }

        /// <summary>Splits a TEXT list at the commas that are not escaped, unescaping each item.</summary>
        internal static List<string> SplitTextList(string text)
        {
            var result = new List<string>();
            if (text == null) return result;
            var start = 0;
            for (var i = 0; i < text.Length; i++)
            {
                if (text[i] == '\\') { i++; continue; }
                if (text[i] != ',') continue;
                result.Add(UnescapeText(text.Substring(start, i - start)));
                start = i + 1;
            }
            result.Add(UnescapeText(text.Substring(start)));
            return result;
        }

        // ---- DATE / DATE-TIME ----

        /// <summary>yyyyMMdd for a DATE, yyyyMMddTHHmmss for a local time, ...Z for UTC (always when
        /// forceUtc).</summary>
        internal static string FormatDateTime(IDateTime value, bool forceUtc)
        {
            if (forceUtc && value.HasTime)
            {
                return value.AsUtc.ToString("yyyyMMdd'T'HHmmss'Z'", CultureInfo.InvariantCulture);
            }
            if (!value.HasTime) return value.Value.ToString("yyyyMMdd", CultureInfo.InvariantCulture);
            return value.Value.ToString("yyyyMMdd'T'HHmmss", CultureInfo.InvariantCulture) + (value.IsUniversalTime ? "Z" : "");
        }

        internal static CalDateTime ParseDateTime(string text, string tzId)
        {
            if (text == null) return null;
            text = text.Trim();
            var isUtc = text.EndsWith("Z", StringComparison.OrdinalIgnoreCase);
            if (isUtc) text = text.Substring(0, text.Length - 1);
            DateTime value;
            if (text.Length == 8)
            {
                if (!DateTime.TryParseExact(text, "yyyyMMdd", CultureInfo.InvariantCulture, DateTimeStyles.None, out value)) return null;
                return new CalDateTime(value, tzId, false, false);
            }
            string[] formats = { "yyyyMMdd'T'HHmmss", "yyyyMMdd'T'HHmm", "yyyyMMdd'T'HH" };
            if (!DateTime.TryParseExact(text, formats, CultureInfo.InvariantCulture, DateTimeStyles.None, out value))
            {
                return null;
            }
            return new CalDateTime(value, isUtc ? null : tzId, isUtc, true);
        }

        // ---- DURATION ----

        internal static string FormatDuration(TimeSpan span)
        {
            var sb = new StringBuilder();
            if (span < TimeSpan.Zero)
            {
                sb.Append('-');
                span = span.Negate();
            }
            sb.Append('P');
            var days = span.Days;
            var hours = span.Hours;
            var minutes = span.Minutes;
            var seconds = span.Seconds;
            if (days > 0 && days % 7 == 0 && hours == 0 && minutes == 0 && seconds == 0)
            {
                return sb.Append(days / 7).Append('W').ToString();
            }
            if (days > 0) sb.Append(days).Append('D');
            if (hours > 0 || minutes > 0 || seconds > 0)
            {
                sb.Append('T');
                if (hours > 0) sb.Append(hours).Append('H');
                if (minutes > 0 || (hours > 0 && seconds > 0)) sb.Append(minutes).Append('M');
                if (seconds > 0) sb.Append(seconds).Append('S');
            }
            else if (days == 0)
            {
                sb.Append("T0S");
            }
            return sb.ToString();
        }

        internal static bool TryParseDuration(string text, out TimeSpan result)
        {
            result = TimeSpan.Zero;
            if (string.IsNullOrEmpty(text)) return false;
            text = text.Trim().ToUpperInvariant();
            var i = 0;
            var negative = false;
            if (text[i] == '+' || text[i] == '-')
            {
                negative = text[i] == '-';
                i++;
            }
            if (i >= text.Length || text[i] != 'P') return false;
            i++;
            var inTime = false;
            var any = false;
            while (i < text.Length)
            {
                if (text[i] == 'T')
                {
                    inTime = true;
                    i++;
                    continue;
                }
                var start = i;
                while (i < text.Length && char.IsDigit(text[i])) i++;
                if (start == i || i >= text.Length) return false;
                var number = int.Parse(text.Substring(start, i - start), CultureInfo.InvariantCulture);
                switch (text[i])
                {
                    case 'W': result += TimeSpan.FromDays(7 * number); break;
                    case 'D': result += TimeSpan.FromDays(number); break;
                    case 'H': result += TimeSpan.FromHours(number); break;
                    case 'M':
                        if (!inTime) return false;
                        result += TimeSpan.FromMinutes(number);
                        break;
                    case 'S': result += TimeSpan.FromSeconds(number); break;
                    default: return false;
                }
                any = true;
                i++;
            }
            if (negative) result = result.Negate();
            return any;
        }

        // ---- UTC-OFFSET ----

        internal static TimeSpan? ParseUtcOffset(string text)
        {
            if (string.IsNullOrEmpty(text)) return null;
            text = text.Trim();
            if (text.Length < 5 || (text[0] != '+' && text[0] != '-')) return null;
            int hours, minutes, seconds = 0;
            if (!int.TryParse(text.Substring(1, 2), NumberStyles.None, CultureInfo.InvariantCulture, out hours)) return null;
            if (!int.TryParse(text.Substring(3, 2), NumberStyles.None, CultureInfo.InvariantCulture, out minutes)) return null;
            if (text.Length >= 7 && !int.TryParse(text.Substring(5, 2), NumberStyles.None, CultureInfo.InvariantCulture, out seconds)) return null;
            var span = new TimeSpan(hours, minutes, seconds);
            return text[0] == '-' ? span.Negate() : span;
        }

        internal static string FormatUtcOffset(TimeSpan offset)
        {
            var sign = offset < TimeSpan.Zero ? "-" : "+";
            offset = offset.Duration();
            var text = sign + offset.Hours.ToString("00", CultureInfo.InvariantCulture)
                       + offset.Minutes.ToString("00", CultureInfo.InvariantCulture);
            if (offset.Seconds != 0) text += offset.Seconds.ToString("00", CultureInfo.InvariantCulture);
            return text;
        }

        // ---- RECUR ----

        internal static string FormatRecur(RecurrencePattern rule)
        {
            var parts = new List<string> { "FREQ=" + rule.Frequency.ToString().ToUpperInvariant() };
            if (rule.Until != DateTime.MinValue)
            {
                string until;
                if (rule.UntilIsDate)
                    until = rule.Until.ToString("yyyyMMdd", CultureInfo.InvariantCulture);
                else if (rule.Until.Kind == DateTimeKind.Unspecified)
                    until = rule.Until.ToString("yyyyMMdd'T'HHmmss", CultureInfo.InvariantCulture);
                else
                    until = rule.Until.ToUniversalTime().ToString("yyyyMMdd'T'HHmmss'Z'", CultureInfo.InvariantCulture);
                parts.Add("UNTIL=" + until);
            }
            if (rule.Count > 0) parts.Add("COUNT=" + rule.Count.ToString(CultureInfo.InvariantCulture));
            if (rule.Interval > 1) parts.Add("INTERVAL=" + rule.Interval.ToString(CultureInfo.InvariantCulture));
            AddList(parts, "BYSECOND", rule.BySecond);
            AddList(parts, "BYMINUTE", rule.ByMinute);
            AddList(parts, "BYHOUR", rule.ByHour);
            if (rule.ByDay.Count > 0)
            {
                parts.Add("BYDAY=" + string.Join(",", rule.ByDay.Select(FormatWeekDay)));
            }
            AddList(parts, "BYMONTHDAY", rule.ByMonthDay);
            AddList(parts, "BYYEARDAY", rule.ByYearDay);
            AddList(parts, "BYWEEKNO", rule.ByWeekNo);
            AddList(parts, "BYMONTH", rule.ByMonth);
            AddList(parts, "BYSETPOS", rule.BySetPosition);
            if (rule.FirstDayOfWeek != DayOfWeek.Monday) parts.Add("WKST=" + DayCodes[(int)rule.FirstDayOfWeek]);
            return string.Join(";", parts);
        }

        private static void AddList(List<string> parts, string name, List<int> values)
        {
            if (values.Count > 0)
            {
                parts.Add(name + "=" + string.Join(",", values.Select(v => v.ToString(CultureInfo.InvariantCulture))));
            }
        }

        private static string FormatWeekDay(IWeekDay day)
        {
            var weekDay = day as WeekDay;
            var offset = weekDay == null || weekDay.Offset == 0 ? "" : weekDay.Offset.ToString(CultureInfo.InvariantCulture);
            return offset + DayCodes[(int)day.DayOfWeek];
        }

        /// <summary>Reads an RRULE / EXRULE value; unknown parts are skipped. Null without FREQ.</summary>
        internal static RecurrencePattern ParseRecur(string text)
        {
            if (string.IsNullOrEmpty(text)) return null;
            var rule = new RecurrencePattern();
            var hasFrequency = false;
            foreach (var part in text.Split(';'))
            {
                var eq = part.IndexOf('=');
                if (eq <= 0) continue;
                var key = part.Substring(0, eq).Trim().ToUpperInvariant();
                var value = part.Substring(eq + 1).Trim();
                switch (key)
                {
                    case "FREQ":
                        FrequencyType frequency;
                        if (!Enum.TryParse(value, true, out frequency)) return null;
                        rule.Frequency = frequency;
                        hasFrequency = true;
                        break;
                    case "UNTIL":
                        var until = ParseDateTime(value, null);
                        if (until != null)
                        {
                            rule.Until = until.Value;
                            rule.UntilIsDate = !until.HasTime;
                        }
                        break;
                    case "COUNT":
                        rule.Count = ParseInt(value);
                        break;
                    case "INTERVAL":
                        rule.Interval = Math.Max(1, ParseInt(value));
                        break;
                    case "BYSECOND": rule.BySecond.AddRange(ParseIntList(value)); break;
                    case "BYMINUTE": rule.ByMinute.AddRange(ParseIntList(value)); break;
                    case "BYHOUR": rule.ByHour.AddRange(ParseIntList(value)); break;
                    case "BYMONTHDAY": rule.ByMonthDay.AddRange(ParseIntList(value)); break;
                    case "BYYEARDAY": rule.ByYearDay.AddRange(ParseIntList(value)); break;
                    case "BYWEEKNO": rule.ByWeekNo.AddRange(ParseIntList(value)); break;
                    case "BYMONTH": rule.ByMonth.AddRange(ParseIntList(value)); break;
                    case "BYSETPOS": rule.BySetPosition.AddRange(ParseIntList(value)); break;
                    case "BYDAY":
                        foreach (var item in value.Split(','))
                        {
                            var weekDay = ParseWeekDay(item.Trim());
                            if (weekDay != null) rule.ByDay.Add(weekDay);
                        }
                        break;
                    case "WKST":
                        var day = ParseDayCode(value);
                        if (day != null) rule.FirstDayOfWeek = day.Value;
                        break;
                }
            }
            return hasFrequency ? rule : null;
        }

        private static WeekDay ParseWeekDay(string text)
        {
            if (text.Length < 2) return null;
            var day = ParseDayCode(text.Substring(text.Length - 2));
            if (day == null) return null;
            var ordinal = text.Substring(0, text.Length - 2);
            int offset;
            if (ordinal.Length == 0) offset = 0;
            else if (!int.TryParse(ordinal, NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture, out offset)) return null;
            return new WeekDay(day.Value, offset);
        }

        private static DayOfWeek? ParseDayCode(string code)
        {
            var index = Array.IndexOf(DayCodes, code.Trim().ToUpperInvariant());
            return index < 0 ? (DayOfWeek?)null : (DayOfWeek)index;
        }

        private static int ParseInt(string text)
        {
            int value;
            return int.TryParse(text, NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture, out value) ? value : 0;
        }

        private static IEnumerable<int> ParseIntList(string text)
        {
            foreach (var item in text.Split(','))
            {
                int value;
                if (int.TryParse(item.Trim(), NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture, out value)) yield return value;
            }
        }
    }
}
