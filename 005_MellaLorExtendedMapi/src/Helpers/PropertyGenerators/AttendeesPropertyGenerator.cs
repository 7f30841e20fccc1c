/*
 * Builds the meeting properties for an occurrence's event, but only when the event has attendees;
 * otherwise it returns an empty array. It sorts attendee addresses into To, Cc and Bcc lines by
 * role. It sets fixed meeting flags, uses the LAST-MODIFIED value for two timestamps, and turns
 * the bytes from EntryIdBuilder into a 64-bit owner appointment id.
 */
using Ical.Net.Interfaces.Components;
using Ical.Net.Interfaces.DataTypes;
using MellaLor.ExtendedMapi.Business;
using MellaLor.ExtendedMapi.Helpers;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace MellaLor.ExtendedMapi.Helpers.PropertyGenerators
{
    public class AttendeesPropertyGenerator : PropertyGenerator
    {

        public override Property[] GeneratePropertyList(CalendarOccurrence occurrence, List<uint> propsToDelete, PersistentNamedPropertyManager propManager, bool getCall, byte[] folderClientId)
        {
            var _event = occurrence.Event;
            if (_event.Attendees.Count > 0)
            {
                // All 23 slots, indices 0 to 22, are filled, so adding a property means growing
                // the array.
                var prop = new Property[23];
                // An empty role or REQ-PARTICIPANT goes to To, OPT-PARTICIPANT to Cc and
                // NON-PARTICIPANT to Bcc. Any other role, such as CHAIR, appears in none of the
                // three lines.
                prop[0] = propManager.Find(PropertyIDs.PR_DISPLAY_TO).Clone(CreateReqAttendeesString(_event));
                prop[1] = propManager.Find(PropertyIDs.PR_DISPLAY_CC).Clone(CreateOptAttendeesString(_event));
                prop[2] = propManager.Find(PropertyIDs.PR_DISPLAY_BCC).Clone(CreateResAttendeesString(_event));
                prop[3] = propManager.Find(PropertyIDs.PR_APPOINTMENTSTATEFLAGS).Clone(1);
                prop[4] = propManager.Find(PropertyIDs.PR_FINVITED).Clone(true);
                // The same LAST-MODIFIED value also feeds PR_OWNERCRITICALCHANGE below.
                prop[5] = propManager.Find(PropertyIDs.PR_APPOINTMENTSEQUENCETIME).Clone(ConvertToType(GetValue(_event, "LAST-MODIFIED"), PropertyIDs.PT_SYSTIME));
                prop[6] = propManager.Find(PropertyIDs.PR_AUTOFILLLOCATION).Clone(false);
                prop[7] = propManager.Find(PropertyIDs.PR_CHANGEHIGHLIGHT).Clone(0);
                prop[8] = propManager.Find(PropertyIDs.PR_WHERE).Clone("");
                prop[9] = propManager.Find(PropertyIDs.PR_RESPONSESTATUS).Clone(0);
                prop[10] = propManager.Find(PropertyIDs.PR_APPOINTMENTMESSAGECLASS).Clone("IPM.Appointment");
                prop[11] = propManager.Find(PropertyIDs.PR_ISSILENT).Clone(false);
                prop[12] = propManager.Find(PropertyIDs.PR_ISRECURRING).Clone(false);
                prop[13] = propManager.Find(PropertyIDs.PR_ISEXCEPTION).Clone(false);
                prop[14] = propManager.Find(PropertyIDs.PR_TIMEZONE).Clone(0);
                prop[15] = propManager.Find(PropertyIDs.PR_CALENDARTYPE).Clone(0);
                prop[16] = propManager.Find(PropertyIDs.PR_OWNERCRITICALCHANGE).Clone(ConvertToType(GetValue(_event, "LAST-MODIFIED"), PropertyIDs.PT_SYSTIME));
                prop[17] = propManager.Find(PropertyIDs.PR_ALLATTENDEESLIST).Clone("");
                prop[18] = propManager.Find(PropertyIDs.PR_MEETINGTYPE).Clone(1);
                prop[19] = propManager.Find(PropertyIDs.PR_OLDLOCATION).Clone("");

                prop[20] = propManager.Find(PropertyIDs.PR_OWNER_APPT_ID).Clone(GenerateLong(EntryIdBuilder(_event, folderClientId)));
                prop[21] = propManager.Find(PropertyIDs.PR_RESPONSE_REQUESTED).Clone(false);
                prop[22] = propManager.Find(PropertyIDs.PR_APPOINTMENTNOTALLOWPROPOSE).Clone(true);
                return prop;
            }
            return new Property[0];
        }

        private string CreateReqAttendeesString(IEvent _event)
        {
            // Everything up to the first colon is removed, so "mailto:user" becomes "user".
            // Attendees that do not match add empty strings, and Trim strips only the separators
            // left at the ends. DefaultIfEmpty keeps Aggregate from throwing on an empty sequence,
            // though this is only called with at least one attendee.
            var reqString = _event.Attendees.Select(attendee => string.IsNullOrEmpty(attendee.Role) || attendee.Role == "REQ-PARTICIPANT" ? Regex.Replace(attendee.Value.OriginalString, @"^[^:]*:", "") : "").DefaultIfEmpty().Aggregate((a, b) => a + "; " + b).Trim(new[] { ' ', ';' });
            return reqString;
        }

        private string CreateOptAttendeesString(IEvent _event)
        {
            // Unlike the To line, only the exact role OPT-PARTICIPANT matches here; an empty role
            // does not.
            var optString = _event.Attendees.Select(attendee => attendee.Role == "OPT-PARTICIPANT" ? Regex.Replace(attendee.Value.OriginalString, @"^[^:]*:", "") : "").DefaultIfEmpty().Aggregate((a, b) => a + "; " + b);
            return optString.Trim(new[] { ' ', ';' });
        }

        private string CreateResAttendeesString(IEvent _event)
        {
            var resString = _event.Attendees.Select(attendee => attendee.Role == "NON-PARTICIPANT" ? Regex.Replace(attendee.Value.OriginalString, @"^[^:]*:", "") : "").DefaultIfEmpty().Aggregate((a, b) => a + "; " + b);
            return resString.Trim(new[] { ' ', ';' });
        }

        /// <summary>
        /// Array.Reverse works in place, so the caller's array is changed. On a little-endian host
        /// the result is the last 8 bytes read as big-endian: reversing {0,0,0,0,0,0,0,1} gives 1.
        /// The array needs at least 8 bytes.
        /// </summary>
        private long GenerateLong(byte[] entryId)
        {
            if (BitConverter.IsLittleEndian)
            {
                Array.Reverse(entryId);
            }
            return BitConverter.ToInt64(entryId, 0);
        }
    }
}
