// Stand-in replacing the Ical.Net 2.x library: content lines and their parameters (Ical.Net.General).
// Written from the callers and RFC 5545 (3.1 content lines, 3.2 parameters).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Ical.Net.Interfaces.General;

namespace Ical.Net.General
{
    /// <summary>One content line of a component. Known properties hold typed values (CalDateTime,
    /// PeriodList, RecurrencePattern, Attendee, ...); text properties hold unescaped strings.</summary>
    public class CalendarProperty : ICalendarProperty
    {
        public CalendarProperty(string name, object value)
        {
            Name = name;
            Value = value;
        }

        public string Name { get; internal set; }
        public object Value { get; set; }
        public CalendarParameterList Parameters { get; } = new CalendarParameterList();

        public void AddParameter(string name, string value)
        {
            Parameters.Add(name, value);
        }

        public void SetValue(object value)
        {
            Value = value;
        }
    }

    /// <summary>A property parameter (RFC 5545 3.2). A parameter may carry several values
    /// (e.g. DELEGATED-TO="a","b"); Value is the first.</summary>
    public class CalendarParameter
    {
        public CalendarParameter(string name, string value)
        {
            Name = name;
            Values = new List<string>();
            if (value != null) Values.Add(value);
        }

        internal CalendarParameter(string name, IEnumerable<string> values)
        {
            Name = name;
            Values = new List<string>(values);
        }

        public string Name { get; private set; }

        public string Value
        {
            get { return Values.Count > 0 ? Values[0] : null; }
            set
            {
                Values.Clear();
                if (value != null) Values.Add(value);
            }
        }

        internal List<string> Values { get; private set; }
    }

    /// <summary>The parameters of a content line or of a value that carries its own (attendee,
    /// organizer, attachment). Names compare case-insensitively.</summary>
    public class CalendarParameterList : List<CalendarParameter>
    {
        public void Add(string name, string value)
        {
            Add(new CalendarParameter(name, value));
        }

        internal string Get(string name)
        {
            var p = this.FirstOrDefault(x => string.Equals(x.Name, name, StringComparison.OrdinalIgnoreCase));
            return p == null ? null : p.Value;
        }

        internal void Set(string name, string value)
        {
            RemoveAll(x => string.Equals(x.Name, name, StringComparison.OrdinalIgnoreCase));
            if (value != null) Add(name, value);
        }

        internal void Remove(string name)
        {
            RemoveAll(x => string.Equals(x.Name, name, StringComparison.OrdinalIgnoreCase));
        }
    }

    /// <summary>The ordered content lines of a component. The indexer gives the first line of that
    /// name, or null; repeated lines (ATTENDEE, EXDATE, ...) stay separate entries.</summary>
    public class CalendarPropertyList : IEnumerable<ICalendarProperty>
    {
        private readonly List<ICalendarProperty> _items = new List<ICalendarProperty>();

        public ICalendarProperty this[string name]
        {
            get { return _items.FirstOrDefault(p => Matches(p, name)); }
        }

        public bool ContainsKey(string name)
        {
            return _items.Any(p => Matches(p, name));
        }

        public void Add(ICalendarProperty property)
        {
            if (property != null) _items.Add(property);
        }

        /// <summary>Gives the first line of that name the value (dropping any further lines of the
        /// name), or adds a line when there is none.</summary>
        public void Set(string name, object value)
        {
            var first = this[name];
            if (first == null)
            {
                _items.Add(new CalendarProperty(name, value));
                return;
            }
            first.Value = value;
            _items.RemoveAll(p => !ReferenceEquals(p, first) && Matches(p, name));
        }

        internal int Count
        {
            get { return _items.Count; }
        }

        internal IEnumerable<ICalendarProperty> AllNamed(string name)
        {
            return _items.Where(p => Matches(p, name));
        }

        internal void Remove(ICalendarProperty property)
        {
            _items.Remove(property);
        }

        internal void RemoveAll(string name)
        {
            _items.RemoveAll(p => Matches(p, name));
        }

        internal void InsertBefore(ICalendarProperty existing, ICalendarProperty property)
        {
            var index = _items.IndexOf(existing);
            if (index < 0) _items.Add(property);
            else _items.Insert(index, property);
        }

        /// <summary>Sets the value of a single-valued property; null removes it.</summary>
        internal void SetOrRemove(string name, object value)
        {
            if (value == null) RemoveAll(name);
            else Set(name, value);
        }

        private static bool Matches(ICalendarProperty p, string name)
        {
            return p != null && string.Equals(p.Name, name, StringComparison.OrdinalIgnoreCase);
        }

        public IEnumerator<ICalendarProperty> GetEnumerator()
        {
            return _items.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
