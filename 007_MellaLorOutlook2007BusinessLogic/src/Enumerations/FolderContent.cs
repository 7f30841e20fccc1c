/*
 * Lists the kinds of content a child folder can be created to hold.
 */
namespace MellaLor.Outlook2007.BusinessLogic.Enumerations
{
    public enum FolderContent
    {
        Unknown,

        Calendar,
        Contacts,
        Drafts,
        Inbox,
        Journal,
        Notes,
        Tasks
    }
}
