// Stand-in replacing the Ical.Net 2.x library: Ical.Net.Event (VEVENT, RFC 5545 3.6.1).
// Written from the callers and RFC 5545. Every member reads or writes the event's content lines, so
// what the callers set is what the serializer writes. The callers also set DtStart, DtEnd, Created,
// Summary, Description and Location by reflection, by those names.
using System;
using System.Collections.Generic;
using System.Globalization;
using Ical.Net.Collections;
using Ical.Net.DataTypes;
using Ical.Net.General;
using Ical.Net.Interfaces.Components;
using Ical.Net.Interfaces.DataTypes;

namespace Ical.Net
{
    public class Event : CalendarComponent, IEvent
    {
        /// <summary>A new event gets a fresh UID and a DTSTAMP of now (both required by RFC 5545).</summary>
        public Event() : this(true)
        {
        }

        internal Event(bool withRequiredProperties) : base("VEVENT")
        {
            if (!withRequiredProperties) return;
            Properties.Add(new CalendarProperty("UID", Guid.NewGuid().ToString()));
            var now = DateTime.UtcNow;
            now = new DateTime(now.Year, now.Month, now.Day, now.Hour, now.Minute, now.Second, DateTimeKind.Utc);
            Properties.Add(new CalendarProperty("DTSTAMP", new CalDateTime(now)));
        }

        public IDateTime DtStart
        {
            get { return GetValue<IDateTime>("DTSTART"); }
            set { Properties.SetOrRemove("DTSTART", value); }
        }

        public IDateTime DtEnd
        {
            get { return GetValue<IDateTime>("DTEND"); }
            set
            {
                if (value != null) Properties.RemoveAll("DURATION");
                Properties.SetOrRemove("DTEND", value);
            }
        }

        public IDateTime Start
        {
            get { return DtStart; }
            set { DtStart = value; }
        }

        /// <summary>DTEND; without it DTSTART + DURATION, or the end of the day for an all-day
        /// event, or DTSTART (RFC 5545 3.6.1).</summary>
        public IDateTime End
        {
            get
            {
                var end = DtEnd;
                if (end != null) return end;
                var start = DtStart;
                if (start == null) return null;
                var duration = Properties["DURATION"];
                if (duration != null && duration.Value is TimeSpan)
                {
                    return CalDateTime.Shift(start, (TimeSpan)duration.Value);
                }
                return CalDateTime.Shift(start, start.HasTime ? TimeSpan.Zero : TimeSpan.FromDays(1));
            }
            set { DtEnd = value; }
        }

        public bool IsAllDay
        {
            get
            {
                var start = DtStart;
                return start != null && !start.HasTime;
            }
        }

        public string Uid
        {
            get { return GetText("UID"); }
            set { Properties.SetOrRemove("UID", value); }
        }

        public string Summary
        {
            get { return GetText("SUMMARY"); }
            set { Properties.SetOrRemove("SUMMARY", value); }
        }

        public string Description
        {
            get { return GetText("DESCRIPTION"); }
            set { Properties.SetOrRemove("DESCRIPTION", value); }
        }

        public string Location
        {
            get { return GetText("LOCATION"); }
            set { Properties.SetOrRemove("LOCATION", value); }
        }

        public IDateTime Created
        {
            get { return GetValue<IDateTime>("CREATED"); }
            set { Properties.SetOrRemove("CREATED", value); }
        }

        public IDateTime LastModified
        {
            get { return GetValue<IDateTime>("LAST-MODIFIED"); }
            set { Properties.SetOrRemove("LAST-MODIFIED", value); }
        }

        public IDateTime RecurrenceId
        {
            get { return GetValue<IDateTime>("RECURRENCE-ID"); }
            set { Properties.SetOrRemove("RECURRENCE-ID", value); }
        }

        public int Sequence
        {
            get
            {
                var line = Properties["SEQUENCE"];
                if (line == null || line.Value == null) return 0;
                if (line.Value is int) return (int)line.Value;
                int parsed;
                return int.TryParse(Convert.ToString(line.Value, CultureInfo.InvariantCulture), NumberStyles.Integer,
                    CultureInfo.InvariantCulture, out parsed) ? parsed : 0;
            }
            set { Properties.Set("SEQUENCE", value); }
        }

        public Organizer Organizer
        {
            get { return GetValue<Organizer>("ORGANIZER"); }
            set { Properties.SetOrRemove("ORGANIZER", value); }
        }

        public IList<IAttendee> Attendees
        {
            get { return new PropertyValueList<IAttendee>(Properties, "ATTENDEE"); }
        }

        public IList<IAttachment> Attachments
        {
            get { return new PropertyValueList<IAttachment>(Properties, "ATTACH"); }
        }

        public IList<Alarm> Alarms
        {
            get { return new ChildList<Alarm>(Children); }
        }

        public IList<string> Categories
        {
            get { return new TextValueList(Properties, "CATEGORIES"); }
        }

        public IList<IRecurrencePattern> RecurrenceRules
        {
            get { return new PropertyValueList<IRecurrencePattern>(Properties, "RRULE"); }
        }

        public IList<IPeriodList> ExceptionDates
        {
            get { return new PropertyValueList<IPeriodList>(Properties, "EXDATE"); }
        }
    }
}
