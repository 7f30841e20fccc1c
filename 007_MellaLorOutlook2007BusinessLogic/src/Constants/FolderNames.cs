/*
 * Holds the fixed names matched against Outlook folders. These are a root name for each of two
 * products, with online and offline variants, plus the child folder names used under a root. The
 * plain and online root names are equal, and the offline ones add " (Offline)".
 */
namespace MellaLor.Outlook2007.BusinessLogic.Constants
{
    public static class FolderNames
    {
        public const string SLWRootFolderNameOnline = "Firm Central";
        public const string SLWRootFolderName = "Firm Central";
        public const string SLWRootFolderNameOffline = "Firm Central (Offline)";

        public const string OrionRootFolderNameOnline = "Concourse";
        public const string OrionRootFolderName = "Concourse";
        public const string OrionRootFolderNameOffline = "Concourse (Offline)";

        public const string CalendarFolderName = "Calendar";
        public const string ContactsFolderName = "Contacts - Public";
        public const string PrivateContactsFolderName = "Contacts - Private";
        public const string NotesFolderName = "Notes";
        public const string TasksFolderName = "Tasks";
    }
}
