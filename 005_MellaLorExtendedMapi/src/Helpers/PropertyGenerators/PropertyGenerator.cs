/*
 * Base for generators that turn an iCalendar event occurrence into MAPI properties, with shared
 * helpers for building an entry ID, reading an event property as text, converting that text to a
 * property type and comparing the event with the cache.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using Ical.Net.Interfaces.Components;
using MellaLor.ExtendedMapi.Business;

namespace MellaLor.ExtendedMapi.Helpers.PropertyGenerators
{
    public abstract class PropertyGenerator
    {
        public abstract Property[] GeneratePropertyList(CalendarOccurrence occurrence,
                                                        List<uint> propsToDelete, 
                                                        PersistentNamedPropertyManager propManager,
                                                        bool getCall, byte[] folderClientId);

        public static byte[] EntryIdBuilder(IEvent _event, byte[] folderClientId)
        {
            // The event UID, as UTF-8 bytes, is passed together with the folder ID to the entry ID
            // builder.
            var guid = Encoding.UTF8.GetBytes(_event.Properties["UID"].Value.ToString());
            var entryId = EntryIdHelper.BuildEntryId_V2(ProductConnection._mapiUID, SpecialFolderType.Event, 
                                                        guid, folderClientId, false);
            return entryId;
        }

        protected string GetValue(IEvent _event, string key)
        {
            // Keys are upper-cased before the lookup; dates come back as UTC in the "s" form
            // yyyy-MM-ddTHH:mm:ss, a null or missing value as an empty string, and a lone newline
            // as the key itself.
            if(_event.Properties.ContainsKey(key.ToUpper()))
            {
                var value = _event.Properties[key.ToUpper()].Value;

                if (value is Ical.Net.DataTypes.CalDateTime)
                {
                    return ((Ical.Net.DataTypes.CalDateTime)value).AsUtc.ToString("s");
                }
                    
                if (value == null)
                {
                    return "";
                }
                if (value.ToString() == "\n")
                    return key;
                return value.ToString();
            }
            return "";
        }

        protected object ConvertToType(string value, uint type)
        {
            // The low 16 bits of a property tag hold its type, so tag 0x12340003 gives 0x0003.
            var msgType = type & 0xFFFFu;
            if (msgType == MapiDefinitions.PT_SYSTIME)
            {
                DateTime date;
                // Text that does not parse in the "s" pattern becomes the current time; parsed
                // text is taken as UTC.
                if(!DateTime.TryParseExact(value, "s", CultureInfo.InvariantCulture.DateTimeFormat, DateTimeStyles.AssumeUniversal, out date))
                {
                    date = DateTime.Now;
                    
                }
                return date.ToFileTime();
            }
            if (msgType == MapiDefinitions.PT_BINARY) { return Encoding.UTF8.GetBytes(value); }
            if (msgType == MapiDefinitions.PT_BOOLEAN) { return Boolean.Parse(value); }
            // Both 16-bit and 32-bit types parse to Int32; the Parse calls throw on text they
            // cannot read, and unmatched types return the string unchanged.
            if (msgType == MapiDefinitions.PT_I2) { return Int32.Parse(value); }
            if (msgType == MapiDefinitions.PT_LONG) { return Int32.Parse(value); }
            if (msgType == MapiDefinitions.PT_R4) { return Single.Parse(value); }
            if (msgType == MapiDefinitions.PT_DOUBLE) { return Double.Parse(value); }
            return value;

        }

        public bool IsNewer(CalendarOccurrence occurence, Cache _cache)
        {
            // With no cached entry the event counts as newer; otherwise it has to be strictly
            // later than the cached PR_WEBLASTMODIFIED file time, so equal times give false.
            if (_cache.Get(occurence.MsgEntryId) != null)
            {
                var eventLastModified = occurence.Event.LastModified.AsUtc;
                var cacheLastModified =
                    DateTime.FromFileTime((long)_cache.Get(occurence.MsgEntryId).GetProperty(PropertyIDs.PR_WEBLASTMODIFIED).Value).ToUniversalTime();
                return eventLastModified > cacheLastModified;
            }
            return true;
        }
    }

}
