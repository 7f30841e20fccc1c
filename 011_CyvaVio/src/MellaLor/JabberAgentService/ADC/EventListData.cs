using System;
using System.Text.RegularExpressions;
using CyvaVio.Desktop.Agent;
using MellaLor.Utilities.ElvoLix.Calendar;

namespace MellaLor.JabberAgentService.ADC
{
    /// <summary>
    /// Represents serialized Calendar Events.
    /// </summary>
    public class EventListData
    {
        /// <summary>
        /// Constructor that parses the response body into Event objects.
        /// It is the responsibility of the caller to ensure that the <paramref name="response"/> param contains
        /// a list of serialized calendar events.
        /// </summary>
        /// <param name="response">WebServiceCallResponse that contains a list of vCalendar events.</param>
        public EventListData(WebServiceCallResponse response)
        {
            // Instantiate the concrete EventList to contain the parsed calendar events.
            Events = new EventList();

            // Singleline lets "." cross line breaks; the lazy quantifier keeps each match to a
            // single event rather than the whole body.
            var eventRegex = new Regex(@"BEGIN:VCALENDAR.*?END:VCALENDAR", RegexOptions.Singleline);

            // Any empty matches are skipped below.
            foreach (Match match in eventRegex.Matches(response.GetResponseBodyString()))
            {
                // Without this check an Event could be built from an empty string.
                if (String.IsNullOrEmpty(match.Value))
                {
                    // Skip matches that do not contain any data.
                    continue;
                }


                // Process the serialized vCalendar event and instantiate an Event object. Add the object to the collection.
                Events.Add(new MellaLor.Utilities.ElvoLix.Calendar.Event(match.Value));
            }
        }


        public EventList Events { get; set; }


    }

}
