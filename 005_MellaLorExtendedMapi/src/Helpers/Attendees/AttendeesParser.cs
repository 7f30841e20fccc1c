/*
 * Turns a recipient display property into iCalendar attendees, mapping the To, Cc and Bcc lists to
 * required, optional and non-participant roles.
 */
using System.Collections.Generic;
using Ical.Net.DataTypes;
using Ical.Net.Interfaces.DataTypes;

namespace MellaLor.ExtendedMapi.Helpers.Attendees
{
    public class AttendeesParser
    {
        internal List<IAttendee> Attendees { get; private set; }

        public AttendeesParser(Property prop)
        {
            Attendees = ParseAttendeesList(prop);
        }

        public List<IAttendee> ParseAttendeesList(Property prop)
        {
            var list = new List<IAttendee>();

            // A non-string or empty value, or a property other than those three, yields an empty
            // list.
            var strAttendees = prop.Value as string;
            if (!string.IsNullOrEmpty(strAttendees))
            {
                var attendeesList = strAttendees.Split(';');

                foreach (var attendee in attendeesList)
                {
                    if (prop.Identifier == PropertyIDs.PR_DISPLAY_TO)
                    {
                        list.Add(new Attendee("MAILTO:" + attendee.Replace(" ", "")) { Role = "REQ-PARTICIPANT" });
                    }
                    if (prop.Identifier == PropertyIDs.PR_DISPLAY_CC)
                    {
                        list.Add(new Attendee("MAILTO:" + attendee.Replace(" ", "")) { Role = "OPT-PARTICIPANT" });
                    }
                    if (prop.Identifier == PropertyIDs.PR_DISPLAY_BCC)
                    {
                        list.Add(new Attendee("MAILTO:" + attendee.Replace(" ", "")) { Role = "NON-PARTICIPANT" });
                    }
                }
            }
            return list;
        }
    }
}
