using System;
using System.Collections.Concurrent;
using System.Linq;

namespace MellaLor.Utilities
{
    /// <summary>
    /// Queue that only allows the insertion of new elements by unique key. 
    /// </summary>
    /// <typeparam name="TKey">data type of the key</typeparam>
    /// <typeparam name="TValue">data type of the value</typeparam>
    public class UniqueConcurrentQueue <TKey, TValue>
    {
        /// <summary>
        /// Keys map to their latest entry; order comes from timestamps, not insertion into the
        /// dictionary.
        /// </summary>
        private readonly ConcurrentDictionary<TKey, TimeStampedKeyValuePair> _queue = new ConcurrentDictionary<TKey,TimeStampedKeyValuePair>();
        // DateTime.Now advances in coarse steps, so entries enqueued within one step are ordered by this count.
        private long _sequence;

        public int Count
        {
            get
            {
                // The lock keeps Count, Enqueue and dequeue from interleaving with the ordered
                // scan in GetFirstItem.
                lock (_queue)
                {
                    return _queue.Count;
                }
            }
        }

        public void Enqueue(TKey key, TValue item)
        {
            lock(_queue)
            {
                // Enqueuing an existing key replaces its value and gives it a new timestamp,
                // moving it to the back of the queue.
                _queue[key] = new TimeStampedKeyValuePair(key, item) { TimeStamp = DateTime.Now, Sequence = ++_sequence };
            }
        }

        public bool TryDequeue(out TValue item)
        {
            return GetFirstItem(out item, true);
        }

        public bool TryPeek(out TValue item)
        {
            return GetFirstItem(out item, false);
        }

        private bool GetFirstItem(out TValue item, bool removeItem)
        {
            bool result;
            lock (_queue)
            {
                // Each call copies and sorts all entries, so peek and dequeue cost grows with
                // queue size; equal timestamps keep the enqueue order (Sequence).
                var pair = _queue.Values.ToList().OrderBy(x => x.TimeStamp).ThenBy(x => x.Sequence).FirstOrDefault();
                if (pair == null)
                {
                    result = false;
                    item = default(TValue);
                }
                else if (removeItem)
                {
                    TimeStampedKeyValuePair timestampedItem;
                    // Under the lock the key found by the scan is still present, so removal is
                    // expected to succeed.
                    result = _queue.TryRemove(pair.Key, out timestampedItem);
                    item = result ? timestampedItem.Value : default(TValue);
                }
                else
                {
                    result = true;
                    item = pair.Value;
                }
            }
            return result;
        }

        private class TimeStampedKeyValuePair
        {
            public TimeStampedKeyValuePair(TKey key, TValue value)
            {
                Key = key;
                Value = value;
            }
            public TValue Value { get; private set; }
            public TKey Key { get; private set; }
            public DateTime? TimeStamp { get; set; }
            public long Sequence { get; set; }
        }
    }
}
