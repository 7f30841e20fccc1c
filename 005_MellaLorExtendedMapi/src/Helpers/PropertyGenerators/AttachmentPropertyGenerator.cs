/*
 * Builds the MAPI attachment properties of a calendar occurrence from the attachments of its
 * iCalendar event and records them as AttachmentItem objects in the shared AttachmentCache under
 * the item's entry ID. GeneratePropertyList returns only PR_HAS_ATTACH, while the per-attachment
 * properties end up in the cached items, whose content is written to GUID-named files in the
 * Outlook data folder unless the call is a get call. That work happens only when the event is
 * newer than its entry in the general Cache. The constructor empties the data folder, so files
 * from an earlier run are gone before new ones are written.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using Ical.Net.DataTypes;
using MellaLor.ExtendedMapi.Business;
using MellaLor.Utilities;
using MellaLor.Utilities.Extensions;

namespace MellaLor.ExtendedMapi.Helpers.PropertyGenerators
{
    public class AttachmentPropertyGenerator : PropertyGenerator
    {
        private readonly AttachmentCache _attachCache;
        private readonly Cache _cache;

        public AttachmentPropertyGenerator(AttachmentCache attachmentCache, Cache cache)
        {
            DeleteDataFiles();
            _attachCache = attachmentCache;
            _cache = cache;

        }

        public override Property[] GeneratePropertyList(CalendarOccurrence occurrence, List<uint> propsToDelete,
            PersistentNamedPropertyManager propManager, bool getCall, byte[] folderClientId)
        {
            // When the event is not newer than the cache, the flag follows only the attachment
            // count; otherwise it is true only if at least one property was generated.
            bool hasAttachments = occurrence.Event.Attachments.Count > 0;

            if (hasAttachments && IsNewer(occurrence, _cache))
            {
                hasAttachments = CreateAttachProperty(occurrence, getCall);
            }
            
            return new[]
                       {
                           new Property(PropertyIDs.PR_HAS_ATTACH).Clone(hasAttachments)
                       };    
        }

        private bool CreateAttachProperty(CalendarOccurrence occurrence, bool getCall)
        {
            var attachProperties = new List<Property>();
            var attachItems = _attachCache.Get(occurrence.MsgEntryId);

            // With no entry under the real entry ID, items stored under the event's X-TEMPID value
            // are registered under the entry ID too, and the same list object then sits under both
            // keys.
            if (attachItems == null)
            {
                //try to get an item from the cache.
                var tempId = (from p in occurrence.Event.Properties where p.Name.Equals("X-TEMPID") select p.Value as byte[]).FirstOrDefault();
                if (tempId!=null && _attachCache.Get(tempId) != null)
                {
                    _attachCache.AddOrUpdate(occurrence.MsgEntryId, _attachCache.Get(tempId));
                }
            }
            try
            {
                // Any exception leaves the empty list, so the method then reports no attachments.
                // uint.MaxValue is the sub-attachment number given to every item made here.
                attachProperties = GenerateAttachPropertiesAndAddToCache(occurrence, occurrence.MsgEntryId, getCall, uint.MaxValue);
            }
            catch (Exception ex)
            {
                var message = ex.Message;
            }

            return attachProperties.Count > 0;
        }

        private List<Property> GenerateAttachPropertiesAndAddToCache(CalendarOccurrence occurrence, byte[] msgEntryId, bool getCall, uint subAttachmentNumber)
        {
            var attProperties = new List<Property>();
            // Making sure a list exists lets new items be added straight into the cached list
            // object.
            if (!_attachCache.ContainsKey(msgEntryId))
            {
                _attachCache.AddOrUpdate(msgEntryId, new List<AttachmentItem>());
            }

            var cachedAttachments = _attachCache.Get(msgEntryId);

            foreach (var attachment in occurrence.Event.Attachments)
            {

                // The first X-FILENAME parameter gives the file name. Without one, the name is empty.
                var fileNameParam = attachment.Parameters.FirstOrDefault(p => p.Name == "X-FILENAME");
                var fileName = fileNameParam != null ? fileNameParam.Value : "";
                // For "report.pdf" the extension is ".pdf", and the fresh path is the data folder
                // joined with a new GUID plus ".pdf".
                var ext = Path.GetExtension(fileName) ?? "";
                var uri = attachment.Uri != null ? attachment.Uri.ToString() : "";
                var guidPathFileName = Path.Combine(FolderLocations.OutlookDataFolder(), Guid.NewGuid()+ ext);
                
                // && binds tighter than ||, so an item matches by the same sub-attachment number
                // and file name, or by an equal non-empty URL.
                var attachItem = cachedAttachments.FirstOrDefault(a => a.SubAttachmentNumber == subAttachmentNumber && a.FileName == fileName || (a.URL == uri && !string.IsNullOrEmpty(uri)));

                //This is a non-cached attachment property list
                if (attachItem == null)
                {
                    // Unmatched attachments get the next number from the cache counter and join
                    // the cached list.
                    attachItem = new AttachmentItem
                        {
                            SubAttachmentNumber = subAttachmentNumber,
                            AttachmentNumber = _attachCache.GetNextAttachmentNumber()
                        };
                    cachedAttachments.Add(attachItem);
                }
                
                attachItem.FileName = fileName;
                attachItem.URL = uri;
                // A get call keeps an existing GUID path and writes no data; other calls always
                // switch to a fresh path and write the event's bytes there.
                if (!getCall || string.IsNullOrEmpty(attachItem.GuidPathFileName))
                    attachItem.GuidPathFileName = guidPathFileName;
                // Extension has to be set before GetAttachmentProperties, because DisplayName
                // reads it.
                attachItem.Extension = ext;
                attachItem.LastModifiedProp = new Property(PropertyIDs.PR_LAST_MODIFICATION_TIME).Clone(GetLastModifiedDate(occurrence));

                var attachProps = GetAttachmentProperties(attachItem);
                if (!getCall)
                {
                    var content = attachment.Data;

                    if (content != null)
                        attachItem.WriteContentToFile(attachItem.GuidPathFileName, content);
                }
                
                // Storing the props and then calling SetValuesFromProps re-derives the item's name
                // and extension fields from them.
                attachItem.AttachmentProperties = attachProps.ToArray();
                attachItem.SetValuesFromProps();
                attProperties.AddRange(attachProps);
            }
            return attProperties;
        }

        private List<Property> GetAttachmentProperties(AttachmentItem attachment)
        {
            // Eight properties per attachment, in this order; the short file name comes from
            // GetShortPath, which may create an empty file in the data folder.
            var props = new List<Property>()
                            {
                                new Property(PropertyIDs.PR_ATTACH_NUM).Clone(attachment.AttachmentNumber),
                                new Property(PropertyIDs.PR_ATTACH_METHOD).Clone(1),
                                new Property(PropertyIDs.PR_ATTACH_LONG_PATHNAME).Clone(attachment.GuidPathFileName),
                                new Property(PropertyIDs.PR_RENDERING_POSITION).Clone(-1),
                                  new Property(PropertyIDs.PR_ATTACH_LONG_FILENAME_W).Clone(attachment.FileName),
                                 new Property(PropertyIDs.PR_ATTACH_FILENAME_W).Clone(GetShortPath(attachment.FileName)),
                                 new Property(PropertyIDs.PR_DISPLAY_NAME).Clone(attachment.DisplayName),
                                   new Property(PropertyIDs.PR_ATTACH_EXTENSION).Clone(attachment.Extension),
                            };
            return props;
        }

        /// <summary>
        /// Returns the event's LAST-MODIFIED as a file time. ToFileTime converts local time back to
        /// UTC, so the ToLocalTime step does not change the instant. A missing LAST-MODIFIED or
        /// text that does not parse falls back to now.
        /// </summary>
        private long GetLastModifiedDate(CalendarOccurrence occurrence)
        {
            DateTime lastModifiedDate;
            if (occurrence.Event.LastModified == null)
                return DateTime.Now.ToFileTime();
            var result = occurrence.Event.LastModified.AsUtc;
            // The "s" pattern has no fractional seconds, so this round trip drops them.
            var date = result.ToString("s");
            if (!DateTime.TryParseExact(date, "s", CultureInfo.InvariantCulture.DateTimeFormat, DateTimeStyles.None, out lastModifiedDate))
            {
                lastModifiedDate = DateTime.Now;
            }
            else
            {
                lastModifiedDate = lastModifiedDate.ToLocalTime();
            }
            return lastModifiedDate.ToFileTime();
        }

        /// <summary>
        /// Win32 call that writes the short form of an existing path into the buffer; the path has
        /// to exist for it to resolve.
        /// </summary>
        [DllImport("Kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        static extern int GetShortPathName(
        [MarshalAs(UnmanagedType.LPWStr)]
            string path,
        [MarshalAs(UnmanagedType.LPWStr)]
            StringBuilder shortPath,
        int shortPathLength
        );

        private static string GetShortPath(string filename)
        {
            // A name not found as given is looked for in the data folder, and an empty file is
            // created there when needed so the short-name call has a file to resolve.
            if (!File.Exists(filename))
            {
                filename = Path.Combine(FolderLocations.OutlookDataFolder(), Path.GetFileName(filename));
                try
                {
                    if (!File.Exists(filename))
                        File.Create(filename).Close();
                }
                catch {}
            }
            // The buffer holds 255 characters; only the last path segment of the result is
            // returned.
            var strSb = new StringBuilder(255);
            // Get the short form of the path.
            try { GetShortPathName(filename, strSb, 255); }
            catch (Exception) { return Path.GetFileName(filename); } // no kernel32 (Mono): the long name

            return Path.GetFileName(strSb.ToString());
        }

        public void DeleteDataFiles()
        {
            try
            {
                // Every file and, recursively, every subdirectory of the data folder is deleted;
                // the first failure ends the sweep and is ignored.
                Array.ForEach(Directory.GetFiles(FolderLocations.OutlookDataFolder()), File.Delete);
                string[] dirs = Directory.GetDirectories(FolderLocations.OutlookDataFolder());
                foreach (string t in dirs)
                {
                    Directory.Delete(t, true);
                }
            }
            catch { }
        }
    }
}
