/*
 * Turns the exception occurrences of a recurring iCal event into attachment messages for its
 * parent message, and records each exception's file attachments in a shared attachment cache.
 * GenerateObjectList reads the stored messages for the parent entry ID from the event cache and
 * reuses any that are current. Otherwise it calls CreateAttachmentMessage, which builds an
 * attachment-level property list and a message-level property list. It then hands the exception's
 * iCal attachments to GenerateAttachPropertiesAndAddToCache. That method finds or creates an
 * AttachmentItem per attachment under the parent entry ID and writes the data to a randomly named
 * file in the data folder unless getCall is set. Times become FILETIME values, and attendee roles
 * become To, Cc and Bcc display strings.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using Ical.Net.Collections;
using Ical.Net.DataTypes;
using Ical.Net.General;
using Ical.Net.Interfaces.Components;
using Ical.Net.Interfaces.DataTypes;
using MellaLor.ExtendedMapi.Business;
using MellaLor.ExtendedMapi.Helpers.PropertyGenerators;
using MellaLor.Utilities;
using IEvent = Ical.Net.Interfaces.Components.IEvent;

namespace MellaLor.ExtendedMapi.Helpers.ObjectAggregators
{
    internal class RecurrenceExceptionAggregator : ObjectAggregator
    {
        /// <summary>
        /// Maps a parent message entry ID to the list of AttachmentItems made for all of its
        /// exceptions; this class adds to and edits those lists in place.
        /// </summary>
        private readonly AttachmentCache _attachCache;
        /// <summary>
        /// Looked up by parent entry ID to get the calendar event whose stored attachment messages
        /// may be reused.
        /// </summary>
        private readonly Cache _cache;

        /// <summary>
        /// Win32 call that writes the short 8.3 form of an existing path into the buffer;
        /// GetShortPath uses it for PR_ATTACH_FILENAME_W.
        /// </summary>
        [DllImport("Kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern int GetShortPathName([MarshalAs(UnmanagedType.LPWStr)] string path,
            [MarshalAs(UnmanagedType.LPWStr)] StringBuilder shortPath, int shortPathLength);

        public RecurrenceExceptionAggregator(AttachmentCache attachmentCache, Cache cache)
        {
            _cache = cache;
            _attachCache = attachmentCache;
        }

        /// <summary>
        /// Returns one attachment message per exception occurrence, in the order they are listed.
        /// With no exceptions the array is empty and neither cache is touched.
        /// </summary>
        public override AttachmentMessage[] GenerateObjectList(CalendarOccurrence occurrence, bool getCall)
        {
            var all = new List<AttachmentMessage>();

            if (occurrence.ExceptionOccurrences.Count > 0)
            {
                var calEvent = _cache.Get(occurrence.MsgEntryId);
                // Without a cached event, no stored message can match, so every exception is built
                // new.
                var existing = calEvent != null ? calEvent.GetAttachmentMessages() : new AttachmentMessage[0];
                // Max over nullable values gives null for an empty set, so numbering starts after
                // 10000. With nothing stored, the first new message gets 10001. With stored
                // numbers 10001 and 10003, the next new one gets 10004.
                var number = existing.Max(msg => (uint?) msg.GetAttachmentNumber()) ?? 10000;

                foreach (var exception in occurrence.ExceptionOccurrences)
                {
                    // A stored message matches an exception when its named exception replace time
                    // equals that exception's RECURRENCE-ID in UTC.
                    var attachmentMessage =
                        existing.FirstOrDefault(
                            msg =>
                                msg.GetNamedExceptionReplaceTime() == exception.Event.RecurrenceId.AsUtc);

                    // With no stored modification time, the default DateTime counts as older, so
                    // the item is always rebuilt; so is it when the exception has no LAST-MODIFIED.
                    if (attachmentMessage == null ||
                        exception.Event.LastModified == null ||
                        attachmentMessage.GetLastModifiedTime().GetValueOrDefault() < exception.Event.LastModified.AsUtc)
                    {
                        // A rebuilt message keeps the number of the stored one it replaces. Only
                        // an exception with no match takes the next free number.
                        attachmentMessage = CreateAttachmentMessage(exception,
                            attachmentMessage == null
                                ? (uint) ++number
                                : attachmentMessage.GetAttachmentNumber(), occurrence.MsgEntryId,
                            getCall);
                    }
                    // Current stored messages go into the result unchanged, so it can mix reused
                    // and rebuilt messages.
                    all.Add(attachmentMessage);
                }
            }
            return all.ToArray();
        }


        /// <summary>
        /// attachmentProperties describes the embedded-message attachment on the parent, and
        /// properties describes the exception message itself. Each time-based property is added
        /// only when its iCal value is present.
        /// </summary>
        private AttachmentMessage CreateAttachmentMessage(CalendarOccurrence occurrence, uint attachmentNumber,
            byte[] messageEntryId, bool getCall)
        {
            var attachmentProperties = new List<Property>();
            // The replace time is kept as UTC, while the exception start and end on the attachment
            // are stored as local clock readings.
            SetUtcTimeProperty(attachmentProperties, PropertyIDs.PR_EXCEPTIONREPLACETIME,
                occurrence.Event.RecurrenceId);
            SetLocalTimeProperty(attachmentProperties, PropertyIDs.PR_EXCEPTIONENDTIME, occurrence.Event.End);
            SetLocalTimeProperty(attachmentProperties, PropertyIDs.PR_EXCEPTIONSTARTTIME, occurrence.Event.Start);
            attachmentProperties.Add(new Property(PropertyIDs.PR_ATTACH_METHOD).Clone(5));
            attachmentProperties.Add(new Property(PropertyIDs.PR_ATTACH_FLAGS).Clone(0));
            attachmentProperties.Add(new Property(PropertyIDs.PR_ATTACHMENT_FLAGS).Clone(2));
            attachmentProperties.Add(new Property(PropertyIDs.PR_ATTACHMENT_CONTACTPHOTO).Clone(false));
            attachmentProperties.Add(new Property(PropertyIDs.PR_ATTACHMENT_LINKID).Clone(0));
            attachmentProperties.Add(new Property(PropertyIDs.PR_ATTACH_SIZE).Clone(1234));
            attachmentProperties.Add(new Property(PropertyIDs.PR_RENDERING_POSITION).Clone(-1));
            attachmentProperties.Add(new Property(PropertyIDs.PR_DISPLAY_NAME).Clone("Attachment Object Item"));
            attachmentProperties.Add(new Property(PropertyIDs.PR_OBJECT_TYPE).Clone(7));
            attachmentProperties.Add(new Property(PropertyIDs.PR_ATTACHMENT_HIDDEN).Clone(true));

            var properties = new List<Property>
            {
                new Property(PropertyIDs.PR_MESSAGE_CLASS).Clone("IPM.OLE.CLASS.{00061055-0000-0000-C000-000000000046}"),
                new Property(PropertyIDs.PR_OBJECT_TYPE).Clone(5)
            };

            SetUtcTimeProperty(properties, PropertyIDs.PR_APPTSTARTWHOLE, occurrence.Event.Start);
            SetUtcTimeProperty(properties, PropertyIDs.PR_APPTENDWHOLE, occurrence.Event.End);
            SetUtcTimeProperty(properties, PropertyIDs.PR_COMMONSTART, occurrence.Event.Start);
            SetUtcTimeProperty(properties, PropertyIDs.PR_COMMONEND, occurrence.Event.End);
            SetUtcTimeProperty(properties, PropertyIDs.PR_NAMEDEXCEPTIONREPLACETIME, occurrence.Event.RecurrenceId);
            SetUtcTimeProperty(properties, PropertyIDs.PR_LAST_MODIFICATION_TIME, occurrence.Event.LastModified);

            properties.Add(new Property(PropertyIDs.PR_SUBJECT_W).Clone(occurrence.Event.Summary));
            properties.Add(new Property(PropertyIDs.PR_NORMALIZED_SUBJECT_W).Clone(occurrence.Event.Summary));

            if (occurrence.Event.Location != null)
            {
                properties.Add(new Property(PropertyIDs.PR_LOCATION).Clone(occurrence.Event.Location));
                properties.Add(new Property(PropertyIDs.PR_WHERE).Clone(occurrence.Event.Location));
            }

            // Only the first alarm is read. Its trigger is made positive and truncated to whole
            // minutes: a trigger of -15 minutes gives a delta of 15, and -90 seconds gives 1. A
            // trigger without a duration gives 0.
            if (occurrence.Event.Alarms.Count > 0)
            {
                properties.Add(new Property(PropertyIDs.PR_REMINDERSET).Clone(true));
                var trigger = occurrence.Event.Alarms[0].Trigger.Duration.GetValueOrDefault();

                if (trigger.TotalMinutes < 0)
                    trigger = trigger.Negate();

                properties.Add(new Property(PropertyIDs.PR_REMINDERDELTA).Clone((long) trigger.TotalMinutes));
            }
            else
                properties.Add(new Property(PropertyIDs.PR_REMINDERSET).Clone(false));

            var bodyProperties = GeneratorUtilities.GetBodyContent(occurrence);
            properties.AddRange(bodyProperties);

            var attachments = occurrence.Event.Attachments;

            properties.Add(new Property(PropertyIDs.PR_HAS_ATTACH).Clone(attachments.Any()));
            // The flags value is 1, with 16 added (giving 17) when the exception carries
            // attachments.
            properties.Add(new Property(PropertyIDs.PR_MESSAGE_FLAGS).Clone(attachments.Any() ? 17 : 1));

            var attachMsg = new AttachmentMessage(attachmentProperties, properties);
            attachMsg.SetAttachmentNumber(attachmentNumber);
            // Registers the exception's iCal attachments in the attachment cache under the parent
            // entry ID. They are tied to this message's attachment number, which was set just
            // above.
            GenerateAttachPropertiesAndAddToCache(occurrence, messageEntryId, getCall, attachmentNumber);
            // Attendee strings are built only when at least one attendee exists, so the role
            // helpers below never see an empty list.
            if (occurrence.Event.Attendees != null && occurrence.Event.Attendees.Any())
            {
                properties.AddRange(GetAttendeeProperties(occurrence.Event));
            }

            return attachMsg;
        }


        /// <summary>
        /// Null values are skipped. A value not already in UTC is converted through AsUtc, and the
        /// result is stored as a UTC FILETIME.
        /// </summary>
        private void SetUtcTimeProperty(List<Property> properties, uint property, IDateTime dateTime)
        {
            if (dateTime != null)
            {
                var dt = dateTime.IsUniversalTime ? dateTime.Value : dateTime.AsUtc;
                properties.Add(new Property(property).Clone(dt.ToFileTimeUtc()));
            }
        }

        /// <summary>
        /// Rebuilding the DateTime from ticks drops its Local kind, so ToFileTimeUtc stores the
        /// local clock reading without shifting it back. For example, 14:00 UTC on a machine at
        /// UTC+2 is stored as the FILETIME of 16:00.
        /// </summary>
        private void SetLocalTimeProperty(List<Property> properties, uint property, IDateTime dateTime)
        {
            if (dateTime != null)
            {
                var dt = dateTime.IsUniversalTime ? dateTime.Value : dateTime.AsUtc;
                var local = new DateTime(dt.ToLocalTime().Ticks);
                properties.Add(new Property(property).Clone(local.ToFileTimeUtc()));
            }
        }

        /// <summary>
        /// Creates an empty cache list for msgEntryId if needed. Then, for each iCal attachment of
        /// the exception, it finds or creates an AttachmentItem in that list and refreshes its
        /// name, URL, extension, path and last-modified property. It returns the attachment
        /// properties built along the way.
        /// </summary>
        private List<Property> GenerateAttachPropertiesAndAddToCache(CalendarOccurrence occurrence,
            byte[] msgEntryId, bool getCall, uint subAttachmentNumber)
        {
            var props = new List<Property>();

            if (!_attachCache.ContainsKey(msgEntryId))
            {
                _attachCache.AddOrUpdate(msgEntryId, new List<AttachmentItem>());
            }
            var attachItems = _attachCache.Get(msgEntryId);

            foreach (var attachment in occurrence.Event.Attachments)
            {
                // The first X-FILENAME parameter gives the file name. Without one, the name is empty.
                var fileNameParam = ((IEnumerable<CalendarParameter>) attachment.Parameters).FirstOrDefault(p => p.Name == "X-FILENAME");
                var fileName = fileNameParam != null ? fileNameParam.Value : "";
                // GetExtension keeps the dot, e.g. "report.pdf" gives ".pdf", so the random file
                // name ends with the same extension.
                var ext = Path.GetExtension(fileName) ?? "";
                var uri = attachment.Uri != null ? attachment.Uri.ToString() : "";
                // Every call makes a new random file name, even for an attachment that is already
                // cached; a cached item takes it only when its content is written again.
                var guidPathFileName = Path.Combine(FolderLocations.OutlookDataFolder(),
                    Guid.NewGuid().ToString() + ext);
                    // Find the associated AttachmentItem
                    var attachItem =
                        attachItems.FirstOrDefault(
                            a => (a.SubAttachmentNumber == subAttachmentNumber && a.FileName == fileName) ||
                                 (!string.IsNullOrEmpty(uri) && a.URL == uri));

                    // An item matches when it has this exception's sub-attachment number and the
                    // same file name, or the same non-empty URI under any exception. A new item is
                    // tied to this exception and takes the next cache-wide attachment number.
                    if (attachItem == null)
                    {
                    attachItem = new AttachmentItem();
                        attachItem.SubAttachmentNumber = subAttachmentNumber;
                        attachItem.AttachmentNumber = _attachCache.GetNextAttachmentNumber();
                        attachItems.Add(attachItem);
                }

                attachItem.FileName = fileName;
                attachItem.URL = uri;

                // A get call keeps an item's existing path, so a file written earlier stays
                // referenced. Any other call replaces it with the fresh random name.
                if (!getCall || string.IsNullOrEmpty(attachItem.GuidPathFileName))
                    attachItem.GuidPathFileName = guidPathFileName;
                attachItem.Extension = ext;

                // Holds the exception's LAST-MODIFIED as a local FILETIME, or the current time
                // when the event has none.
                attachItem.LastModifiedProp =
                    new Property(PropertyIDs.PR_LAST_MODIFICATION_TIME).Clone(GetLastModifiedDate(occurrence));

                // Built after the path, name and extension are assigned, so the properties carry
                // the values just set.
                var attachmentProperties = GetAttachmentProperties(attachItem);

                // When getCall is true, only the metadata is refreshed and nothing is written to
                // disk. A cached item keeps its earlier path; a new one points at a file that may
                // not exist.
                if (!getCall)
                {
                    var buffer = attachment.Data;
                    if (buffer != null)
                        attachItem.WriteContentToFile(attachItem.GuidPathFileName, buffer);
                }
                attachItem.AttachmentProperties = attachmentProperties.ToArray();

                attachItem.SetValuesFromProps(null);

                props.AddRange(attachmentProperties);
            }
            return props;
        }


        /// <summary>
        /// Lists the file-attachment properties for one cached item. The short file name comes from
        /// GetShortPath, which can create an empty file in the data folder.
        /// </summary>
        private List<Property> GetAttachmentProperties(AttachmentItem attachment)
        {
            var properties = new List<Property>
            {
                new Property(PropertyIDs.PR_ATTACH_NUM).Clone(attachment.AttachmentNumber),
                new Property(PropertyIDs.PR_ATTACH_METHOD).Clone(1),
                new Property(PropertyIDs.PR_ATTACH_LONG_PATHNAME).Clone(attachment.GuidPathFileName),
                new Property(PropertyIDs.PR_RENDERING_POSITION).Clone(-1),
                new Property(PropertyIDs.PR_ATTACH_LONG_FILENAME_W).Clone(attachment.FileName),
                new Property(PropertyIDs.PR_ATTACH_FILENAME_W).Clone(GetShortPath(attachment.FileName)),
                new Property(PropertyIDs.PR_DISPLAY_NAME).Clone(attachment.DisplayName),
                new Property(PropertyIDs.PR_ATTACH_EXTENSION).Clone(attachment.Extension)
            };

            return properties;
        }

        /// <summary>
        /// Required, optional and non-participant attendees fill the To, Cc and Bcc display
        /// strings.
        /// </summary>
        private IEnumerable<Property> GetAttendeeProperties(IEvent _event)
        {
            var properties = new List<Property>
            {
                new Property(PropertyIDs.PR_DISPLAY_TO).Clone(CreateReqAttendeesString(_event)),
                new Property(PropertyIDs.PR_DISPLAY_CC).Clone(CreateOptAttendeesString(_event)),
                new Property(PropertyIDs.PR_DISPLAY_BCC).Clone(CreateResAttendeesString(_event)),
                new Property(PropertyIDs.PR_MEETINGTYPE).Clone(1),
                new Property(PropertyIDs.PR_APPOINTMENTSTATEFLAGS).Clone(1),
                new Property(PropertyIDs.PR_AUTOFILLLOCATION).Clone(false)
            };

            return properties;
        }

        private long GetLastModifiedDate(CalendarOccurrence occurrence)
        {
            // Reads LAST-MODIFIED and uses the current time if the event has no such property. The round
            // trip through the "s" format drops fractional seconds before the value is converted
            // to local FILETIME.
            var lastModifiedValue = occurrence.Event.LastModified;
            if (lastModifiedValue == null)
                return DateTime.Now.ToFileTime();
            var lmd = lastModifiedValue.AsUtc;
            var lmdString = lmd.ToString("s");
            DateTime converted;
            var lastModified = DateTime.TryParseExact
            (lmdString, "s", CultureInfo.InvariantCulture.DateTimeFormat, DateTimeStyles.None, out converted)
                ? converted.ToLocalTime()
                : DateTime.Now;
            return lastModified.ToFileTime();
        }

        /// <summary>
        /// GetShortPathName works only on an existing file. When the given name does not exist, an
        /// empty file with that file name is created in the data folder, ignoring any failure, and
        /// its short name is used. Only the file-name part is returned.
        /// </summary>
        private static string GetShortPath(string filename)
        {
            if (!File.Exists(filename))
                {
                filename = Path.Combine(FolderLocations.OutlookDataFolder(), Path.GetFileName(filename));
                
                    try
                    {
                        if (!File.Exists(filename))
                        {
                            File.Create(filename).Close();
                        }
                    }
                    catch
                    {
                    }
                }

            var shortPath = new StringBuilder(255);
            try { GetShortPathName(filename, shortPath, 255); }
            catch (Exception) { return Path.GetFileName(filename); } // no kernel32 (Mono): the long name
            return Path.GetFileName(shortPath.ToString());
        }

        /// <summary>
        /// Attendees with no role or REQ-PARTICIPANT count as required. The regex drops everything
        /// up to the first colon, so "MAILTO:abc" becomes "abc". Other attendees map to empty
        /// strings, the parts are joined with "; ", and spaces and semicolons are trimmed from both
        /// ends.
        /// </summary>
        private string CreateReqAttendeesString(Ical.Net.Interfaces.Components.IEvent _event)
        {
            // DefaultIfEmpty gives null for an empty attendee list, which Trim cannot take;
            // GetAttendeeProperties is only reached with at least one attendee.
            var reqAttendees = _event.Attendees
                .Select(attendee =>
                    string.IsNullOrEmpty(attendee.Role) || attendee.Role == "REQ-PARTICIPANT"
                        ? System.Text.RegularExpressions.Regex.Replace(attendee.Value.OriginalString, "^[^:]*:", "")
                        :   string.Empty)
                .DefaultIfEmpty()
                .Aggregate((a, b) => a + "; " + b)
                .Trim(' ', ';');

            return reqAttendees;
        }

        /// <summary>
        /// Follows the same pattern as the required list, keeping only OPT-PARTICIPANT attendees;
        /// the result fills PR_DISPLAY_CC.
        /// </summary>
        private string CreateOptAttendeesString(Ical.Net.Interfaces.Components.IEvent _event)
        {
            var optAttendees = _event.Attendees
                .Select(attendee =>
                    attendee.Role == "OPT-PARTICIPANT"
                        ? System.Text.RegularExpressions.Regex.Replace(attendee.Value.OriginalString, "^[^:]*:", "")
                        :   string.Empty)
                .DefaultIfEmpty()
                .Aggregate((a, b) => a + "; " + b)
                .Trim(' ', ';');

            return optAttendees;
        }

        /// <summary>
        /// Follows the same pattern, keeping only NON-PARTICIPANT attendees; the result fills
        /// PR_DISPLAY_BCC.
        /// </summary>
        private string CreateResAttendeesString(Ical.Net.Interfaces.Components.IEvent _event)
        {
            var resAttendees = _event.Attendees
                .Select(attendee =>
                    attendee.Role == "NON-PARTICIPANT"
                        ? System.Text.RegularExpressions.Regex.Replace(attendee.Value.OriginalString, "^[^:]*:", "")
                        :   string.Empty)
                .DefaultIfEmpty()
                .Aggregate((a, b) => a + "; " + b)
                .Trim(' ', ';');

            return resAttendees;
        }
    }
}
