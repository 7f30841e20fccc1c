/*
 * Converts paths between a server form that starts with UID and a client form that starts with
 * DisplayName or LocalDisplayName, for one mapper of the given Types kind. ToResourcePath
 * normalizes separators to backslashes and then replaces the leading name with UID. The
 * ToClientPath overloads replace a leading UID with a display name, and one of them joins the
 * result under a local root.
 */
using System;
using MellaLor.Utilities.Services;
using MellaLor.Utilities.Extensions;
using System.IO;

namespace MellaLor.Utilities.ElvoLix.ResourceMapping
{
    [Serializable]
    public class ResourceMapper
    {
        public enum Types
        {
            None = 0,
            Folders = 1,
            FoldersDelta = 2,
            Contacts = 3,
            Calendars = 4,
            CalDav = 5,
            CalDavMatterNames = 6,
            Recents = 7,
            FileTypes = 8,
            TimeAndBilling = 9,
            CalendarEvents = 10,
            Categories = 11,
            // The collection names the agent uses for the same mapper types.
            WebDAV = Folders,
            WebDAVDelta = FoldersDelta,
            CardDAV = Contacts,
            Calendar = Calendars
        }

        public string DisplayName { get; set; }
        public string LocalDisplayName { get; set; }
        public string UID { get; set; }
        public Types Type { get; set; }
        public PaProductFamily ProductFamily { get; set; } 

        public string ToResourcePath(string clientPath)
        {
            // Forward slashes become backslashes, for example "/Docs/a.txt" becomes "Docs\a.txt",
            // so that a leading display name can be matched.
            clientPath = clientPath.Replace("/", "\\").TrimStart("\\");

            // StartsWith here is case-sensitive and culture-sensitive. A path that matches neither
            // name goes to the LocalDisplayName branch.
            return clientPath.StartsWith(DisplayName) 
                       ? clientPath.ReplaceStart(DisplayName, UID) 
                       : clientPath.ReplaceStart(LocalDisplayName, UID);
        }

        public string ToClientPath(string resourcePath, string rootPath)
        {
            // Path.Combine joins the mapped relative path under rootPath.
            string path = Path.Combine(rootPath, ToClientPath(resourcePath));
            return path;
        }

        public string ToClientPath(string resourcePath)
        {
            return resourcePath.StartsWith(DisplayName)
                       ? resourcePath.ReplaceStart(UID, DisplayName)
                       : resourcePath.ReplaceStart(UID, LocalDisplayName);
        }
    }
}
