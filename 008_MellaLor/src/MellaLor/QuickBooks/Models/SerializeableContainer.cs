/*
 * List wrapper that exposes its items as an array property, so an XML serializer can read and
 * replace them, and that Add can build up.
 */
using System.Collections;
using System.Collections.Generic;

namespace MellaLor.QuickBooks.Models
{
    public class SerializeableContainer<T> : IEnumerable<T> where T : class
    {
        private readonly List<T> _items = new List<T>();

        public void Add(T obj)
        {
            _items.Add(obj);
        }

        public T[] Items
        {
            get
            {
                // Returns a copy, so changing the returned array does not change the container.
                return _items.ToArray();
            }
            set
            {
                _items.Clear();
                _items.AddRange(value);
            }
        }

        public IEnumerator<T> GetEnumerator()
        {
            // Enumerates a snapshot, so adding items during a foreach doesn't disturb the loop.
            return new List<T>(Items).GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
