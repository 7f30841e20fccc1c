using System;
using System.Globalization;

namespace MellaLor.Utilities.ElvoLix.Calendar
{
    /// <summary>
    /// A date of a calendar range request. It is written into the request URL through ToString,
    /// as yyyy-MM-dd whatever the culture.
    /// </summary>
    [Serializable]
    public class CalendarRequestDate
    {
        public CalendarRequestDate()
        {
        }

        public CalendarRequestDate(DateTime date)
        {
            Date = date;
        }

        public DateTime Date { get; set; }

        public override string ToString()
        {
            return Date.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
        }
    }
}
