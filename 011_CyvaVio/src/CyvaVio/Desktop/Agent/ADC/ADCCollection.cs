/*
 * Builds descriptors for the server collections an agent works with, each carrying a display name,
 * a URI, a collection type and a UID. The UID is always a literal backslash, the product, a dash,
 * then a fixed name for the type, so "Docs" with CardDAV gives "\Docs-contacts". The type can come
 * from the enum directly or from a string. A string is first tried as an enum name or number and
 * then as one of several lower-case or camel-case aliases. Objects can only be built through the
 * two Create methods, and their properties are read-only afterwards.
 */
using System;

using MellaLor.Utilities;

namespace CyvaVio.Desktop.Agent.ADC
{
    public class ADCCollection
    {
        /// <summary>
        /// Stored numeric values are explicit, so reordering members does not change what a parsed
        /// numeric string maps to.
        /// </summary>
        public enum ADCCollectionType
        {
            Unknown = 0,
            WebDAV = 1,
            WebDAVDelta = 2,
            CardDAV = 3,
            Calendar = 4,
            CalDav = 5,
            Recents = 6,
            CalDavMatterNames = 7,
            FileTypes = 8,
            TimeAndBilling = 9,
            CalendarEvents = 10,
            Categories = 11,
            Logging = 12
        }

        public string UID { get; private set; }
        public string DisplayName { get; private set; }
        public string Uri { get; private set; }
        public ADCCollectionType CollectionType { get; private set; }

        /// <summary>
        /// Private so that every instance goes through Create and gets a UID built the same way.
        /// </summary>
        private ADCCollection()
        {
        }

        /// <summary>
        /// Maps a type to the suffix used in the UID. WebDAV and WebDAVDelta share "folders", so
        /// both produce the same UID for a product. Unknown, and any value not listed, yields an
        /// empty suffix, giving a UID such as "\Docs-".
        /// </summary>
        private static string NameFromType(ADCCollectionType type)
        {
            switch (type)
            {
                case ADCCollectionType.WebDAV:
                case ADCCollectionType.WebDAVDelta:
                    return "folders";

                case ADCCollectionType.CardDAV:
                    return "contacts";

                case ADCCollectionType.Calendar:
                    return "calendars";

                case ADCCollectionType.CalDav:
                    return "caldav";

                case ADCCollectionType.Recents:
                    return "recents";

                case ADCCollectionType.CalDavMatterNames:
                    return "caldavmatternames";

                case ADCCollectionType.FileTypes:
                    return "supportedFileTypes";

                case ADCCollectionType.TimeAndBilling:
                    return "timeAndBilling";

                case ADCCollectionType.CalendarEvents:
                    return "calendarEvents";

                case ADCCollectionType.Categories:
                    return "categories";

                case ADCCollectionType.Logging:
                    return "logging";

                default:
                    return string.Empty;
            }
        }

        public static ADCCollection Create(string product, string path, ADCCollectionType type)
        {
            return new ADCCollection
            {
                DisplayName = product,
                UID = String.Format(@"\{0}-{1}", product, NameFromType(type)),
                CollectionType = type,
                Uri = path
            };
        }
        
        /// <summary>
        /// Accepts either an enum name such as "CalDav" or "3", or a wire alias such as
        /// "syncCalendars" or "changes". Unmatched strings log a warning and still return a
        /// collection, typed Unknown.
        /// </summary>
        public static ADCCollection Create(string product, string path, string typeString)
        {
            ADCCollectionType type;
            // Enum.TryParse without the ignore-case flag is case-sensitive, so "timeandbilling"
            // fails here and is handled by the alias switch below. A numeric string parses even
            // when no member has that value.
            if (Enum.TryParse(typeString, out type))
            {
                return new ADCCollection
                {
                    DisplayName = product,
                    UID = String.Format(@"\{0}-{1}", product, NameFromType(type)),
                    CollectionType = type,
                    Uri = path
                };
            }

            // A failed TryParse has already set type to its default, Unknown, so the default case
            // below leaves it Unknown. Some aliases differ from the UID suffix: "changes" becomes
            // WebDAVDelta, whose UID suffix is "folders", and "syncCalendars" becomes CalDav,
            // whose suffix is "caldav".
            switch (typeString)
            {
                case "folders":
                    type = ADCCollectionType.WebDAV;
                    break;

                case "changes":
                    type = ADCCollectionType.WebDAVDelta;
                    break;

                case "contacts":
                    type = ADCCollectionType.CardDAV;
                    break;

                case "calendars":
                    type = ADCCollectionType.Calendar;
                    break;

                case "recents":
                    type = ADCCollectionType.Recents;
                    break;

                case "calDavMatterNames":
                    type = ADCCollectionType.CalDavMatterNames;
                    break;

                case "syncCalendars":
                    type = ADCCollectionType.CalDav;
                    break;

                case "supportedFileTypes":
                    type = ADCCollectionType.FileTypes;
                    break;

                case "timeandbilling":
                    type = ADCCollectionType.TimeAndBilling;
                    break;

                case "calendarEvents":
                    type = ADCCollectionType.CalendarEvents;
                    break;

                case "categories":
                    type = ADCCollectionType.Categories;
                    break;

                case "logging":
                    type = ADCCollectionType.Logging;
                    break;
                default:
                    Agent.Logger.WarnFormat("Unknown Collection type typeString:{0}", typeString);
                    break;
            }
            return new ADCCollection
            {
                DisplayName = product,
                UID = String.Format(@"\{0}-{1}", product, NameFromType(type)),
                CollectionType = type,
                Uri = path
            };
        }
    }
}
