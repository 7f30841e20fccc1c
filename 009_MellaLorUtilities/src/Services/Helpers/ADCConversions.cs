using System;
using System.Globalization;

namespace MellaLor.Utilities.Services.Helpers
{
    public static class ADCConversions
    {
        /// <summary>
        /// Parses a date of the web service (ISO 8601 as in "2020-05-01T10:00:00Z", or RFC 1123 as
        /// in "Fri, 01 May 2020 10:00:00 GMT") into local time; a value without zone counts as
        /// UTC. Null or empty gives DateTime.MinValue; other unreadable text throws FormatException.
        /// </summary>
        public static DateTime ParseDateTime(string value)
        {
            if (string.IsNullOrWhiteSpace(value))
                return DateTime.MinValue;

            return DateTime.Parse(value.Trim(), CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal);
        }
    }
}
