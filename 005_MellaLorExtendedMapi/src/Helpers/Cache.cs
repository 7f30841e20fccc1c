using System.Collections;
using System.Collections.Generic;
using System.Linq;
using MellaLor.ExtendedMapi.Business;

namespace MellaLor.ExtendedMapi.Helpers
{
    /// <summary>
    /// The events of one calendar folder, keyed by their entry ID (compared by content) and kept in
    /// the order they were first added. Thread-safe: the reminder folder reads it while the
    /// calendar folder fills it.
    /// </summary>
    public class Cache : IEnumerable<CalendarEvent>
    {
        private readonly object _lock = new object();
        private readonly Dictionary<byte[], CalendarEvent> _events = new Dictionary<byte[], CalendarEvent>(new ByteArrayComparer());
        private readonly List<byte[]> _order = new List<byte[]>();

        public int Count
        {
            get { lock (_lock) return _order.Count; }
        }

        /// <summary>Null when the ID is null or not cached.</summary>
        public CalendarEvent Get(byte[] entryId)
        {
            if (entryId == null)
                return null;
            lock (_lock)
            {
                CalendarEvent calendarEvent;
                _events.TryGetValue(entryId, out calendarEvent);
                return calendarEvent;
            }
        }

        /// <summary>Adds the event under its PR_ENTRYID, or replaces the one cached under it.</summary>
        public void AddOrReplace(CalendarEvent calendarEvent)
        {
            var entryId = calendarEvent.EntryId;
            lock (_lock)
            {
                if (!_events.ContainsKey(entryId))
                    _order.Add(entryId);
                _events[entryId] = calendarEvent;
            }
        }

        public bool Remove(byte[] entryId)
        {
            if (entryId == null)
                return false;
            lock (_lock)
            {
                if (!_events.Remove(entryId))
                    return false;
                _order.RemoveAll(id => id.SequenceEqual(entryId));
                return true;
            }
        }

        public void Clear()
        {
            lock (_lock)
            {
                _events.Clear();
                _order.Clear();
            }
        }

        /// <summary>Enumerates a snapshot, so the cache may change while the caller walks it.</summary>
        public IEnumerator<CalendarEvent> GetEnumerator()
        {
            List<CalendarEvent> snapshot;
            lock (_lock)
                snapshot = _order.Select(id => _events[id]).ToList();
            return snapshot.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
