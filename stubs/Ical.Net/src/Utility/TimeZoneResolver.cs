// Stand-in replacing the Ical.Net 2.x library: resolving TZID values to UTC offsets (internal): the
// calendar's own VTIMEZONE first, then the system zone (Windows ids are mapped to IANA ids on Linux and
// back on Windows), then a VTIMEZONE of that id read from any calendar. Written from RFC 5545 3.2.19 /
// 3.6.5 and the callers (which pass system time-zone ids).
using System;
using System.Collections.Generic;
using System.Linq;

namespace Ical.Net.Utility
{
    internal static class TimeZoneResolver
    {
        private static readonly object Sync = new object();
        private static readonly Dictionary<string, TimeZoneInfo> SystemZones = new Dictionary<string, TimeZoneInfo>(StringComparer.OrdinalIgnoreCase);
        private static readonly Dictionary<string, VTimeZone> ReadZones = new Dictionary<string, VTimeZone>(StringComparer.OrdinalIgnoreCase);

        /// <summary>Windows zone ids and the IANA zone each stands for (the common zones).</summary>
        private static readonly Dictionary<string, string> WindowsToIana = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            { "Dateline Standard Time", "Etc/GMT+12" },
            { "UTC-11", "Etc/GMT+11" },
            { "Hawaiian Standard Time", "Pacific/Honolulu" },
            { "Alaskan Standard Time", "America/Anchorage" },
            { "Pacific Standard Time (Mexico)", "America/Tijuana" },
            { "Pacific Standard Time", "America/Los_Angeles" },
            { "US Mountain Standard Time", "America/Phoenix" },
            { "Mountain Standard Time (Mexico)", "America/Mazatlan" },
            { "Mountain Standard Time", "America/Denver" },
            { "Central America Standard Time", "America/Guatemala" },
            { "Central Standard Time", "America/Chicago" },
            { "Central Standard Time (Mexico)", "America/Mexico_City" },
            { "Canada Central Standard Time", "America/Regina" },
            { "SA Pacific Standard Time", "America/Bogota" },
            { "Eastern Standard Time", "America/New_York" },
            { "US Eastern Standard Time", "America/Indiana/Indianapolis" },
            { "Venezuela Standard Time", "America/Caracas" },
            { "Atlantic Standard Time", "America/Halifax" },
            { "SA Western Standard Time", "America/La_Paz" },
            { "Pacific SA Standard Time", "America/Santiago" },
            { "Newfoundland Standard Time", "America/St_Johns" },
            { "E. South America Standard Time", "America/Sao_Paulo" },
            { "Argentina Standard Time", "America/Argentina/Buenos_Aires" },
            { "SA Eastern Standard Time", "America/Cayenne" },
            { "UTC-02", "Etc/GMT+2" },
            { "Azores Standard Time", "Atlantic/Azores" },
            { "Cape Verde Standard Time", "Atlantic/Cape_Verde" },
            { "UTC", "Etc/UTC" },
            { "GMT Standard Time", "Europe/London" },
            { "Greenwich Standard Time", "Atlantic/Reykjavik" },
            { "W. Europe Standard Time", "Europe/Berlin" },
            { "Central Europe Standard Time", "Europe/Budapest" },
            { "Romance Standard Time", "Europe/Paris" },
            { "Central European Standard Time", "Europe/Warsaw" },
            { "W. Central Africa Standard Time", "Africa/Lagos" },
            { "GTB Standard Time", "Europe/Bucharest" },
            { "FLE Standard Time", "Europe/Kiev" },
            { "E. Europe Standard Time", "Europe/Chisinau" },
            { "Egypt Standard Time", "Africa/Cairo" },
            { "South Africa Standard Time", "Africa/Johannesburg" },
            { "Israel Standard Time", "Asia/Jerusalem" },
            { "Turkey Standard Time", "Europe/Istanbul" },
            { "Arab Standard Time", "Asia/Riyadh" },
            { "Russian Standard Time", "Europe/Moscow" },
            { "E. Africa Standard Time", "Africa/Nairobi" },
            { "Iran Standard Time", "Asia/Tehran" },
            { "Arabian Standard Time", "Asia/Dubai" },
            { "Pakistan Standard Time", "Asia/Karachi" },
            { "India Standard Time", "Asia/Kolkata" },
            { "Nepal Standard Time", "Asia/Kathmandu" },
            { "Bangladesh Standard Time", "Asia/Dhaka" },
            { "Myanmar Standard Time", "Asia/Yangon" },
            { "SE Asia Standard Time", "Asia/Bangkok" },
            { "China Standard Time", "Asia/Shanghai" },
            { "Singapore Standard Time", "Asia/Singapore" },
            { "Taipei Standard Time", "Asia/Taipei" },
            { "W. Australia Standard Time", "Australia/Perth" },
            { "Tokyo Standard Time", "Asia/Tokyo" },
            { "Korea Standard Time", "Asia/Seoul" },
            { "Cen. Australia Standard Time", "Australia/Adelaide" },
            { "AUS Central Standard Time", "Australia/Darwin" },
            { "E. Australia Standard Time", "Australia/Brisbane" },
            { "AUS Eastern Standard Time", "Australia/Sydney" },
            { "Tasmania Standard Time", "Australia/Hobart" },
            { "West Pacific Standard Time", "Pacific/Port_Moresby" },
            { "New Zealand Standard Time", "Pacific/Auckland" },
            { "UTC+12", "Etc/GMT-12" },
            { "Tonga Standard Time", "Pacific/Tongatapu" }
        };

        /// <summary>Other IANA spellings of the zones above.</summary>
        private static readonly Dictionary<string, string> IanaAliases = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            { "Etc/GMT", "Etc/UTC" }, { "UTC", "Etc/UTC" }, { "GMT", "Etc/UTC" }, { "Z", "Etc/UTC" },
            { "America/Indianapolis", "America/Indiana/Indianapolis" },
            { "America/Buenos_Aires", "America/Argentina/Buenos_Aires" },
            { "Asia/Calcutta", "Asia/Kolkata" }, { "Asia/Katmandu", "Asia/Kathmandu" },
            { "Asia/Rangoon", "Asia/Yangon" }, { "Europe/Kyiv", "Europe/Kiev" }
        };

        internal static void Register(VTimeZone zone)
        {
            var id = zone.TzId;
            if (string.IsNullOrEmpty(id)) return;
            lock (Sync) ReadZones[id] = zone;
        }

        /// <summary>The system zone for an id, or null. Tries the id, its Windows/IANA counterpart,
        /// and the trailing Area/City of ids such as "/example.org/2005_1/Europe/Berlin".</summary>
        internal static TimeZoneInfo FindSystemZone(string tzId)
        {
            if (string.IsNullOrEmpty(tzId)) return null;
            lock (Sync)
            {
                TimeZoneInfo cached;
                if (SystemZones.TryGetValue(tzId, out cached)) return cached;
            }
            var zone = Candidates(tzId.Trim().Trim('"')).Select(TryFind).FirstOrDefault(z => z != null);
            lock (Sync) SystemZones[tzId] = zone;
            return zone;
        }

        private static IEnumerable<string> Candidates(string id)
        {
            yield return id;
            string mapped;
            if (IanaAliases.TryGetValue(id, out mapped))
            {
                yield return mapped;
                id = mapped;
            }
            if (WindowsToIana.TryGetValue(id, out mapped)) yield return mapped;
            foreach (var pair in WindowsToIana)
            {
                if (string.Equals(pair.Value, id, StringComparison.OrdinalIgnoreCase)) yield return pair.Key;
            }
            var parts = id.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
            for (var take = Math.Min(3, parts.Length - 1); take >= 2; take--)
            {
                var tail = string.Join("/", parts.Skip(parts.Length - take));
                if (!string.Equals(tail, id, StringComparison.OrdinalIgnoreCase))
                {
                    foreach (var candidate in Candidates(tail)) yield return candidate;
                }
            }
        }

        private static TimeZoneInfo TryFind(string id)
        {
            try
            {
                return TimeZoneInfo.FindSystemTimeZoneById(id);
            }
            catch (TimeZoneNotFoundException)
            {
            }
            catch (InvalidTimeZoneException)
            {
            }
            catch (ArgumentException)
            {
            }
            return null;
        }

        /// <summary>The UTC offset at a wall-clock time of a TZID, or null when the id is unknown.</summary>
        internal static TimeSpan? GetUtcOffset(string tzId, DateTime wallClock, Calendar calendar)
        {
            wallClock = DateTime.SpecifyKind(wallClock, DateTimeKind.Unspecified);
            if (calendar != null)
            {
                var own = calendar.TimeZones.FirstOrDefault(z => string.Equals(z.TzId, tzId, StringComparison.OrdinalIgnoreCase));
                var offset = own == null ? null : own.GetUtcOffset(wallClock);
                if (offset != null) return offset;
            }
            var system = FindSystemZone(tzId);
            if (system != null) return system.GetUtcOffset(wallClock);
            VTimeZone read;
            lock (Sync) ReadZones.TryGetValue(tzId, out read);
            return read == null ? null : read.GetUtcOffset(wallClock);
        }

        /// <summary>A floating time is taken as system local time.</summary>
        internal static DateTime LocalToUtc(DateTime wallClock)
        {
            if (wallClock.Kind == DateTimeKind.Utc) return wallClock;
            return DateTime.SpecifyKind(wallClock, DateTimeKind.Local).ToUniversalTime();
        }

        /// <summary>The wall-clock time of an instant in a TZID (floating when tzId is null).</summary>
        internal static DateTime UtcToWallClock(DateTime utc, string tzId, Calendar calendar)
        {
            utc = DateTime.SpecifyKind(utc, DateTimeKind.Utc);
            if (string.IsNullOrEmpty(tzId)) return DateTime.SpecifyKind(utc.ToLocalTime(), DateTimeKind.Unspecified);
            var guess = GetUtcOffset(tzId, utc, calendar);
            if (guess == null) return DateTime.SpecifyKind(utc.ToLocalTime(), DateTimeKind.Unspecified);
            var offset = GetUtcOffset(tzId, utc + guess.Value, calendar) ?? guess.Value;
            return DateTime.SpecifyKind(utc + offset, DateTimeKind.Unspecified);
        }
    }
}
