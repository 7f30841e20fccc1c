/*
 * Loads a fixed list of localized message entries through ResourceMessagesManager and returns
 * their titles by key. GetResources has to run before any lookup can find text, because the stored
 * list starts empty.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MellaLor.Utilities.ElvoLix.Resources;
using MellaLor.Utilities.ElvoLix.Resources.Exception;

namespace MellaLor.ExtendedMapi.Helpers
{
    public class ResourceStrings
    {
        private List<ResourceMessageItem> _resourceMessages = new List<ResourceMessageItem>();

        private static readonly List<string> keys = new List<string>
        {
"DAV.Calendar.Error.FCDeadlineModify",
"DAV.Calendar.Error.FCDeadlineDelete",
"DAV.Calendar.Error.CreateNotAllowed",
"DAV.Calendar.Error.ReAddNotAllowed",
"DAV.Calendar.Error.NoSubject",
"DAV.Calendar.Error.InvalidAttachment",
"DAV.Calendar.Error.NullFolderObject",
"DAV.Calendar.Error.NullPropertiesObject",
"DAV.Calendar.Error.OfflineCreate",
"DAV.Calendar.Error.OfflineModify",
"DAV.Calendar.Error.OfflineDelete",
"DAV.Calendar.Error.GeneralCreate",
"DAV.Calendar.Error.DownloadAttachment",
"DAV.Calendar.Error.PermissionCreate",
"DAV.Calendar.Error.PermissionModify",
"DAV.Calendar.Error.PermissionDelete",
"DAV.Calendar.Error.GetCallFail4Times",
"DAV.Calendar.Error.NoMatterSelectedText",
"DAV.Calendar.Error.NoMatterSelectedCaption",
"DAV.Calendar.Store.StoreName",
"DAV.Calendar.Store.CalendarName2007",
"DAV.Calendar.Store.CalendarName20102013",
"DAV.Calendar.Event.SentRepresentingName",
"DAV.Calendar.Error.TaskEventSave",
"DAV.Calendar.Error.TaskEventDelete",
        "DAV.Calendar.Error.RestartOutlook"
        };
       

        /// <summary>
        /// The stored list is replaced only when the load returns entries, so an empty result keeps
        /// the current list. A ResourcesNotFoundException is logged, and any other exception goes
        /// to the caller.
        /// </summary>
        public void GetResources()
        {
            try
            {
                var definitions = ResourceMessagesManager.Instance().GetResources(keys, true).ToList();
                if (definitions.Any())
                {
                    _resourceMessages = definitions;
                }
            }
            catch (ResourcesNotFoundException e)
            {
                ProductConnection.Logger.Error("Error getting strings.", e);
            }
            
        }

        public string GetResourceByKey(string key)
        {
            if (_resourceMessages == null) throw new NullReferenceException("Resources are null");

            // Keys are compared by lowercasing both sides. SingleOrDefault throws if two loaded
            // entries share a key that differs only in case, and a null key throws.
            var item = _resourceMessages.SingleOrDefault(r => r.Key.ToLower().Equals(key.ToLower()));
            // A missing entry, a null title and an empty title all return "", so callers cannot
            // tell an unknown key from a blank one.
            if (item == null || item.Title == null || item.Title == "")
            {
                return "";
            }

            return item.Title;
        }
    }
}
