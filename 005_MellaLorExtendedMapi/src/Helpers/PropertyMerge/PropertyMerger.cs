/*
 * Turns a set of MAPI-style appointment properties, plus optional attachment items, into an
 * iCalendar object, and decides whether a stored CalendarEvent differs from them. The constructor
 * builds a table that maps each property identifier to an iCalendar name and a setter delegate.
 * GetCalendar and SerializeProps walk the properties through that table, then apply the steps that
 * need several properties at once: recurrence, reminder, UID, attachments and exception messages.
 * A start or end value is assembled over two setter calls, because its UTC time and its time-zone
 * definition arrive as separate properties; instance fields hold the first half until the second
 * is present. IsUpdateNeeded serializes the old and new properties the same way and compares the
 * two texts.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

using Ical.Net;
using Ical.Net.DataTypes;
using Ical.Net.Serialization.iCalendar.Serializers;

using MellaLor.ExtendedMapi.Business;
using MellaLor.ExtendedMapi.Helpers.Attendees;
using MellaLor.ExtendedMapi.Helpers.Recurrence;
using MellaLor.ExtendedMapi.Helpers.TimeZone;
using MellaLor.Utilities;
using MellaLor.Utilities.Services;

using ICalendar = Ical.Net.Interfaces.ICalendar;
using IEvent = Ical.Net.Interfaces.Components.IEvent;

namespace MellaLor.ExtendedMapi.Helpers.PropertyMerge
{
    /// <summary>
    /// Instance state ties one property set to one calendar build: the setters for start and end
    /// write into fields, so the order in which GetCalendar, IsUpdateNeeded and SerializeProps run
    /// on the same instance affects those fields.
    /// </summary>
    public class PropertyMerger
    {
        /// <summary>
        /// Shared shape of every table-driven setter. The name is either a CLR property name on the
        /// event, used through reflection, or a raw iCalendar property name, and the setter always
        /// writes into calendar.Events[0].
        /// </summary>
        private delegate void PropertySetter(Property prop, string name, ICalendar calendar);

        /// <summary>
        /// These X- names are written as raw iCalendar properties, because a C# property name
        /// cannot contain a hyphen and reflection therefore never finds a match for them.
        /// AlternateDescription is also looked up again by name when exception events are patched.
        /// </summary>
        public const string MatterId = "X-TRMATTERID";
        public const string MatterName = "X-TRMATTER";
        public const string ClientName = "X-TRCLIENT";
        public const string CalendarID = "X-TRCALID";
        public const string EventID = "X-TREVENTID";
        public const string AlternateDescription = "X-ALT-DESC";
        
        /// <summary>
        /// The end half-state: PR_APPTENDWHOLE fills the time and the end display time-zone
        /// definition fills the zone. EndTimeSetter writes DtEnd only once both are non-default.
        /// </summary>
        private TimeZoneInfo _endTimeZone;
        private DateTime _endTime;
        private TimeZoneInfo _startTimeZone;
        private DateTime _startTime;
        /// <summary>
        /// Set once from PR_APPTSUBTYPE. Convert.ToBoolean returns false for a missing (null) value
        /// and true for any non-zero number.
        /// </summary>
        private readonly bool _isAllDay;
        private readonly IEnumerable<AttachmentItem> _attachItems;
        private readonly IEnumerable<Property> _properties;


        /// <summary>
        /// Maps a property identifier to a pair of (target name, setter). Several identifiers share
        /// one target: the UTC start and the start zone definition both route to DtStart through
        /// StartTimeSetter, and To, Cc and Bcc all route to AttendeesPropertySetter, which appends
        /// to the same attendee list.
        /// </summary>
        private readonly Dictionary<uint, KeyValuePair<string, PropertySetter>> _propertyDictionary;

        /// <summary>
        /// The properties and attachment items are stored without copying, so later enumerations
        /// see the caller's collections as they are at that moment.
        /// </summary>
        public PropertyMerger(IEnumerable<Property> properties, IEnumerable<AttachmentItem> attachmentItems)
        {
            //  We must call ClearCachedData to work around a .Net bug which would otherwise cause the wrong TimeZone to be cached 
            //  in situations where the user returns to Outlook after changing the TimeZone setting in Windows.
            TimeZoneInfo.ClearCachedData();

            _attachItems = attachmentItems;
            _properties = properties;
            // Convert.ToString returns an empty string when PR_PRODUCTFAMILY is absent, so a
            // missing family takes the same path as any non-matching one.
            var productFamily = Convert.ToString(properties.Where(p => p.Identifier == PropertyIDs.PR_PRODUCTFAMILY).Select(p => p.Value).FirstOrDefault());

            // Only when the family string equals the name of PaProductFamily.Carpe are real
            // categories written to CATEGORIES. For every other family CATEGORIES is still
            // emitted, but with an empty value.
            var categorySetter = PaProductFamily.Carpe.ToString().Equals(productFamily)
                                     ? new PropertySetter(ApptCategoriesSetter)
                                     : new PropertySetter(BlankValueSetter);

            // Instance methods such as StartTimeSetter are bound here to this object, so their ref
            // writes land in this instance's _startTime and _endTime fields.
            _propertyDictionary = new Dictionary<uint, KeyValuePair<string, PropertySetter>>()
            {
                { PropertyIDs.PR_BODY_W,  new KeyValuePair<string, PropertySetter>("Description",   SimplePropertySetter) },
                { PropertyIDs.PR_LOCATION,  new KeyValuePair<string, PropertySetter>("Location",    SimplePropertySetter) },
                { PropertyIDs.PR_SUBJECT_W,  new KeyValuePair<string, PropertySetter>("Summary",    SimplePropertySetter) },
                { PropertyIDs.PR_INTERNET_MESSAGE_ID,  new KeyValuePair<string, PropertySetter>("X-UID",    SimplePropertySetter) },
                { PropertyIDs.PR_APPTSTARTWHOLE,  new KeyValuePair<string, PropertySetter>("DtStart",    StartTimeSetter) },
                { PropertyIDs.PR_APPTENDWHOLE,  new KeyValuePair<string, PropertySetter>("DtEnd",    EndTimeSetter) },
                { PropertyIDs.PR_CREATION_TIME,  new KeyValuePair<string, PropertySetter>("Created",    DateTimeSetter) },
                { PropertyIDs.PR_APPOINTMENTTIMEZONEDEFINITIONSTARTDISPLAY,  new KeyValuePair<string, PropertySetter>("DtStart",    StartTimeSetter) },
                { PropertyIDs.PR_APPOINTMENTTIMEZONEDEFINITIONENDDISPLAY,  new KeyValuePair<string, PropertySetter>("DtEnd",    EndTimeSetter) },
                { PropertyIDs.PR_MATTERID,  new KeyValuePair<string, PropertySetter>(MatterId,    CustomPropertySetter) },
                { PropertyIDs.PR_MATTERNAME,  new KeyValuePair<string, PropertySetter>(MatterName,    CustomPropertySetter) },
                { PropertyIDs.PR_CLIENTNAME,  new KeyValuePair<string, PropertySetter>(ClientName,    CustomPropertySetter) },
                { PropertyIDs.PR_RTF_COMPRESSED,  new KeyValuePair<string, PropertySetter>(AlternateDescription,    BodyDataSetter) },
                { PropertyIDs.PR_PIDNAMEKEYWORDS, new KeyValuePair<string, PropertySetter>("CATEGORIES",    categorySetter) },

                { PropertyIDs.PR_DISPLAY_TO,  new KeyValuePair<string, PropertySetter>("Attendees",     AttendeesPropertySetter) },
                { PropertyIDs.PR_DISPLAY_CC,  new KeyValuePair<string, PropertySetter>("Attendees",     AttendeesPropertySetter) },
                { PropertyIDs.PR_DISPLAY_BCC,  new KeyValuePair<string, PropertySetter>("Attendees",    AttendeesPropertySetter) },
                { PropertyIDs.PR_ORGANIZEREMAIL,  new KeyValuePair<string, PropertySetter>("Organizer", OrganizerSetter) },
                { PropertyIDs.PR_APPOINTMENTSEQUENCE,  new KeyValuePair<string, PropertySetter>("Sequence", SequenceSetter) },

                { PropertyIDs.PR_TRITEMDELETED,  new KeyValuePair<string, PropertySetter>("X-ISDELETED", BooleanSetter) },
                { PropertyIDs.PR_TRPARENTDELETED, new KeyValuePair<string, PropertySetter>("X-PARENTISDELETED", BooleanSetter) },

                { PropertyIDs.PR_TRCALENDARID,  new KeyValuePair<string, PropertySetter>(CalendarID,    SimplePropertySetter) },
                { PropertyIDs.PR_TREVENTID,  new KeyValuePair<string, PropertySetter>(EventID,    SimplePropertySetter) },
                { PropertyIDs.PR_TRCATEGORIES,  new KeyValuePair<string, PropertySetter>("X-TRCATEGORIES",    ApptCategoriesSetter) },
                { PropertyIDs.PR_TRCONTACTID,  new KeyValuePair<string, PropertySetter>("X-TRCONTACTID",    CustomPropertySetter) },
                { PropertyIDs.PR_TRCONTACTGROUPID,  new KeyValuePair<string, PropertySetter>("X-TRCONTACTGROUPID",    CustomPropertySetter) }
            };

           
            // Computed after the dictionary, but the setters read it only when they are called
            // later, so this ordering has no effect on them.
            _isAllDay = Convert.ToBoolean(properties.Where(p => p.Identifier == PropertyIDs.PR_APPTSUBTYPE).Select(p => p.Value).FirstOrDefault());

        }

        /// <summary>
        /// Builds the full export calendar. The table-driven setters run first, because the steps
        /// after them read the main event's DTSTART and DTEND. Recurrence must run before
        /// ProcessAttachmentMessages, since that step matches exception messages against the
        /// exception events that AppointmentRecurSetter adds.
        /// </summary>
        public ICalendar GetCalendar(CalendarEvent calendarEvent, bool newItem)
        {
            // The initializer sets Method to PUBLISH, and the next line replaces it, so the
            // calendar is serialized with Method REQUEST.
            var calendar = new Ical.Net.Calendar { Method = "PUBLISH", Version = "2.0" };
            calendar.Method = "REQUEST";

            // Creates the single main event that every setter addresses as Events[0]. Exception
            // occurrences are appended after it later, so it stays at index 0.
            calendar.Create<Ical.Net.Event>();
           

            // Iterates the properties in their given order; identifiers without a table entry are
            // skipped. Start and end still resolve regardless of the order in which time and zone
            // arrive.
            foreach (var propertyType in _properties )
            {
                if (_propertyDictionary.ContainsKey(propertyType.Identifier))
                {
                    var property = _propertyDictionary[propertyType.Identifier]; 
                    property.Value(propertyType, property.Key, calendar);
                }
            }

            // Runs after the start and end setters so that it sees the final DTSTART and DTEND
            // values.
            FixMidnightBug(calendar.Events[0]);
            // Adds only the main item's attachments, those whose SubAttachmentNumber is
            // uint.MaxValue.
            if (_attachItems != null)
            {
                AttachmentSetter(_attachItems, calendar);
            }

            // Receives calendarEvent so that it can compare reminder state with the stored
            // properties. A null calendarEvent skips only the snooze comparison.
            ApptReminderSetter(_properties, calendar, calendarEvent);

            GlobalObjectIdSetter(_properties, calendar, newItem);

            // Appends one event for each exception occurrence to calendar.Events, after the main
            // event.
            AppointmentRecurSetter(_properties, _isAllDay, calendar);

            // Exception messages are read from the stored event, so this step runs only when there
            // is one.
            if (calendarEvent != null)
            {
                List<AttachmentItem> attachments = null;
                if (_attachItems != null)
                {
                    // Items with any other SubAttachmentNumber belong to exception messages;
                    // ProcessAttachmentMessages matches them to a message by attachment number.
                    attachments = _attachItems.Where(x => x.SubAttachmentNumber != uint.MaxValue).ToList();
                }
                ProcessAttachmentMessages(calendarEvent, calendar, attachments);
            }

            return calendar;
        }

        /// <summary>
        /// When the start time of day is 00:00 but the end carries a time, the start is marked as
        /// timed; the end is marked the same way when the start is timed. Example: start 00:00
        /// without time and end 09:30 with time becomes a timed start at midnight. The second check
        /// reads start.HasTime after the first may have set it, so a start at 00:00 and an end at
        /// 00:00 become timed only if one of them already had a time.
        /// </summary>
        public static void FixMidnightBug(IEvent evt)
        {
            try
            {
                CalDateTime start = (CalDateTime)evt.Properties["DTSTART"].Value;
                CalDateTime end = (CalDateTime)evt.Properties["DTEND"].Value;

                // Any failure is swallowed. If DTSTART or DTEND is missing or is not a
                // CalDateTime, the casts fail before anything is set, so the event is left
                // unchanged.
                TimeSpan startTimeOfDay = start.TimeOfDay;

                //  Outlook exhibits a bug where even though the AppointmentSubType is not zero,
                //  it creates an event with a time portion of 00:00:00. 
                //  This also happens in the Outlook UI.

                if (startTimeOfDay.TotalMinutes == 0 && end.HasTime)
                {
                    start.HasTime = true;


                    evt.Properties.Set("DTSTART", start);
                }
                if (end.TimeOfDay.TotalMinutes == 0 && start.HasTime)
                {
                    end.HasTime = true;
                    evt.Properties.Set("DTEND", end);
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Decides whether the stored event must be rewritten. The attachment flags are checked
        /// first and end the method early. Otherwise the reminder flags on calendarEvent are
        /// updated as a side effect, and the iCalendar text built from the stored properties is
        /// compared with the text built from the new ones.
        /// </summary>
        public bool IsUpdateNeeded(CalendarEvent calendarEvent)
        {
            if (_attachItems != null)
            {
                // CreateOrUpdateAttachmentWasCalled is cleared by AddAttachments, so after a
                // successful GetCalendar these items no longer force an update.
                if (_attachItems.Any(item => item.CreateOrUpdateAttachmentWasCalled))
                {
                    return true;
                }
            }

            AttachmentMessage[] attachments = calendarEvent.GetAttachmentMessages();
            if (attachments.Any(item => item.CreateOrUpdateAttachmentMessageWasCalled))
            {
                // The flags are reset before returning true, so the same change is reported only
                // once. In this path the reminder flags below are not recomputed.
                Array.ForEach(attachments, x => x.CreateOrUpdateAttachmentMessageWasCalled = false);
                return true;
            }

            var oldProps = calendarEvent.GetAll();
            // The reminder properties have no table entry, so SerializeProps never compares them.
            // Reminder changes are reported only through these two flags, not through the return
            // value.
            calendarEvent.ReminderModified = ReminderModified(_properties, oldProps);
            calendarEvent.ReminderUpdateNeeded = calendarEvent.ReminderModified || ReminderSnoozedOrDismissed(_properties, oldProps); 

            // These identifiers are skipped on both sides of the comparison, so a change in them
            // alone never makes the texts differ.
            List<uint> lIgnoreProps = new List<uint>();
            lIgnoreProps.Add(PropertyIDs.PR_TRCONTACTID);
            lIgnoreProps.Add(PropertyIDs.PR_TRCONTACTGROUPID);

            //if EventType is set to Client Meeting, matter and client details are collected in PR_MATTERNAME & PR_CLIENTNAME. Ignoring PR_CLIENTNAME
            //but matter name and number is set as MatterNo@MatterName
            var eventProp = oldProps.FirstOrDefault(item => item.Identifier == PropertyIDs.PR_EVENTTYPE);
            // PR_CLIENTNAME is added to the ignore list only when the stored event type is a
            // string that parses to ClientAppointment; a non-string or unparsable value leaves the
            // list as it is.
            EventType evtType;
            if (eventProp != null && eventProp.Value is string)
            {
                evtType = EventType.Default;
                if (Enum.TryParse(eventProp.Value.ToString(), out evtType) && evtType == EventType.ClientAppointment)
                    lIgnoreProps.Add(PropertyIDs.PR_CLIENTNAME);
            }

            // The same calendar setup as GetCalendar, so the old and new texts differ only by
            // property content.
            var calendarOld = new Ical.Net.Calendar { Method = "PUBLISH", Version = "2.0" };
            calendarOld.Method = "REQUEST";
            calendarOld.Create<Ical.Net.Event>();
            // The copy is taken before the stored properties are written into calendarOld, so the
            // second calendar starts from the still-empty event. Both texts then share the same
            // generated fields, such as the UID and the timestamp.
            IEvent tmpevt = RecurrenceParser.GetCopyOfEvent(calendarOld.Events[0]);
            
            var oldsb = SerializeProps(oldProps, lIgnoreProps, calendarOld);
            
            var calendarNew = new Ical.Net.Calendar { Method = "PUBLISH", Version = "2.0" };
            calendarNew.Method = "REQUEST";
            calendarNew.AddChild(tmpevt);

            // The start/end halves seen by the first pass must not carry over into the second.
            _startTime = _endTime = default(DateTime); _startTimeZone = _endTimeZone = null;
            // Uses _isAllDay from the new properties for both passes, since the flag is fixed in
            // the constructor.
            var newsb = SerializeProps(_properties, lIgnoreProps, calendarNew);

            // Any textual difference, including the order of the properties, counts as a needed
            // update.
            return !oldsb.Equals(newsb);
        }

        /// <summary>
        /// Applies only the table-driven setters and recurrence; reminders, UID, attachments, the
        /// midnight fix and exception messages are left out. The VTIMEZONE blocks are cleared, so a
        /// change only in the added zone definitions never alters the text, while the TZID on
        /// DTSTART and DTEND still does.
        /// </summary>
        internal string SerializeProps(IEnumerable<Property> props, List<uint> lIgnoreProps, Ical.Net.Calendar iCal)
        {
            foreach (var prop in props)
            {
                // Ignored identifiers are skipped before dispatch, so their setters never run and
                // never touch the start or end half-state.
                if (!_propertyDictionary.ContainsKey(prop.Identifier) || lIgnoreProps.Contains(prop.Identifier))
                {
                    continue;
                }
                var pe = _propertyDictionary[prop.Identifier];
                pe.Value(prop, pe.Key, iCal);
            }

            AppointmentRecurSetter(props, _isAllDay, iCal);
            // Runs after AppointmentRecurSetter, so the cleared zones include any that were added
            // before that point.
            iCal.TimeZones.Clear();
            
            var serializer = new CalendarSerializer();
            return serializer.SerializeToString(iCal);
        }

        /// <summary>
        /// Reports a reminder change in three cases: the delta or reminder time differs as text;
        /// the reminder was switched off and the new signal time equals the UTC file time of 1 Jan
        /// 4501; or it was switched on. Example: old delta 15 and new delta 30 compare "15" against
        /// "30" and give true.
        /// </summary>
        internal static bool ReminderModified(IEnumerable<Property> props, IEnumerable<Property> oldProps)
        {            
            var oldReminderSet = false;
            object oldReminderDelta = 0, oldReminderTime = 0;

            // A missing property makes FirstOrDefault return null, and .Value then throws. The
            // catch leaves the flag false, or sets a value to -1, so two missing values still
            // compare as equal text.
            try { oldReminderSet = (bool)oldProps.FirstOrDefault(p => p.Identifier.Equals(PropertyIDs.PR_REMINDERSET)).Value; }
            catch { }
            try { oldReminderDelta = oldProps.FirstOrDefault(p => p.Identifier.Equals(PropertyIDs.PR_REMINDERDELTA)).Value; }
            catch { oldReminderDelta = -1; }
            try { oldReminderTime = oldProps.FirstOrDefault(p => p.Identifier.Equals(PropertyIDs.PR_REMINDERTIME)).Value; }
            catch { oldReminderTime = -1; }

            bool reminderSet = false;
            object reminderDelta = 0, reminderSignalTime = 0, reminderTime = 0;

            try { reminderSet = (bool)props.FirstOrDefault(p => p.Identifier.Equals(PropertyIDs.PR_REMINDERSET)).Value; }
            catch { }
            try { reminderDelta = props.FirstOrDefault(p => p.Identifier.Equals(PropertyIDs.PR_REMINDERDELTA)).Value; }
            catch { reminderDelta = -1; }
            try { reminderSignalTime = props.FirstOrDefault(p => p.Identifier.Equals(PropertyIDs.PR_REMINDERSIGNALTIME)).Value; }
            catch { reminderSignalTime = -1;  }
            try { reminderTime = props.FirstOrDefault(p => p.Identifier.Equals(PropertyIDs.PR_REMINDERTIME)).Value; }
            catch { reminderTime = -1; }

            // Compared as text with the new signal time: both are ToString'd, so a stored long
            // with the same number matches.
            var signalTimeXValue = new DateTime(4501, 1, 1, 00, 0, 0).ToFileTimeUtc();

            // Values are compared through ToString, so 15 stored as an int and 15 stored as a long
            // count as equal.
            if (!reminderDelta.ToString().Equals(oldReminderDelta.ToString()) ||
                !reminderTime.ToString().Equals(oldReminderTime.ToString()))
            {
                return true;
            }

            // This case covers a reminder that was on and is now off, with the new signal time at
            // the 4501 file time.
            if (oldReminderSet && !reminderSet && reminderSignalTime.ToString().Equals(signalTimeXValue.ToString()))
            {
                return true;
            }

            // Turning a reminder on always counts as a change.
            if (!oldReminderSet)
            {
                if (reminderSet)
                    return true;
            }
            return false;
        }
        
        /// <summary>
        /// True only when the reminder stays set, the signal time changes, and the delta and
        /// reminder time stay the same as text. A missing signal time on one side reads as -1, so a
        /// signal time added or removed counts as changed.
        /// </summary>
        internal static bool ReminderSnoozed(IEnumerable<Property> props, IEnumerable<Property> oldProps)
        {            
            bool oldReminderSet = false;
            object oldReminderDelta = 0, oldSignalTime = 0, oldReminderTime = 0;

            try { oldReminderSet = (bool)oldProps.FirstOrDefault(p => p.Identifier.Equals(PropertyIDs.PR_REMINDERSET)).Value; }
            catch { }
            try { oldReminderDelta = oldProps.FirstOrDefault(p => p.Identifier.Equals(PropertyIDs.PR_REMINDERDELTA)).Value; }
            catch { oldReminderDelta = -1;  }
            try { oldSignalTime = oldProps.FirstOrDefault(p => p.Identifier.Equals(PropertyIDs.PR_REMINDERSIGNALTIME)).Value; }
            catch { oldSignalTime = -1; }
            try { oldReminderTime = oldProps.FirstOrDefault(p => p.Identifier.Equals(PropertyIDs.PR_REMINDERTIME)).Value; }
            catch { oldReminderTime = -1; }

            bool reminderSet = false;
            object reminderDelta = 0, reminderSignalTime = 0, reminderTime = 0;
            try { reminderSet = (bool)props.FirstOrDefault(p => p.Identifier.Equals(PropertyIDs.PR_REMINDERSET)).Value; }
            catch{ }
            try { reminderDelta = props.FirstOrDefault(p => p.Identifier.Equals(PropertyIDs.PR_REMINDERDELTA)).Value; }
            catch { reminderDelta = -1;}
            try { reminderSignalTime = props.FirstOrDefault(p => p.Identifier.Equals(PropertyIDs.PR_REMINDERSIGNALTIME)).Value; }
            catch { reminderSignalTime = -1; }
            try { reminderTime = props.FirstOrDefault(p => p.Identifier.Equals(PropertyIDs.PR_REMINDERTIME)).Value; }
            catch { reminderTime = -1; }

            if (!reminderSignalTime.ToString().Equals(oldSignalTime.ToString()) &&
                oldReminderDelta.ToString().Equals(reminderDelta.ToString()) &&
                oldReminderTime.ToString().Equals(reminderTime.ToString()))
            {
                if (oldReminderSet && reminderSet)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Covers the snooze case above and adds a dismiss case. If the reminder is now off but was
        /// on before, and either signal time equals the 4501 file time, the result is true. A
        /// reminder that is off on both sides is never reported.
        /// </summary>
        internal static bool ReminderSnoozedOrDismissed(IEnumerable<Property> props, IEnumerable<Property> oldProps)
        {
            bool oldReminderSet = false;
            object oldReminderDelta = 0, oldSignalTime = 0, oldReminderTime = 0;

            try { oldReminderSet = (bool)oldProps.FirstOrDefault(p => p.Identifier.Equals(PropertyIDs.PR_REMINDERSET)).Value; }
            catch { }
            try { oldReminderDelta = oldProps.FirstOrDefault(p => p.Identifier.Equals(PropertyIDs.PR_REMINDERDELTA)).Value; }
            catch { oldReminderDelta = -1; }
            try { oldSignalTime = oldProps.FirstOrDefault(p => p.Identifier.Equals(PropertyIDs.PR_REMINDERSIGNALTIME)).Value; }
            catch { oldSignalTime = -1; }
            try { oldReminderTime = oldProps.FirstOrDefault(p => p.Identifier.Equals(PropertyIDs.PR_REMINDERTIME)).Value; }
            catch { oldReminderTime = -1; }

            bool reminderSet = false;
            object reminderDelta = 0, reminderSignalTime = 0, reminderTime = 0;
            try { reminderSet = (bool)props.FirstOrDefault(p => p.Identifier.Equals(PropertyIDs.PR_REMINDERSET)).Value; }
            catch { }
            try { reminderDelta = props.FirstOrDefault(p => p.Identifier.Equals(PropertyIDs.PR_REMINDERDELTA)).Value; }
            catch { reminderDelta = -1; }
            try { reminderSignalTime = props.FirstOrDefault(p => p.Identifier.Equals(PropertyIDs.PR_REMINDERSIGNALTIME)).Value; }
            catch { reminderSignalTime = -1; }
            try { reminderTime = props.FirstOrDefault(p => p.Identifier.Equals(PropertyIDs.PR_REMINDERTIME)).Value; }
            catch { reminderTime = -1; }

            var signalTimeXValue = new DateTime(4501, 1, 1, 00, 0, 0).ToFileTimeUtc();
            
            if (!reminderSignalTime.ToString().Equals(oldSignalTime.ToString()) &&
                oldReminderDelta.ToString().Equals(reminderDelta.ToString()) &&
                oldReminderTime.ToString().Equals(reminderTime.ToString()))
            {
                if (oldReminderSet && reminderSet)
                    return true;
            }

            // Past this test at least one side is set, so the else branch means the old reminder
            // was set and the new one is not.
            if (!oldReminderSet && !reminderSet)
            {
                return false;
            }
            else if (!reminderSet)
            {
                if (reminderSignalTime.ToString().Equals(signalTimeXValue.ToString()) ||
                    oldSignalTime.ToString().Equals(signalTimeXValue.ToString()))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Splits off the main item's attachments. The other items are handled per exception
        /// message in ProcessAttachmentMessages.
        /// </summary>
        internal static void AttachmentSetter(IEnumerable<AttachmentItem> attachItems, ICalendar calendar)
        {
            var embeddedAttachments = attachItems.Where(x => x.SubAttachmentNumber == uint.MaxValue);
            AddAttachments(embeddedAttachments, calendar.Events[0]);
        }

        /// <summary>
        /// Each item is handled on its own. A failure is logged and skips only that item, and its
        /// CreateOrUpdateAttachmentWasCalled flag then stays set.
        /// </summary>
        private static void AddAttachments(IEnumerable<AttachmentItem> attachmentItems, IEvent evt)
        {
            foreach (var attachItem in attachmentItems)
            {
                try
                {
                    Ical.Net.Interfaces.DataTypes.IAttachment attachment = new Ical.Net.DataTypes.Attachment();

                    // Copied into a List so that Find can be used.
                    var attachProps = new List<Property>(attachItem.AttachmentProperties);

                    // A missing long filename makes Find return null and throw here, so that item
                    // is skipped and logged.
                    attachment.Parameters.Add("X-FILENAME", attachProps.Find(x => x.Identifier.Equals(PropertyIDs.PR_ATTACH_LONG_FILENAME_W)).Value.ToString());

                    // A URL makes the attachment a link; otherwise the file contents are embedded
                    // inline as binary data.
                    if (!string.IsNullOrEmpty(attachItem.URL))
                    {
                        attachment.Uri = new Uri(attachItem.URL);
                    }
                    else
                    {
                        attachment.Data = attachItem.ReadBinaryFromFile();                    
                    }
                    // Clears the flag that IsUpdateNeeded checks, but only after the attachment
                    // was built without error.
                    attachItem.CreateOrUpdateAttachmentWasCalled = false;
                    evt.Attachments.Add(attachment);
                }
                catch (Exception exce)
                {
                    ProductConnection.Logger.Error("Exception in Attachment setter.", exce);
                }
            }
        }       

        /// <summary>
        /// Adds a display alarm only when PR_REMINDERSET is true. Any failure, such as a missing
        /// PR_REMINDERSET or a missing delta, is swallowed. For a recurring item it adds a
        /// last-dismissed marker; otherwise it may add a snooze time.
        /// </summary>
        internal static void ApptReminderSetter(IEnumerable<Property> properties, ICalendar calendar, CalendarEvent calendarEvent)
        {
            try
            {
                // A missing property makes Find return null; .Value then throws, and the catch
                // leaves the event without an alarm.
                var reminderSetProp = properties.ToList().Find(x => x.Identifier.Equals(PropertyIDs.PR_REMINDERSET));
                var reminderSet = (bool)reminderSetProp.Value;

                //  If there reminder is not set, we don't need to do anything.
                if (!reminderSet)
                    return;

                var evt = calendar.Events[0];
                var alarm = new Ical.Net.Alarm();

                var prDeltaValue = properties.ToList().Find(x => x.Identifier.Equals(PropertyIDs.PR_REMINDERDELTA)).Value;
                int reminderMinutes = Convert.ToInt32(prDeltaValue);
                // Example: a delta of 15 gives 15 minutes, which the step below turns into a
                // trigger of -15 minutes before the start.
                var reminderTimeSpan = new TimeSpan(0, reminderMinutes, 0);

                //  The value of the PR_REMINDERDELTA property is a positive number.  Since the time
                //  represented in the iCalendar alarm must be expressed as a negative duration 
                //  we must negate the result.
                reminderTimeSpan = reminderTimeSpan.Negate();

                alarm.Trigger = new Ical.Net.DataTypes.Trigger(reminderTimeSpan);
                alarm.Action = AlarmAction.Display;
                alarm.Description = "Reminder";
                // The alarm is already added when the recurrence lookup runs. If SingleOrDefault
                // throws on a duplicated PR_APPTRECUR, the alarm stays and only the dismissed or
                // snooze data is lost.
                evt.Alarms.Add(alarm);
                //  If the event is a recurring event we need to check for a dismissed occurrence.
                var prRecurValue = properties.SingleOrDefault(p => p.Identifier == PropertyIDs.PR_APPTRECUR);
                if (prRecurValue != null)
                {
                    //  Process a dismissed reminder date.
                    long lastDismissedReminderDay = RecurUtilities.LastDismissedReminderDayUTC(properties, evt);

                    // A zero from LastDismissedReminderDayUTC means no marker is written, and
                    // control falls through to the snooze check.
                    if (lastDismissedReminderDay != 0)
                    {
                        //set iCal for dismissed recurring meeting
                        evt.Properties.Add(new Ical.Net.General.CalendarProperty("X-TRLASTDISMISSEDRECURRENCE", lastDismissedReminderDay.ToString()));
                        return;
                    }

                }
                //if dismissed but no future recurring instance, then we still need to propagate this dismissed reminder information 
                if (calendarEvent != null)
                {
                    // Stores the result on calendarEvent for its callers to read. The comparison
                    // is against the stored properties, so snoozing is found only relative to that
                    // stored state.
                    calendarEvent.ReminderSnoozed = ReminderSnoozed(properties, calendarEvent.GetAll());
                    if (calendarEvent.ReminderSnoozed)
                    {
                        // Writes the raw new signal time value as text. A missing
                        // PR_REMINDERSIGNALTIME throws here and is swallowed, after
                        // ReminderSnoozed has already been stored.
                        evt.Properties.Add(new Ical.Net.General.CalendarProperty("X-TRSNOOZEDTIME", properties.ToList().Find(x => x.Identifier.Equals(PropertyIDs.PR_REMINDERSIGNALTIME)).Value.ToString()));
                    }
                }               
            }
            catch
            {
            }
        }

        /// <summary>
        /// Used for CATEGORIES when the product family does not match. It replaces any existing
        /// value with an empty string and never reads prop.
        /// </summary>
        internal static void BlankValueSetter(Property prop, string name, ICalendar calendar)
        {
            try
            {
                var evt = calendar.Events[0];

                evt.Properties.Set(name, "");
            }
            catch
            {
            }
        }

        /// <summary>
        /// Uses Set, so a repeated identifier replaces the earlier value instead of adding a second
        /// property.
        /// </summary>
        internal static void ApptCategoriesSetter(Property prop, string name, ICalendar calendar)
        {
            try
            {
                var evt = calendar.Events[0];

                evt.Properties.Set(name, prop.Value);
            }
            catch
            {
            }
        }
        
        /// <summary>
        /// Resolves name by reflection on the event's concrete type. Description, Location and
        /// Summary set typed members; the X- names never match a member and are added as raw
        /// properties. Add appends, so a repeated identifier gives duplicate raw properties.
        /// </summary>
        internal static void SimplePropertySetter(Property prop, string name, ICalendar calendar)
        {          
            var val = prop.Value;
            var evt = calendar.Events[0];
            if (evt.GetType().GetProperty(name) != null)
            {
                evt.GetType().GetProperty(name).SetValue(evt, val, null);
            }
            else
            {
                evt.Properties.Add(new Ical.Net.General.CalendarProperty(name, val));
            }
        }

        internal static void BooleanSetter(Property prop, string name, ICalendar calendar)
        {
            // The hard cast throws for any non-bool value, and this setter has no catch, so the
            // exception reaches GetCalendar or SerializeProps.
            var val = (bool)prop.Value;
            var evt = calendar.Events[0];

            if (evt.GetType().GetProperty(name) != null)
            {
                evt.GetType().GetProperty(name).SetValue(evt, val ? "true" : "false", null);
            }
            else
            {
                evt.Properties.Add(new Ical.Net.General.CalendarProperty(name, val ? "true" : "false"));
            }
        }
        
        internal static void DateTimeSetter(Property prop, string name, ICalendar calendar)
        {       
            // FromFileTime yields local time, unlike the start and end setters, which read the
            // value as UTC.
            var val =  DateTime.FromFileTime(Convert.ToInt64(prop.Value));
            var calDateTime = new CalDateTime(val);
            var evt = calendar.Events[0];

            // No existence check: the name must be a settable member of the event type.
            evt.GetType().GetProperty(name).SetValue(evt, calDateTime, null);
        }

        /// <summary>
        /// Passes the start fields by ref so that they keep whichever half, time or zone, arrived
        /// first until the other one comes.
        /// </summary>
        internal void StartTimeSetter(Property prop, string name, ICalendar calendar)
        {
            StartEndTimeSetter(prop, name, calendar, ref _startTime, ref _startTimeZone, _isAllDay);
        }

        internal void EndTimeSetter(Property prop, string name, ICalendar calendar)
        {
            StartEndTimeSetter(prop, name, calendar, ref _endTime, ref _endTimeZone, _isAllDay);
        }

        /// <summary>
        /// Called once for the time property and once for the zone definition. Each call fills its
        /// half, and the event member is written only when both halves are present. Example: the
        /// zone arrives first, the time is still default, and nothing is written; when the UTC time
        /// follows, the converted value is written.
        /// </summary>
        internal static void StartEndTimeSetter(Property prop, string name, ICalendar calendar, 
                                                ref DateTime time, ref TimeZoneInfo tzi, bool isAllDay)
        {           
            if (prop.Identifier == PropertyIDs.PR_APPTSTARTWHOLE || 
                    prop.Identifier == PropertyIDs.PR_APPTENDWHOLE)
            {
                time = DateTime.FromFileTimeUtc(Convert.ToInt64(prop.Value));
            }

            if (prop.Identifier == PropertyIDs.PR_APPOINTMENTTIMEZONEDEFINITIONSTARTDISPLAY ||
                    prop.Identifier == PropertyIDs.PR_APPOINTMENTTIMEZONEDEFINITIONENDDISPLAY)
            {
                tzi = TimeZoneParser.ParseTimeZone((byte[])prop.Value);
            }

            // A time that is exactly default(DateTime) is treated as not yet known.
            if (time != default(DateTime) &&
                    tzi != null)
            {                
                //  Get proper time zone id.
                CalDateTime calDateTime;
               var evt = calendar.Events[0];

               // Example: 14:00 UTC in a zone at UTC+2 gives 16:00 local, which is the value
               // stored with the zone's TZID.
               var localDate = TimeZoneInfo.ConvertTimeFromUtc(time, tzi);

               // All-day values keep only the local date and carry no TZID, so no VTIMEZONE is
               // added for them.
               if (isAllDay)
               {
                   calDateTime = new CalDateTime(localDate) { HasTime = false };
               }
               else
               {
                   // A VTIMEZONE is added only if the calendar has none with this id, so start and
                   // end in the same zone add it once.
                   var timeZoneId = tzi.Id;

                   //  Add the timezone if the current collection in the calendar object doesn't already contain it.
                   if (!(calendar.TimeZones.Any(tz => tz.TzId.Equals(timeZoneId))))
                   {
                       //  Add the time zone to the iCalendar file.
                       ((Ical.Net.Calendar)calendar).AddTimeZone(timeZoneId);
                   }

                   calDateTime = new CalDateTime(localDate, timeZoneId) { HasTime = true };
               }

                // Reflection with no existence check; name must be DtStart or DtEnd.
                evt.GetType().GetProperty(name).SetValue(evt, calDateTime, null);
            }
        }

        /// <summary>
        /// Always appends, so a repeated identifier gives two properties with the same name.
        /// </summary>
        internal static void CustomPropertySetter(Property prop, string name, ICalendar calendar)
        {   
            var prop2 =new Ical.Net.General.CalendarProperty(name, prop.Value);

            var evt = calendar.Events[0];
            evt.Properties.Add(prop2);
        }
        
        /// <summary>
        /// Does nothing when PR_APPTRECUR is absent. The recurrence blob is parsed in the zone from
        /// PR_APPOINTMENTTIMEZONEDEFINITIONRECUR, or in the machine's local zone when that property
        /// is missing. SingleOrDefault throws if either property appears more than once.
        /// </summary>
        internal static void AppointmentRecurSetter(IEnumerable<Property> properties, bool isAllDay, ICalendar calendar)
        {
            var appointmentRecurProperty = properties.SingleOrDefault(p => p.Identifier.Equals(PropertyIDs.PR_APPTRECUR));

            if (appointmentRecurProperty != null)
            {
                //  Get iCal time zone.
                var tzId = TimeZoneInfo.Local.Id;
                // The recurrence zone is independent of the start and end zones handled by
                // StartEndTimeSetter.
                var tziProp = properties.SingleOrDefault(p =>
                                                         p.Identifier.Equals(PropertyIDs.PR_APPOINTMENTTIMEZONEDEFINITIONRECUR));
                if (tziProp != null)
                {
                    tzId = TimeZoneParser.ParseTimeZone((byte[]) tziProp.Value).Id;
                }

                var recurParser =
                    new RecurrenceParser((byte[]) appointmentRecurProperty.Value, tzId);
                var rec = recurParser.GetRecurrencePattern();

                var evt = calendar.Events[0];

                // Contains uses the rule's equality, so an equal rule that is already on the event
                // is not added again.
                if (!evt.RecurrenceRules.Contains(rec))
                {
                    evt.RecurrenceRules.Add(rec);
                }
                var exs = recurParser.GetExceptionDates();

                // An empty list adds no EXDATE. All-day exception dates are adjusted before use
                // because the all-day DTSTART carries no time.
                if (exs.Count > 0)
                {
                    if (isAllDay)
                    {
                        exs = recurParser.AdjustAllDayExceptionDates(exs);
                    }
                    evt.ExceptionDates.Add(exs);
                }

                // Each exception occurrence becomes a separate event in the calendar;
                // ProcessAttachmentMessages later finds them by RecurrenceId.
                var exEvents = recurParser.GetExceptionOccurrences(evt);

                foreach (var exEvent in exEvents)
                {
                    calendar.Events.Add(exEvent);
                }
            }
        }

        /// <summary>
        /// Matches each stored exception message to the exception event whose RecurrenceId, in UTC,
        /// equals the message's replace time. The message's body, RTF, attachments and attendees
        /// are copied onto that event, and a message without a matching event is deleted from
        /// calendarEvent.
        /// </summary>
        internal static void ProcessAttachmentMessages(CalendarEvent calendarEvent, ICalendar calendar,
                                                 List<AttachmentItem> attachItems)
        {
            //  Find all CalendarEvent attachment messages
           AttachmentMessage[] attachments = calendarEvent.GetAttachmentMessages();

            foreach (var attachment in attachments)
            {
                DateTime? exceptionReplaceTime = attachment.GetNamedExceptionReplaceTime();
                // Events without a RecurrenceId, including the main event, are excluded. A null
                // replace time never equals a DateTime, so such a message matches nothing and is
                // deleted.
                var events = calendar.Events
                    .Where(x => x.RecurrenceId != null && x.RecurrenceId.AsUtc.Equals(exceptionReplaceTime)).ToList();
                if (events.Any())
                {
                    // Only the first match is used.
                    var ev = events.First(); 
                    //  There should be only one for every possible value of "exceptionReplaceTime"
                    //  Fetch the values for the exception
                    var body = attachment.GetBody();
                    // Read before the null checks; each value is applied only when it is not null.
                    var rtfCompressed = attachment.GetRtfCompressed();
                    var attachmentTo = attachment.GetAttendeeProp(PropertyIDs.PR_DISPLAY_TO);
                    var attachmentCc = attachment.GetAttendeeProp(PropertyIDs.PR_DISPLAY_CC);
                    var attachmentBcc = attachment.GetAttendeeProp(PropertyIDs.PR_DISPLAY_BCC);
                    if (body != null)
                    {
                        ev.Description = body;
                    }

                    if (rtfCompressed != null)
                    {
                        // If an X-ALT-DESC already exists, only its value is replaced and its
                        // parameters are kept; otherwise a new one is added with the FMTTYPE that
                        // BodyDataSetter also uses.
                        var calProp = (Ical.Net.General.CalendarProperty)ev.Properties[AlternateDescription];

                        var prop = new Ical.Net.General.CalendarProperty(AlternateDescription,
                                                                Convert.ToBase64String(rtfCompressed));

                        if (calProp == null)
                        {
                            prop.AddParameter("FMTTYPE", "text/rtf-b64");
                            ev.Properties.Add(prop);
                        }
                        else
                        {
                            calProp.SetValue(prop.Value);
                        }
                    }
                    
                    if (attachItems != null)
                    {
                        // Exception attachments are tied to their message through
                        // SubAttachmentNumber equal to the message's attachment number.
                        var items = FindAttachmentsThatMatchAttachmentNumber(attachment.GetAttachmentNumber(), attachItems);

                        AddAttachments(items, ev);
                    }

                    // To, Cc and Bcc are parsed in that order and appended after any attendees the
                    // event already has.
                    var tmpAttendees = new List<Ical.Net.Interfaces.DataTypes.IAttendee>();

                    if (attachmentTo != null)
                    {
                        var parser = new AttendeesParser(attachmentTo);
                        tmpAttendees.AddRange(parser.Attendees);
                    }

                    if (attachmentCc != null)
                    {
                        var parser = new AttendeesParser(attachmentCc);
                        tmpAttendees.AddRange(parser.Attendees);
                    }

                    if (attachmentBcc != null)
                    {
                        var parser = new AttendeesParser(attachmentBcc);
                        tmpAttendees.AddRange(parser.Attendees);
                    }

                    foreach (var att in tmpAttendees)
                    {
                        ev.Attendees.Add(att);
                    }
                }
                else
                {                    
                    // Removes an exception message whose occurrence no longer exists in the
                    // recurrence, so it is not carried into later builds.
                    calendarEvent.DeleteAttachmentMessage(attachment);
                }
            }
        }

        /// <summary>
        /// Returns a new list, so the caller may enumerate it while AddAttachments changes the
        /// flags on its items.
        /// </summary>
        private static IList<AttachmentItem> FindAttachmentsThatMatchAttachmentNumber(uint attachmentNumber, IList<AttachmentItem> attachItems)
        {
            List<AttachmentItem> items = attachItems.Where(x => x.SubAttachmentNumber == attachmentNumber).ToList();
            return items;
        }

        /// <summary>
        /// Appends and never clears, so To, Cc and Bcc from the same property set accumulate on one
        /// event.
        /// </summary>
        internal static void AttendeesPropertySetter(Property prop, string name, ICalendar calendar)
        {          
            var attendees = new AttendeesParser(prop);
            var evt = calendar.Events[0];
            foreach (var attendee in attendees.Attendees)
            {
                evt.Attendees.Add(attendee);
            }
        }
        
        internal static void OrganizerSetter(Property prop, string name, ICalendar calendar)
        {
            var evt = calendar.Events[0];
            if (!string.IsNullOrEmpty(prop.Value as string))
            {
                evt.Organizer = new Ical.Net.DataTypes.Organizer("MAILTO:" + prop.Value);
            }
        }

        internal static void SequenceSetter(Property prop, string name, ICalendar calendar)
        {
            var evt = calendar.Events[0];
            if (prop.Value != null)
            {
                // The unboxing cast requires a boxed int; a boxed value of another numeric type
                // throws.
                evt.Sequence = (int) prop.Value;
            }
        }

        internal static void GlobalObjectIdSetter(IEnumerable<Property> properties, ICalendar calendar, bool newItem)
        {
            // If PR_GLOBALOBJECTID is absent, GlobalId receives null, and the UID comes from
            // whatever GlobalId exports for that case.
            var globalId = new GlobalId(properties.FirstOrDefault(p => p.Identifier.Equals(PropertyIDs.PR_GLOBALOBJECTID)));

            var evt = calendar.Events[0];
            // Overwrites the UID that the event was created with, so the exported UID follows the
            // item's global object id.
            evt.Uid = globalId.ExportToString();
        }

        internal static void BodyDataSetter(Property prop, string name, ICalendar calendar)
        {
            // A value that is not a byte array, including null, adds nothing.
            var val = prop.Value as byte[];
            if (val == null)
            {
                return;
            }

            var evt = calendar.Events[0];
            // The RTF bytes are stored as Base64 text and tagged with FMTTYPE text/rtf-b64, the
            // same form ProcessAttachmentMessages writes for exception events.
            var property = new Ical.Net.General.CalendarProperty(name, Convert.ToBase64String(val));
            property.AddParameter("FMTTYPE", "text/rtf-b64");
            evt.Properties.Add(property);
        }
    }
}
