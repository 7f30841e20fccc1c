// Stand-in replacing the Ical.Net 2.x library: Ical.Net.DataTypes.Attendee and Organizer, the
// CAL-ADDRESS values of ATTENDEE / ORGANIZER (RFC 5545 3.3.3, 3.8.4.1, 3.8.4.3) with their parameters
// (ROLE, CN, PARTSTAT, RSVP, ...). Written from the callers and RFC 5545.
using System;
using Ical.Net.General;
using Ical.Net.Interfaces.DataTypes;

namespace Ical.Net.DataTypes
{
    public class Attendee : IAttendee
    {
        /// <summary>value: a cal-address such as "MAILTO:someone@example.com".</summary>
        public Attendee(string value)
        {
            Value = CalAddress.Parse(value);
        }

        internal Attendee(string value, CalendarParameterList parameters) : this(value)
        {
            Parameters.AddRange(parameters);
        }

        public Uri Value { get; private set; }

        /// <summary>The ROLE parameter (REQ-PARTICIPANT, OPT-PARTICIPANT, NON-PARTICIPANT, CHAIR).</summary>
        public string Role
        {
            get { return Parameters.Get("ROLE"); }
            set { Parameters.Set("ROLE", value); }
        }

        internal CalendarParameterList Parameters { get; } = new CalendarParameterList();
    }

    public class Organizer
    {
        public Organizer(string value)
        {
            Value = CalAddress.Parse(value);
        }

        internal Organizer(string value, CalendarParameterList parameters) : this(value)
        {
            Parameters.AddRange(parameters);
        }

        public Uri Value { get; private set; }

        internal CalendarParameterList Parameters { get; } = new CalendarParameterList();
    }

    internal static class CalAddress
    {
        /// <summary>Keeps the text as written (OriginalString), also for odd values such as a bare
        /// "MAILTO:".</summary>
        internal static Uri Parse(string value)
        {
            value = (value ?? string.Empty).Trim();
            Uri uri;
            if (Uri.TryCreate(value, UriKind.RelativeOrAbsolute, out uri)) return uri;
            return new Uri(Uri.EscapeUriString(value), UriKind.RelativeOrAbsolute);
        }
    }
}
