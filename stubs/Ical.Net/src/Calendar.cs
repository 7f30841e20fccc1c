// Stand-in replacing the Ical.Net 2.x library: Ical.Net.Calendar and CalendarCollection.
// Written from the callers and RFC 5545 (3.4 iCalendar object, 3.6.5 VTIMEZONE).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Ical.Net.Collections;
using Ical.Net.Interfaces;
using Ical.Net.Interfaces.Components;
using Ical.Net.Serialization;
using Ical.Net.Utility;

namespace Ical.Net
{
    /// <summary>A VCALENDAR object.</summary>
    public class Calendar : CalendarComponent, ICalendar
    {
        public Calendar() : base("VCALENDAR")
        {
        }

        public string Method
        {
            get { return GetText("METHOD"); }
            set { Properties.SetOrRemove("METHOD", value); }
        }

        public string Version
        {
            get { return GetText("VERSION"); }
            set { Properties.SetOrRemove("VERSION", value); }
        }

        public IList<IEvent> Events
        {
            get { return new ChildList<IEvent>(Children); }
        }

        public IList<VTimeZone> TimeZones
        {
            get { return new ChildList<VTimeZone>(Children); }
        }

        /// <summary>Creates a component, adds it to the calendar and returns it.</summary>
        public T Create<T>() where T : CalendarComponent, new()
        {
            var component = new T();
            Children.Add(component);
            return component;
        }

        public void AddChild(ICalendarComponent child)
        {
            var component = child as CalendarComponent;
            if (component == null) throw new ArgumentException("Not a calendar component.", "child");
            Children.Add(component);
        }

        /// <summary>Adds a VTIMEZONE built from the system time zone of that id (a Windows id works
        /// on Linux and an IANA id on Windows). The rules in force this year are written as yearly
        /// STANDARD/DAYLIGHT observances.</summary>
        public VTimeZone AddTimeZone(string tzId)
        {
            var zone = TimeZoneResolver.FindSystemZone(tzId);
            if (zone == null) throw new ArgumentException("Unknown time zone: " + tzId, "tzId");
            var vtz = VTimeZone.FromSystemTimeZone(zone, tzId);
            Children.Add(vtz);
            return vtz;
        }

        /// <summary>Reads every VCALENDAR in the stream (UTF-8 unless a byte-order mark says
        /// otherwise). The stream is left open.</summary>
        public static IICalendarCollection LoadFromStream(Stream stream)
        {
            using (var reader = new StreamReader(stream, new UTF8Encoding(false), true, 4096, true))
            {
                return CalendarReader.ReadCalendars(reader);
            }
        }
    }

    public class CalendarCollection : List<ICalendar>, IICalendarCollection
    {
    }
}
