/*
 * Turns parsed iCalendar collections into CalendarEvent objects. Events are first grouped by Uid
 * into a series plus its exception occurrences, then each group passes through a fixed chain of
 * property generators and object aggregators. The generators share one named-property manager and,
 * per group, one list of property tags to delete. A group whose conversion throws is logged and
 * left out of the result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Ical.Net.Interfaces.Components;
using Ical.Net.Interfaces;
using Ical.Net.Interfaces.General;
using Ical.Net.Utility;
using MellaLor.ExtendedMapi.Business;
using MellaLor.ExtendedMapi.Helpers.ObjectAggregators;
using MellaLor.ExtendedMapi.Helpers.PropertyGenerators;
using MellaLor.Utilities.ElvoLix.Resources;
using Property = MellaLor.ExtendedMapi.Helpers.Property;
using MellaLor.Utilities.ElvoLix.Calendar;

namespace MellaLor.ExtendedMapi.Helpers
{
    public class CalendarEventFactory
    {
        /// <summary>
        /// Generators run in the order they are added, so an event's combined property list follows
        /// the constructor's order.
        /// </summary>
        private readonly List<PropertyGenerator> _generators = new List<PropertyGenerator>();
        private readonly List<ObjectAggregator> _aggregators = new List<ObjectAggregator>();

        /// <summary>
        /// Created once per factory and passed to every generator call, so its state is shared
        /// across all events this instance builds.
        /// </summary>
        private readonly PersistentNamedPropertyManager _persistentNamedPropertyManager;

        private readonly FolderProps _folderProps;

        public AttachmentCache AttachCache { get; set; }

        public CalendarEventFactory(AttachmentCache attachCache, Cache _cache, FolderProps folderProps, CategoriesDavList _trCategoriesList = null)
        {
            AttachCache = attachCache;
            _folderProps = folderProps;
            _persistentNamedPropertyManager = new PersistentNamedPropertyManager();

            _generators.Add(new DynamicPropertyGenerator(_cache, _trCategoriesList));
            // Drops as many leading characters as the fixed prefix string has, then trims
            // whitespace.
            _generators.Add(new StaticPropertyGenerator(folderProps.CurrentProduct.DisplayName.Remove(0, "Example Company".Length).Trim()));
            _generators.Add(new AttachmentPropertyGenerator(attachCache, _cache));
            _generators.Add(new MessageFlagsGenerator());
            _generators.Add(new RecurrenceGenerator());
            _generators.Add(new AttendeesPropertyGenerator());
            _generators.Add(new ProductPropertyGenerator(folderProps));

            _aggregators.Add(new RecurrenceExceptionAggregator(attachCache, _cache));
        }

        public CalendarEvent[] CreateCalendarEvent(IICalendarCollection calendars, bool getCall)
        {
            // Keyed by Uid; each value holds one main event plus the occurrences that share its
            // Uid.
            Dictionary<string, CalendarOccurrence> calendarEvents = new Dictionary<string, CalendarOccurrence>();
            foreach (ICalendar cal in calendars)
            {
                foreach (IEvent e in cal.Events)
                {
                    if (!calendarEvents.ContainsKey(e.Uid))
                    {
                        calendarEvents.Add(e.Uid, new CalendarOccurrence(e, null));
                    }
                    else
                    {
                        // A later event with no RecurrenceId is taken as the series. If the held
                        // entry has a RecurrenceId, it was an exception seen first, so the series
                        // replaces it, keeps its gathered exceptions and adds it as one more. For
                        // example, exceptions A, then B, then series S give S with exceptions [B,
                        // A]. If the held entry also lacks a RecurrenceId, the replacement is
                        // dropped and the first entry stays.
                        if (e.RecurrenceId == null)     // This allows us to determine that the e is the series and that the 'other' events are exceptions...
                        {
                            var existingEvent = calendarEvents[e.Uid];
                            var replacementEvent = new CalendarOccurrence(e, existingEvent.ExceptionOccurrences.ToArray());   // We may have this if 'out of order'...
                            if (existingEvent.Event.RecurrenceId != null)   // The 'existing' might be in the list out of order; we move it as an exception...
                            {
                                replacementEvent.Add(new CalendarOccurrence(existingEvent.Event, new CalendarOccurrence[0]));
                                calendarEvents[e.Uid] = replacementEvent;
                            }
                        }
                        else
                        {
                            // Attaches to whatever entry holds the Uid, even an exception still
                            // waiting for its series.
                            calendarEvents[e.Uid].Add(new CalendarOccurrence(e, null));
                        }
                    }
                }
            }

            List<CalendarEvent> calendarEventCollection = new List<CalendarEvent>();
            foreach (var occurrence in calendarEvents)
            {
                try
                {
                    List<uint> propsToDelete = new List<uint>();
                    // Every generator gets the same propsToDelete list, so all deletion tags
                    // collect in one list, and their property lists are concatenated in generator
                    // order.
                    List<Property> propertyList = _generators.Select(f => f.GeneratePropertyList(occurrence.Value, propsToDelete, _persistentNamedPropertyManager, getCall, Encoding.UTF8.GetBytes(_folderProps.ID))).Aggregate(new List<Property>(), (a, p) =>
                    {
                        a.AddRange(p);
                        return a;
                    });

                    calendarEventCollection.Add(new CalendarEvent(propertyList, propsToDelete, _aggregators.Select(agg => agg.GenerateObjectList(occurrence.Value, getCall)).Aggregate(new List<AttachmentMessage>(), (a, p) =>
                    {
                        // Null results from an aggregator are skipped.
                        if (p != null)
                            a.AddRange(p);
                        return a;
                    })));
                }
                catch (Exception x)
                {
                    var calendar = new Ical.Net.Calendar
                    {
                        Method = "PUBLISH",
                        Version = "2.0"
                    };
                    // Only the group's main Event is serialized for the log, not its exceptions.
                    // The loop then continues, so the returned array has no entry for this Uid.
                    calendar.Events.Add(occurrence.Value.Event);
                    string problemText = new Ical.Net.Serialization.iCalendar.Serializers.CalendarSerializer().SerializeToString(calendar);
                    ProductConnection.Logger.Error("Exception generated building Calendar Event.", x);
                    ProductConnection.Logger.Error(problemText);
                }
            }

            return calendarEventCollection.ToArray();
        }
    }
}
