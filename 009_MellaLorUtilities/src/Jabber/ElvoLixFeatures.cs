using System.Collections.Generic;

namespace MellaLor.Utilities.Jabber
{
    /// <summary>
    /// The disco features by which a room member says it serves a namespace. The channel raises
    /// AuthorityFound/AuthorityLost only for these.
    /// </summary>
    public static class ElvoLixFeatures
    {
        public const string Notification = "http://cyvavio.com/wsf/notification#authority";
        public const string Contacts = "http://cyvavio.com/wsf/contacts#authority";
        public const string Files = "http://cyvavio.com/wsf/files#authority";
        public const string SyncInfo = "http://cyvavio.com/wsf/syncinfo#authority";
        public const string Calendars = "http://cyvavio.com/wsf/calendars#authority";
        public const string CalDav = "http://cyvavio.com/wsf/caldav#authority";
        public const string TimeDav = "http://cyvavio.com/wsf/timedav#authority";
        public const string UIDisplay = "http://cyvavio.com/wsf/uidisplay#authority";

        public static readonly ICollection<string> Authorities = new HashSet<string>
        {
            Notification, Contacts, Files, SyncInfo, Calendars, CalDav, TimeDav, UIDisplay
        };
    }
}
