// Stand-in replacing the Ical.Net 2.x library: live list views over a component's content lines and
// sub-components (internal), so that Event.Attendees.Add(...) or Calendar.Events.Add(...) changes what
// is serialized.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Ical.Net.General;
using Ical.Net.Interfaces.General;

namespace Ical.Net.Collections
{
    /// <summary>The values of every content line with one name (ATTENDEE, ATTACH, RRULE, EXDATE, ...).</summary>
    internal sealed class PropertyValueList<T> : IList<T>
    {
        private readonly CalendarPropertyList _properties;
        private readonly string _name;

        internal PropertyValueList(CalendarPropertyList properties, string name)
        {
            _properties = properties;
            _name = name;
        }

        private List<ICalendarProperty> Lines
        {
            get { return _properties.AllNamed(_name).Where(p => p.Value is T).ToList(); }
        }

        public T this[int index]
        {
            get { return (T)Lines[index].Value; }
            set { Lines[index].Value = value; }
        }

        public int Count
        {
            get { return Lines.Count; }
        }

        public bool IsReadOnly
        {
            get { return false; }
        }

        public void Add(T item)
        {
            _properties.Add(new CalendarProperty(_name, item));
        }

        public void Clear()
        {
            foreach (var line in Lines) _properties.Remove(line);
        }

        public bool Contains(T item)
        {
            return IndexOf(item) >= 0;
        }

        public void CopyTo(T[] array, int arrayIndex)
        {
            foreach (var item in this) array[arrayIndex++] = item;
        }

        public int IndexOf(T item)
        {
            var lines = Lines;
            for (var i = 0; i < lines.Count; i++)
            {
                if (Equals(lines[i].Value, item)) return i;
            }
            return -1;
        }

        public void Insert(int index, T item)
        {
            var lines = Lines;
            var line = new CalendarProperty(_name, item);
            if (index >= lines.Count) _properties.Add(line);
            else _properties.InsertBefore(lines[index], line);
        }

        public bool Remove(T item)
        {
            var index = IndexOf(item);
            if (index < 0) return false;
            RemoveAt(index);
            return true;
        }

        public void RemoveAt(int index)
        {
            _properties.Remove(Lines[index]);
        }

        public IEnumerator<T> GetEnumerator()
        {
            return Lines.Select(p => (T)p.Value).GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    /// <summary>A flat list of the text values of every line with one name (CATEGORIES: each line may
    /// list several values). A change rewrites them as one line.</summary>
    internal sealed class TextValueList : IList<string>
    {
        private readonly CalendarPropertyList _properties;
        private readonly string _name;

        internal TextValueList(CalendarPropertyList properties, string name)
        {
            _properties = properties;
            _name = name;
        }

        private List<string> Flat()
        {
            var result = new List<string>();
            foreach (var line in _properties.AllNamed(_name))
            {
                var value = line.Value;
                if (value == null) continue;
                var text = value as string;
                if (text != null)
                {
                    result.Add(text);
                    continue;
                }
                var many = value as IEnumerable;
                if (many != null)
                {
                    foreach (var item in many)
                    {
                        if (item != null) result.Add(Convert.ToString(item, System.Globalization.CultureInfo.InvariantCulture));
                    }
                }
                else
                {
                    result.Add(Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture));
                }
            }
            return result;
        }

        private void Write(List<string> values)
        {
            _properties.RemoveAll(_name);
            if (values.Count > 0) _properties.Add(new CalendarProperty(_name, values));
        }

        public string this[int index]
        {
            get { return Flat()[index]; }
            set
            {
                var values = Flat();
                values[index] = value;
                Write(values);
            }
        }

        public int Count
        {
            get { return Flat().Count; }
        }

        public bool IsReadOnly
        {
            get { return false; }
        }

        public void Add(string item)
        {
            var values = Flat();
            values.Add(item);
            Write(values);
        }

        public void Clear()
        {
            _properties.RemoveAll(_name);
        }

        public bool Contains(string item)
        {
            return Flat().Contains(item);
        }

        public void CopyTo(string[] array, int arrayIndex)
        {
            Flat().CopyTo(array, arrayIndex);
        }

        public int IndexOf(string item)
        {
            return Flat().IndexOf(item);
        }

        public void Insert(int index, string item)
        {
            var values = Flat();
            values.Insert(index, item);
            Write(values);
        }

        public bool Remove(string item)
        {
            var values = Flat();
            var removed = values.Remove(item);
            if (removed) Write(values);
            return removed;
        }

        public void RemoveAt(int index)
        {
            var values = Flat();
            values.RemoveAt(index);
            Write(values);
        }

        public IEnumerator<string> GetEnumerator()
        {
            return Flat().GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    /// <summary>The sub-components of one kind (VEVENT, VTIMEZONE, VALARM) of a component.</summary>
    internal sealed class ChildList<T> : IList<T> where T : class
    {
        private readonly List<CalendarComponent> _children;

        internal ChildList(List<CalendarComponent> children)
        {
            _children = children;
        }

        private List<T> Items
        {
            get { return _children.OfType<T>().ToList(); }
        }

        public T this[int index]
        {
            get { return Items[index]; }
            set
            {
                var at = _children.IndexOf((CalendarComponent)(object)Items[index]);
                _children[at] = (CalendarComponent)(object)value;
            }
        }

        public int Count
        {
            get { return Items.Count; }
        }

        public bool IsReadOnly
        {
            get { return false; }
        }

        public void Add(T item)
        {
            _children.Add((CalendarComponent)(object)item);
        }

        public void Clear()
        {
            _children.RemoveAll(c => c is T);
        }

        public bool Contains(T item)
        {
            return Items.Contains(item);
        }

        public void CopyTo(T[] array, int arrayIndex)
        {
            Items.CopyTo(array, arrayIndex);
        }

        public int IndexOf(T item)
        {
            return Items.IndexOf(item);
        }

        public void Insert(int index, T item)
        {
            var items = Items;
            if (index >= items.Count) _children.Add((CalendarComponent)(object)item);
            else _children.Insert(_children.IndexOf((CalendarComponent)(object)items[index]), (CalendarComponent)(object)item);
        }

        public bool Remove(T item)
        {
            return _children.Remove((CalendarComponent)(object)item);
        }

        public void RemoveAt(int index)
        {
            _children.Remove((CalendarComponent)(object)Items[index]);
        }

        public IEnumerator<T> GetEnumerator()
        {
            return Items.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
