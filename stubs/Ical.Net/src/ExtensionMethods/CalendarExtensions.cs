// Stand-in replacing the Ical.Net 2.x library: the Ical.Net.ExtensionMethods namespace, which a caller
// imports without using any member of it. It holds only this internal helper of the reader.
using System.Collections.Generic;

namespace Ical.Net.ExtensionMethods
{
    internal static class CalendarExtensions
    {
        internal static void AddAll<T>(this ICollection<T> target, IEnumerable<T> items)
        {
            foreach (var item in items) target.Add(item);
        }
    }
}
