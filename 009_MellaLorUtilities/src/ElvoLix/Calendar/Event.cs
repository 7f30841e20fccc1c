using System;
using System.Collections.Generic;

namespace MellaLor.Utilities.ElvoLix.Calendar
{
    /// <summary>
    /// One calendar event as the service serialized it.
    /// </summary>
    public class Event
    {
        public Event(string text)
        {
            Text = text;
        }

        public string Text { get; private set; }
    }

    public class EventList : List<Event>
    {
    }
}
