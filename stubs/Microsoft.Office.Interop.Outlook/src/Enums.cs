// Stand-in for Outlook's object model (Microsoft.Office.Interop.Outlook; Outlook is not rebuilt): the
// enumerations the add-in uses, with Outlook's values.
namespace Microsoft.Office.Interop.Outlook
{
    public enum OlItemType
    {
        olMailItem = 0,
        olAppointmentItem = 1,
        olContactItem = 2,
        olTaskItem = 3,
        olJournalItem = 4,
        olNoteItem = 5,
        olPostItem = 6,
        olDistributionListItem = 7
    }

    public enum OlDefaultFolders
    {
        olFolderDeletedItems = 3,
        olFolderOutbox = 4,
        olFolderSentMail = 5,
        olFolderInbox = 6,
        olFolderCalendar = 9,
        olFolderContacts = 10,
        olFolderJournal = 11,
        olFolderNotes = 12,
        olFolderTasks = 13,
        olFolderDrafts = 16
    }

    public enum OlUserPropertyType
    {
        olOutlookInternal = 0,
        olText = 1,
        olNumber = 3,
        olDateTime = 5,
        olYesNo = 6,
        olDuration = 7,
        olKeywords = 11,
        olPercent = 12,
        olCurrency = 14,
        olFormula = 18,
        olCombination = 19,
        olInteger = 20,
        olEnumeration = 21,
        olSmartFrom = 22
    }

    public enum OlSaveAsType
    {
        olTXT = 0,
        olMSG = 3,
        olVCard = 6,
        olMSGUnicode = 9
    }

    public enum OlStoreType
    {
        olStoreUnicode = 1,
        olStoreANSI = 2,
        olStoreDefault = 3
    }

    public enum OlInspectorClose
    {
        olSave = 0,
        olDiscard = 1,
        olPromptForSave = 2
    }

    public delegate void ItemsEvents_ItemAddEventHandler(object Item);

    public delegate void ItemsEvents_ItemChangeEventHandler(object Item);

    public delegate void ItemsEvents_ItemRemoveEventHandler();

    public delegate void ExplorerEvents_10_FolderSwitchEventHandler();

    public delegate void ExplorerEvents_10_SelectionChangeEventHandler();

    public delegate void ApplicationEvents_11_ItemSendEventHandler(object Item, ref bool Cancel);
}
