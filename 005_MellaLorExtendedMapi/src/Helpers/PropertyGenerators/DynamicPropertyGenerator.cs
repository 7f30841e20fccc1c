/*
 * Builds the MAPI property array for one calendar occurrence from its iCalendar event, so the
 * occurrence can be shown as an appointment in an Outlook calendar folder. GeneratePropertyList
 * first creates an entry id, stores it on the occurrence and uses it for the item's id properties.
 * It then copies the fields listed in PropertyMap and adds fixed identity, body, global-id,
 * category and alarm properties. GetCategoryProps rewrites the event's Categories collection as it
 * runs, so calling it changes the event object itself.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using MellaLor.ExtendedMapi.Business;
using MellaLor.Utilities.ElvoLix.Calendar;
using Ical.Net.DataTypes;
using Ical.Net.Interfaces.DataTypes;
using MellaLor.Utilities.Helpers;

namespace MellaLor.ExtendedMapi.Helpers.PropertyGenerators
{
    /// <summary>
    /// Provider for dynamic properties
    /// </summary>
    public class DynamicPropertyGenerator : PropertyGenerator
    {
        /// <summary>
        /// Cache
        /// </summary>
        private Cache _cache;
        /// <summary>
        /// Starts empty so category lookups still work, and match nothing, when the constructor
        /// receives a null list.
        /// </summary>
        private List<CategoriesDav> _TRCategories = new List<CategoriesDav>();

        /// <summary>
        /// Initializes a new instance of the <see cref="DynamicPropertyGenerator" /> class.
        /// </summary>
        /// <param name="cache"><see cref="Cache"/></param>
        /// <param name="trCategoriesList"><see cref="CategoriesDavList"/></param>
        public DynamicPropertyGenerator(Cache cache, CategoriesDavList trCategoriesList)
        {
            _cache = cache;

            if (trCategoriesList != null)
            {
                _TRCategories = trCategoriesList.ToList();
            }
        }

        /// <summary>
        /// Keys are MAPI property ids and values are iCalendar property names. Some names appear
        /// twice, such as SUMMARY for both subject ids and LOCATION for both location ids, so one
        /// event value fills two properties.
        /// </summary>
        public readonly Dictionary<uint, string> PropertyMap = new Dictionary<uint, string>{
        { PropertyIDs.PR_INTERNET_MESSAGE_ID,        "X-UID" },
        { PropertyIDs.PR_CREATION_TIME,              "CREATED" },
        { PropertyIDs.PR_SUBJECT_W,                  "SUMMARY" },
        { PropertyIDs.PR_NORMALIZED_SUBJECT_W,       "SUMMARY" },
        { PropertyIDs.PR_APPTSTARTWHOLE,             "DTSTART" },
        { PropertyIDs.PR_APPTENDWHOLE,               "DTEND" },
        { PropertyIDs.PR_WEBLASTMODIFIED,            "LAST-MODIFIED" },
        { PropertyIDs.PR_CLIENTNAME,                 "X-TRCLIENT" },
        { PropertyIDs.PR_MATTERID,                   "X-TRMATTERID" },
        { PropertyIDs.PR_MATTERNAME,                 "X-TRMATTER" },
        { PropertyIDs.PR_EVENTTYPE,                  "X-TREVENTTYPE" },
        { PropertyIDs.PR_TREVENTID,                  "X-TREVENTID" },
        { PropertyIDs.PR_TRCALENDARID,               "X-TRCALID" },
        { PropertyIDs.PR_LOCATION,                   "LOCATION" },
        { PropertyIDs.PR_WHERE,                      "LOCATION" },
        { PropertyIDs.PR_APPOINTMENTSEQUENCE,        "SEQUENCE" },
        { PropertyIDs.PR_TRCATEGORIES,               "X-TRCATEGORIES" },
        { PropertyIDs.PR_TRCONTACTID,                "X-TRCONTACTID" },
        { PropertyIDs.PR_TRCONTACTGROUPID,           "X-TRCONTACTGROUPID" }
    };

        /// <summary>
        /// Generates the property list.
        /// </summary>
        /// <param name="occurrence"><see cref="CalendarOccurrence"/></param>
        /// <param name="propsToDelete">The props to delete.</param>
        /// <param name="propManager"><see cref="PersistentNamedPropertyManager"/></param>
        /// <param name="getCall">Passed on when generating the alarm properties.</param>
        /// <param name="folderClientId">The folder client ID to which the message will be added</param>
        /// <returns></returns>
        public override Property[] GeneratePropertyList(CalendarOccurrence occurrence, List<uint> propsToDelete, PersistentNamedPropertyManager propManager, bool getCall , byte[] folderClientId)
        {
            var propertyList = new List<Property>();
            var calendarEvent = occurrence.Event;
            var summary = calendarEvent.Summary;
            // The new entry id is stored on the occurrence before any properties are built, and
            // the same bytes are later used for both PR_ENTRYID and the long-term table entry id.
            var newEventEntryId = EntryIdBuilder(calendarEvent, folderClientId);
            occurrence.MsgEntryId = newEventEntryId;
            // The parent entry id always comes from the Calendar folder type together with the
            // given folder id.
            var parentEntryId = ProductConnection.FolderTypeAndIdToEntryId(SpecialFolderType.Calendar, folderClientId);

            // A mapped property that fails to convert, such as a missing SEQUENCE, is left out;
            // the others are kept.
            foreach (var kv in PropertyMap)
            {
                try
                {
                    // Find, GetValue, ConvertToType and Clone all run inside the try, so a failure
                    // at any step drops only this one key.
                    propertyList.Add(propManager.Find(kv.Key).Clone(ConvertToType(GetValue(calendarEvent, kv.Value), kv.Key)));
                }
                catch { }
            }

            propertyList.AddRange(new List<Property>
          {
             propManager.Find(PropertyIDs.PA_ITEM_IDENTIFIER).Clone(summary),
             propManager.Find(PropertyIDs.PR_INSTANCE_KEY).Clone(System.Text.Encoding.UTF8.GetBytes(calendarEvent.Properties["UID"]?.Value as string ?? string.Empty)),
  	         propManager.Find(PropertyIDs.PR_RECORD_KEY).Clone(System.Text.Encoding.UTF8.GetBytes(calendarEvent.Properties["UID"]?.Value as string ?? string.Empty)),
             propManager.Find(PropertyIDs.PR_DISPLAY_NAME).Clone(summary)
          });

            propertyList.Add(propManager.Find(PropertyIDs.PR_ENTRYID).Clone(newEventEntryId));
            propertyList.Add(propManager.Find(PropertyIDs.PR_LONGTERM_ENTRYID_FROM_TABLE).Clone(newEventEntryId));
            propertyList.Add(propManager.Find(PropertyIDs.PR_PARENT_ENTRYID).Clone(parentEntryId));

            // The all-day flag of the event is stored directly as the appointment subtype.
            propertyList.Add(propManager.Find(PropertyIDs.PR_APPTSUBTYPE).Clone(occurrence.Event.IsAllDay));
            propertyList.Add(propManager.Find(PropertyIDs.PR_APPOINTMENTSTATEFLAGS).Clone(0));

            if (occurrence.Event.Organizer != null)
            {
                // The regex strips everything up to and including the first colon, such as a
                // mailto: scheme prefix. A value that has no colon is kept unchanged.
                propertyList.Add(propManager.Find(PropertyIDs.PR_ORGANIZEREMAIL).Clone(Regex.Replace(occurrence.Event.Organizer.Value.ToString(), "^[^:]*:", "")));
            }

            propertyList.AddRange(GeneratorUtilities.GetBodyContent(occurrence));

            // The global object ids are only added when the event has a UID.
            if (calendarEvent.Uid != null)
            {
                var g = new GlobalId(calendarEvent.Uid);
                propertyList.Add(propManager.Find(PropertyIDs.PR_GLOBALOBJECTID).Clone(g.ID));
                propertyList.Add(propManager.Find(PropertyIDs.PR_CLEANGLOBALOBJECTID).Clone(g.CleanID));
            }

            propertyList.AddRange(GetCategoryProps(occurrence, propsToDelete, propManager));

            // Only events without recurrence rules get alarm properties from this method.
            if(!occurrence.Event.RecurrenceRules.Any())
            {
                propertyList.AddRange(GeneratorUtilities.GetAlarmProps(occurrence, propManager, getCall, null));
            }

            return propertyList.ToArray();
        }

        /// <summary>
        /// Gets the category props.
        /// </summary>
        /// <param name="occurrence"></param>
        /// <param name="propsToDelete">The props to delete.</param>
        /// <param name="propManager"><see cref="PersistentNamedPropertyManager"/></param>
        private Property[] GetCategoryProps(CalendarOccurrence occurrence, List<uint> propsToDelete, PersistentNamedPropertyManager propManager)
        {
            var propList = new List<Property>();
            string[] keyWords = null;

            // The current categories are saved and then cleared, so the rebuilt list puts the
            // names mapped from X-TRCATEGORIES first and the earlier entries after them.
            var outOfSynchCategories = occurrence.Event.Categories.ToList();
            occurrence.Event.Categories.Clear();
            // If the value cast to string fails, the exception is swallowed, and any names already
            // mapped before the failure stay in the list.
            try
            {
                var property = occurrence.Event.Properties["X-TRCATEGORIES"];
                if (property != null)
                {
                    // The ids are split on commas without trimming. For example, "a, b" yields "a"
                    // and " b", and " b" would not match an id "b".
                    foreach (var trCategory in ((string)property.Value).Split(',').ToList())
                    {
                        // Ids are compared ignoring case. An id that is not in the category list
                        // is skipped.
                        var category = _TRCategories.FirstOrDefault(x => x.Id.Equals(trCategory, StringComparison.InvariantCultureIgnoreCase));
                        if (category != null)
                        {
                            occurrence.Event.Categories.Add(category.Name);
                        }
                    }
                }
            }
            catch { }

            // The earlier categories are added back after the mapped ones, skipping any that are
            // already in the list.
            foreach (var cat in outOfSynchCategories)
            {
                if (!occurrence.Event.Categories.Contains(cat))
                {
                    occurrence.Event.Categories.Add(cat);
                }
            }

            try
            {
                // The keywords property is only added when at least one category remains;
                // otherwise an empty array is returned.
                if (occurrence.Event.Categories.Count != 0)
                {
                    keyWords = occurrence.Event.Categories.ToArray();
                    propList.Add(propManager.Find(PropertyIDs.PR_PIDNAMEKEYWORDS).Clone(keyWords));
                }
            }
            catch { }

            return propList.ToArray();
        }
    }
}
