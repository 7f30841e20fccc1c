// Stand-in replacing the jabber-net library, which is not served. Written from the calls this
// repository makes: only the members it uses.
using System;
using System.Collections;
using System.Collections.Generic;

namespace bedrock.collections
{
    /// <summary>
    /// A map kept sorted by key (strings in ordinal order); enumerates DictionaryEntry items.
    /// </summary>
    public class Tree : IEnumerable
    {
        private readonly SortedDictionary<object, object> _map = new SortedDictionary<object, object>(new KeyComparer());

        public object this[object key]
        {
            get
            {
                object value;
                return _map.TryGetValue(key, out value) ? value : null;
            }
            set { _map[key] = value; }
        }

        public IEnumerator GetEnumerator()
        {
            foreach (KeyValuePair<object, object> pair in _map)
                yield return new DictionaryEntry(pair.Key, pair.Value);
        }

        private sealed class KeyComparer : IComparer<object>
        {
            public int Compare(object x, object y)
            {
                var sx = x as string;
                var sy = y as string;
                if (sx != null && sy != null)
                    return string.CompareOrdinal(sx, sy);
                return Comparer.Default.Compare(x, y);
            }
        }
    }
}
