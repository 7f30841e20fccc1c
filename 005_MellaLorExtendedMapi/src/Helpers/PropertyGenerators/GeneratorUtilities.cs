using System;
using System.Collections.Generic;
using Ical.Net.Interfaces.General;
using MellaLor.ExtendedMapi.Business;
using MellaLor.ExtendedMapi.Helpers.Recurrence;
using System.Text;

namespace MellaLor.ExtendedMapi.Helpers.PropertyGenerators
{
    class GeneratorUtilities
    {
        #region ReminderProperties

        /// <summary>
        /// Returns an empty array when the event has neither X-ALT-DESC nor DESCRIPTION, so no body
        /// properties are written for the occurrence.
        /// </summary>
        public static Property[] GetBodyContent(CalendarOccurrence occurrence)
        {
            List<Property> props = new List<Property>();
            string fmtType = null;

            // Check that there is a DESCRIPTION property in the Occurence event, 
            // else item has no body.

            ICalendarProperty altDesc =
                occurrence.Event.Properties["X-ALT-DESC"];
            ICalendarProperty desc =
                occurrence.Event.Properties["DESCRIPTION"];

            if (altDesc != null || desc != null)
            {
                props.Add(new Property(PropertyIDs.PR_FEXCEPTIONALBODY)
                                  .Clone(true));
                // Only the first parameter is checked for FMTTYPE; a FMTTYPE in any other position
                // is ignored and the plain-description path is used.
                if (altDesc != null && altDesc.Parameters.Count > 0 &&
                    altDesc.Parameters[0].Name == "FMTTYPE")
                {
                    fmtType = altDesc.Parameters[0].Value;
                }

                byte[] compressBytes;

                if (altDesc != null && fmtType == "text/rtf")
                {
                    compressBytes = System.Text.Encoding.UTF8.GetBytes(
                        (altDesc.Value as string));
                }
                else if (altDesc != null &&
                         fmtType == "text/rtf-b64")
                {
                    // Throws FormatException if the X-ALT-DESC value is not valid base64.
                    compressBytes = Convert.FromBase64String(
                        (altDesc.Value as string));
                }
                else
                {
                    // Without usable RTF in X-ALT-DESC, RTF is built from DESCRIPTION, or an empty
                    // RTF document when that is null.
                    compressBytes = System.Text.Encoding.UTF8.GetBytes(
                        GenerateRtfBody(
                            desc != null ? desc.Value as string : null));
                }

                props.Add(new LargeDataProperty(PropertyIDs.PR_RTF_COMPRESSED)
                    .Clone(compressBytes));

                // PR_BODY is always written alongside the RTF, as an empty string when DESCRIPTION
                // has no value.
                if (desc != null && desc.Value != null)
                    props.Add(new Property(PropertyIDs.PR_BODY).Clone(desc.Value));
                else
                   props.Add(new Property(PropertyIDs.PR_BODY).Clone(""));
            }

            return props.ToArray();
        }

        private const string SimpleRftContainerHead =
            @"{\rtf1\ansi\ansicpg1252\deff0\deflang1033{\fonttbl{\f0\fnil\fcharset0 Calibri;}}{\colortbl;\red0\green0\blue0;}\viewkind4\uc1\pard\sa200\sl276\slmult1\lang9\f0\fs22 ";
        private const string SimpleRtfContainerTail = "}";

        private static string GenerateRtfBody(string text)
        {
            StringBuilder bob = new StringBuilder();
            bob.Append(SimpleRftContainerHead);

            if (!string.IsNullOrEmpty(text))
            {
                foreach (char c in text)
                {
                    switch (c)
                    {
                        case '\\':
                        case '{':
                        case '}':
                            bob.Append('\\').Append(c);
                            break;

                        default:
                            if (c == '\n')
                            {
                                bob.Append("\\line ");
                            }
                            else if (c <= 127)
                            {
                                bob.Append(c);
                            }
                            else
                            {
                                bob.AppendFormat("\\u{0}?", Convert.ToUInt32(c));
                            }
                            break;
                    }
                }
            }

            bob.Append(SimpleRtfContainerTail);

            return bob.ToString();
        }

        /// <summary>
        /// Generates the set of Reminder/Alarm properties for a given cqlendar occurrence.  Includes all logic for handling snoozed properties, etc.
        /// </summary>
        /// <param name="occurrence">CalendarOccurrence for which the props are required</param>
        /// <param name="propManager">PersistentNamedPropertyManager for use in determining each property's ID</param>
        /// <param name="getCall">Whether this is is an Incremental Request for the Occurrence (IE: Someone has changed a persistent prop) or a full call (For instance when an item is "turned on" to setting an alarm, or after a dismiss)</param>
        /// <returns></returns>
        public static Property[] GetAlarmProps(CalendarOccurrence occurrence, PersistentNamedPropertyManager propManager, Boolean getCall, Property recurProp = null)
        {
            List<Property> props = new List<Property>();
            try
            {
                // Any alarm turns the reminder on; only the first alarm's trigger is used for the
                // delta and signal time.
                if (occurrence.Event.Alarms.Count != 0)
                {
                    props.Add(propManager.Find(PropertyIDs.PR_REMINDERSET).Clone(true));

                    DateTime dateTimeUtcNoTimeZone = ((Ical.Net.DataTypes.CalDateTime)(occurrence.Event.Properties["DTSTART"].Value)).AsUtc;

                    props.Add(propManager.Find(PropertyIDs.PR_REMINDERTIME).Clone(dateTimeUtcNoTimeZone.ToFileTime()));

                    var dur = occurrence.Event.Alarms[0].Trigger.Duration;
                    // A trigger before the start has a negative duration; it is negated so
                    // PR_REMINDERDELTA is a positive count of minutes, e.g. -15 min becomes 15.
                    if (dur.GetValueOrDefault().TotalMinutes < 0)
                    {
                        dur = dur.GetValueOrDefault().Negate();
                    }

                    // A null trigger duration counts as zero, giving a delta of 0 and a signal
                    // time equal to DTSTART.
                    props.Add(propManager.Find(PropertyIDs.PR_REMINDERDELTA).Clone((long)(dur.GetValueOrDefault().TotalMinutes)));
                    if (occurrence.Event.Properties["X-TRSNOOZEDTIME"] != null)
                    {
                        // IMPORTANT: In the case of a snoozed event, we have to enter the one in the X header custom value, not the one in the actual 
                        // DTSTART because of Outlook limitations in handling recurring events.  A recurring event that's been snoozed is effectively 
                        // a single item that has been removed from the recurring series, but it's *not* an exception- Outlook doesn't support this.
                        // So: We set all these saying when the signal is HERE fire the alarm; when the item is snoozed do this stuff, etc.

                        object timeVal = occurrence.Event.Properties["X-TRSNOOZEDTIME"].Value;
                        props.Add(propManager.Find(PropertyIDs.PR_REMINDERSIGNALTIME)
                            .Clone(Convert.ToInt64(timeVal)));


                    }
                    else if (occurrence.Event.Properties["X-TRLASTDISMISSEDRECURRENCE"] != null && recurProp != null)
                    {
                        // If a reminder was just acknoweledged, then the AcknowlededTime property will tell us which one,
                        // but if there are more than one for a given recurring event ID on our server, we need to look for the
                        // next one and set the reminder time appropriately.

                        DateTime nextTimeUtc = RecurUtilities.NextReminderStartTimeUTC((byte[])recurProp.Value, occurrence.Event);

                        // Now, set the props accordingly...
                        if (nextTimeUtc != new DateTime(4501, 1, 1, 0, 0, 0))
                        {
                            props.Add(propManager.Find(PropertyIDs.PR_REMINDERSIGNALTIME)
                                .Clone(nextTimeUtc.Subtract(dur.GetValueOrDefault()).ToFileTime()));
                        }
                        else
                        {
                            props.Add(propManager.Find(PropertyIDs.PR_REMINDERSIGNALTIME)
                                .Clone(dateTimeUtcNoTimeZone.Subtract(dur.GetValueOrDefault()).ToFileTime()));
                        }
                    }
                    else
                    {
                        props.Add(propManager.Find(PropertyIDs.PR_REMINDERSIGNALTIME)
                            .Clone(dateTimeUtcNoTimeZone.Subtract(dur.GetValueOrDefault()).ToFileTime()));
                    }
                }
                else
                {
                    CancelAlarm(props, propManager);
                }
            }
            catch { if (propManager != null) props.Add(propManager.Find(PropertyIDs.PR_REMINDERSET).Clone(false)); } // Failed somehow?  Cancel it.

            return props.ToArray();
        }

        /// <summary>
        /// Cancels the reminder/Alarm for a list of properties
        /// </summary>
        /// <param name="propManager"></param>
        /// <returns></returns>
        public static List<Property> CancelAlarm(List<Property> props, PersistentNamedPropertyManager propManager)
        {
            // The 4501-01-01 signal time goes with PR_REMINDERSET false and is the same date
            // GetAlarmProps tests for.
            DateTime noReminderTime = new DateTime(4501, 1, 1, 0, 0, 0);
            props.Add(propManager.Find(PropertyIDs.PR_REMINDERSET).Clone(false));
            props.Add(propManager.Find(PropertyIDs.PR_REMINDERSIGNALTIME).Clone(noReminderTime.ToFileTimeUtc()));
            return props;
        }

        #endregion
    }
}
