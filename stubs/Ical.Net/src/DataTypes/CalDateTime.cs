// Stand-in replacing the Ical.Net 2.x library: Ical.Net.DataTypes.CalDateTime, the DATE / DATE-TIME
// value of RFC 5545 3.3.4-3.3.5 (UTC, floating, or wall-clock time in a TZID).
// Written from the callers and RFC 5545.
using System;
using Ical.Net.Interfaces.DataTypes;
using Ical.Net.Serialization.iCalendar.Serializers.DataTypes;
using Ical.Net.Utility;

namespace Ical.Net.DataTypes
{
    public class CalDateTime : IDateTime
    {
        private DateTime _value;
        private readonly string _tzId;
        private readonly bool _isUtc;

        /// <summary>A UTC DateTime gives a UTC value; any other gives a floating (local) value. A
        /// value at midnight counts as a DATE (HasTime false) unless it is UTC.</summary>
        public CalDateTime(DateTime value) : this(value, null)
        {
        }

        /// <summary>With a tzId the DateTime is the wall-clock time in that zone, whatever its Kind.</summary>
        public CalDateTime(DateTime value, string tzId)
        {
            if (string.IsNullOrEmpty(tzId))
            {
                _isUtc = value.Kind == DateTimeKind.Utc;
                _value = value;
            }
            else
            {
                _tzId = tzId;
                _value = DateTime.SpecifyKind(value, DateTimeKind.Unspecified);
            }
            HasTime = _isUtc || value.TimeOfDay != TimeSpan.Zero;
        }

        public CalDateTime(int year, int month, int day, int hour, int minute, int second, string tzId)
            : this(new DateTime(year, month, day, hour, minute, second), tzId, false, true)
        {
        }

        /// <summary>A DATE value (no time of day).</summary>
        public CalDateTime(int year, int month, int day, string tzId)
            : this(new DateTime(year, month, day), tzId, false, false)
        {
        }

        internal CalDateTime(DateTime value, string tzId, bool isUtc, bool hasTime)
        {
            _isUtc = isUtc;
            _tzId = isUtc || string.IsNullOrEmpty(tzId) ? null : tzId;
            _value = isUtc
                ? DateTime.SpecifyKind(value, DateTimeKind.Utc)
                : (_tzId != null ? DateTime.SpecifyKind(value, DateTimeKind.Unspecified) : value);
            HasTime = hasTime;
        }

        /// <summary>The calendar the value was read from; its VTIMEZONEs are looked at first when
        /// the TZID is resolved.</summary>
        internal Calendar AssociatedCalendar { get; set; }

        public DateTime Value
        {
            get { return _value; }
        }

        public string TzId
        {
            get { return _tzId; }
        }

        public bool IsUniversalTime
        {
            get { return _isUtc; }
        }

        public bool HasTime { get; set; }

        public DateTime Date
        {
            get { return _value.Date; }
        }

        public int Day
        {
            get { return _value.Day; }
        }

        public TimeSpan TimeOfDay
        {
            get { return _value.TimeOfDay; }
        }

        /// <summary>UTC values as they are; TZID values through the zone (the calendar's VTIMEZONE,
        /// then the system zone); floating values as system local time.</summary>
        public DateTime AsUtc
        {
            get
            {
                if (_isUtc) return _value;
                if (_tzId != null)
                {
                    var offset = TimeZoneResolver.GetUtcOffset(_tzId, _value, AssociatedCalendar);
                    if (offset != null)
                    {
                        return DateTime.SpecifyKind(_value - offset.Value, DateTimeKind.Utc);
                    }
                }
                return TimeZoneResolver.LocalToUtc(_value);
            }
        }

        public DateTime AsSystemLocal
        {
            get { return AsUtc.ToLocalTime(); }
        }

        public int CompareTo(IDateTime other)
        {
            if (other == null) return 1;
            return AsUtc.CompareTo(other.AsUtc);
        }

        public override bool Equals(object obj)
        {
            var other = obj as CalDateTime;
            return other != null
                   && other._value.Ticks == _value.Ticks
                   && other._isUtc == _isUtc
                   && other.HasTime == HasTime
                   && string.Equals(other._tzId, _tzId, StringComparison.OrdinalIgnoreCase);
        }

        public override int GetHashCode()
        {
            return _value.Ticks.GetHashCode() ^ (_isUtc ? 1 : 0) ^ (HasTime ? 2 : 0)
                   ^ (_tzId == null ? 0 : _tzId.ToUpperInvariant().GetHashCode());
        }

        /// <summary>The RFC 5545 form of the value, followed by the TZID when there is one.</summary>
        public override string ToString()
        {
            var text = ValueFormat.FormatDateTime(this, false);
            return _tzId == null ? text : text + " " + _tzId;
        }

        /// <summary>The same kind of value moved by a span (used for DTSTART + DURATION and for
        /// recurrence instances).</summary>
        internal static CalDateTime Shift(IDateTime value, TimeSpan by)
        {
            var source = value as CalDateTime;
            var shifted = new CalDateTime(value.Value + by, value.TzId, value.IsUniversalTime, value.HasTime);
            if (source != null) shifted.AssociatedCalendar = source.AssociatedCalendar;
            return shifted;
        }
    }
}
