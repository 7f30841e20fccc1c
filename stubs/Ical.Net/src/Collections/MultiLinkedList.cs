// Stand-in replacing the Ical.Net 2.x library: Ical.Net.Collections.MultiLinkedList<T>, which the callers
// fill with a collection initializer and pass on as a List<T>.
using System.Collections.Generic;

namespace Ical.Net.Collections
{
    public class MultiLinkedList<TType> : List<TType>
    {
    }
}
