namespace MellaLor.Outlook2007.BusinessLogic.Enumerations
{
    /// <summary>
    /// This represents the specific folders found in SOLOIST
    /// </summary>
    public enum FolderType
    {
        /// <summary>
        /// Unknown is the default value.
        /// </summary>
        Unknown,

        Root,

        Inbox,
        Calendar,
        Contacts,
        ContactsPrivate,
        Notes,
        Tasks,

        Client, //a folder which represents a client
        Matter, //a folder which represents a matter
        Recents
    }
}
