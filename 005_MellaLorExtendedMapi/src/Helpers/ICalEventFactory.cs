/*
 * Converts a calendar item's MAPI property set into iCalendar text, and loads iCalendar text back
 * into Ical.Net collections stamped with server response values. SerializeCalendarItem stores the
 * property set in the static _properties field, looks up cached attachments by entry id, and lets
 * a PropertyMerger build the calendar. GetDDayCalColl later reads that same field. It therefore
 * depends on SerializeCalendarItem having run first for the same item, and every instance shares
 * the value.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using Ical.Net;
using Ical.Net.Serialization.iCalendar.Serializers;
using MellaLor.ExtendedMapi.Business;
using MellaLor.ExtendedMapi.Helpers.PropertyMerge;
using Stream = System.IO.Stream;
using Ical.Net.Interfaces;
using Ical.Net.Interfaces.Components;
using MellaLor.Utilities.ElvoLix.Calendar;




namespace MellaLor.ExtendedMapi.Helpers
{
    public class ICalEventFactory
    {
        /// <summary>
        /// Cache of attachment items keyed by an entry id byte array, either the temporary id or
        /// the permanent one. Both public methods read from it.
        /// </summary>
        private AttachmentCache _attachCache;
        public ICalEventFactory(AttachmentCache attachmentCache)
        {
            _attachCache = attachmentCache;
        }

        public string SerializeCalendarItem(IEnumerable<Property> props, bool newItem, CalendarEvent calendarEvent, bool deleting = false)
        {

            List<AttachmentItem> attachmentItems = null;
            // Stored statically so that GetDDayCalColl can read the same properties after the item
            // has been sent.
            _properties = props;
            // If the id property is absent, Find returns null and the member access throws. The
            // empty catch then leaves attachmentItems null, and serialization continues without
            // attachments.
            try
            {
                // New items have no PR_ENTRYID yet, so their attachments are cached under the
                // temporary entry id.
                if (newItem)
                {
                    var tempId = _properties.ToList().Find(x => x.Identifier.Equals(PropertyIDs.PR_TEMPORARYENTRYID)).Value as byte[];
                    attachmentItems = _attachCache.Get(tempId);
                }
                else if (deleting)
                {
                    var entryId = _properties.ToList().Find(x => { return x.Identifier.Equals(PropertyIDs.PR_ENTRYID); }).Value;
                }
                else
                {
                    var entryId = _properties.ToList().Find(x => { return x.Identifier.Equals(PropertyIDs.PR_ENTRYID); }).Value as byte[];
                    attachmentItems = _attachCache.Get(entryId);
                }
            }
            catch (Exception)
            {
            }


            // attachmentItems may be null here, for example when deleting or when the lookup above
            // failed.
            PropertyMerge.PropertyMerger propertyMerger = new PropertyMerge.PropertyMerger(props, attachmentItems);

            //If this is a calDa Event that we've already grabbed an etag from, then we need to check to see if
            //an update is nessesary. Otherwise, the CalendarGuardian will check to make sure the last event sent by Outlook
            //is the last one Outlook has seen since it's previous sync. If it's not, it'll create an exception even when 
            //we don't want it to.
            if (!deleting && !newItem)
            {
                // UpdateNeeded is only ever raised here and never cleared, so a true value set
                // earlier survives.
                if (propertyMerger.IsUpdateNeeded(calendarEvent))
                {
                    calendarEvent.UpdateNeeded = true;
                }
            }
		

            
            var calendar = propertyMerger.GetCalendar(calendarEvent, newItem);

            // CalendarSerializer turns the merged calendar into the iCalendar text that the method
            // returns.
            var serializer = new CalendarSerializer();
            var serializedOutput = serializer.SerializeToString(calendar);

            return serializedOutput;
        }
       
       
        /// <summary>
        /// Shared by every instance. It holds the properties from the most recent
        /// SerializeCalendarItem call.
        /// </summary>
        static IEnumerable<Property> _properties;  

        /// <summary>
        /// Parses the iCalendar text in s and stamps each event with values from the server
        /// response. newItem decides whether server ids are assigned or cached attachment data is
        /// restored.
        /// </summary>
        public Ical.Net.Interfaces.IICalendarCollection GetDDayCalColl(string s, CalDavSendResponse response, bool newItem = false)
        {
            IICalendarCollection eventCollection;
            using (Stream stream = this.GenerateStreamFromString(s))
            {
                eventCollection = Ical.Net.Calendar.LoadFromStream(stream);
            }
            System.Collections.Generic.List<AttachmentItem> attachmentItems = null;
            foreach (IEvent component in eventCollection.SelectMany(calendar => calendar.Events))
            {
                if (newItem)
                {
                    // New events take the server-assigned Uid and X-UID, plus an X-TEMPID carrying
                    // the temporary entry id bytes found in _properties.
                    component.Uid = response.Id;
                    component.Properties.Add(new Ical.Net.General.CalendarProperty("X-UID", response.XUid));
                    

                    foreach (var p in _properties)
                    {
                        if (p.Identifier.Equals(PropertyIDs.PR_TEMPORARYENTRYID))
                        {
                            component.Properties.Add(new Ical.Net.General.CalendarProperty("X-TEMPID", p.Value as byte[]));
                        }
                    }

                }
                else
                {
                    // For existing events, a cached attachment whose URL equals an attachment's
                    // Uri string has its file bytes loaded into that attachment's Data. The cache
                    // lookup is repeated for every event.
                    var entryId = _properties.ToList().Find(x => { return x.Identifier.Equals(PropertyIDs.PR_ENTRYID); }).Value as byte[];
                    attachmentItems = _attachCache.Get(entryId);

                    if (attachmentItems != null)
                    {
                        foreach (var file in component.Attachments)
                        {
                            foreach (var attachmentItem in attachmentItems)
                            {
                                if (attachmentItem.URL != null && file.Uri != null)
                                {
                                    if (attachmentItem.URL == file.Uri.ToString())
                                    {
                                        file.Data = attachmentItem.ReadBinaryFromFile();
                                    }
                                }
                            }
                        }
                    }
                }
                // Every event's LastModified is overwritten with the response time converted to
                // UTC.
                component.LastModified = new Ical.Net.DataTypes.CalDateTime(response.LastModified.ToUniversalTime());
                // An event without an event type gets X-TREVENTTYPE set to Default. An existing
                // value is kept.
                if (!component.Properties.ContainsKey("X-TREVENTTYPE"))
                {
                    component.Properties.Add(new Ical.Net.General.CalendarProperty("X-TREVENTTYPE", "Default"));
                }
                              
            }
       
            return eventCollection;

            
        }

        public System.IO.Stream GenerateStreamFromString(System.String s)
        {
            // The writer is flushed but not disposed, because disposing it would close the stream.
            // Position is reset to 0 so LoadFromStream reads from the start.
            MemoryStream stream = new MemoryStream();
            StreamWriter writer = new StreamWriter(stream);
            writer.Write(s);
            writer.Flush();
            stream.Position = 0;
            return stream;
        }




    }
}
