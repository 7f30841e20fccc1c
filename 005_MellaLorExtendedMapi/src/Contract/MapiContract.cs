using System.Runtime.InteropServices;

namespace MellaLor.ExtendedMapi
{
    /// <summary>
    /// The kind of object an entry ID names; the number is written big-endian at bytes 24-27 of
    /// every entry ID (EntryIdHelper). An empty ID reads as None, which the root folder takes.
    /// </summary>
    [ComVisible(true)]
    public enum SpecialFolderType
    {
        None = 0,
        MessageStore = 1,
        IpmRoot = 2,
        Root = 3,
        Receive = 4,
        Search = 5,
        Trash = 6,
        FreeBusy = 7,
        Reminder = 8,
        Calendar = 33,
        Event = 64
    }

    [ComVisible(true)]
    public enum NotificationType
    {
        None = 0,
        ItemCreated,
        ItemChanged,
        ItemDeleted,
        TableModified
    }

    [ComVisible(true)]
    public enum TableNotificationType
    {
        None = 0,
        HeirarchyTable,
        ContentsTable,
        AttachmentsTable
    }

    /// <summary>A folder of the store as the native provider sees it: its type and its entry ID.</summary>
    [ComVisible(true)]
    public interface ISpecialFolder
    {
        SpecialFolderType GetFolderType();
        byte[] GetID();
    }

    /// <summary>Implemented by the native provider; told of every change of an item or a table.</summary>
    [ComVisible(true)]
    public interface INotificationSink
    {
        void ItemChanged(byte[] itemId, NotificationType type, TableNotificationType tableType);
    }

    /// <summary>Maps named properties (name or number plus property-set GUID) to property IDs and back.</summary>
    [ComVisible(true)]
    public interface INamedPropertyManager
    {
        uint[] GetIdsForNames(object[,] namesGuids, bool createIfMissing);
        object[,] GetNamesForIds(uint[] ids, byte[] guid);
    }

    /// <summary>
    /// Writes to the store. Property arrays are object[n,3]: [i,0] the tag (uint), [i,1] the value.
    /// </summary>
    [ComVisible(true)]
    public interface IProductConnection
    {
        byte[] CreateNewItem(byte[] parentId, object[,] properties);
        byte[] UpdateItem(byte[] itemId, object[,] properties);
        bool DeleteItem(byte[] itemId);
        void CreateOrUpdateAttachmentMessage(byte[] itemId, object[,] attachProperties, uint attachID, object[,] messageProperties, uint subAttachID);
        void CreateOrUpdateAttachment(byte[] itemId, object[,] properties, uint attachID, string filename, uint subAttachID);
        void DeleteAttachment(byte[] itemId, uint index, uint subAttachID);
    }

    /// <summary>
    /// Everything the native provider asks the store. Tables are object[rows,columns,3].
    /// </summary>
    [ComVisible(true)]
    public interface IProductConnectionEx : IProductConnection
    {
        object[,] GetItemProperties(byte[] entryId);
        object[,,] GetItemHeirarchyTable(byte[] entryId);
        object[,,] GetItemContentsTable(byte[] entryId);
        object[,,] GetItemAttachmentTable(byte[] entryId, uint attachIndex);
        object[,,] GetItemRecurrenceTable(byte[] entryId, uint attachIndex);
        object[,,] GetItemRecipientsTable(byte[] entryId);
        object[,] GetAttachmentProperties(byte[] entryId, uint attachIndex, uint subAttachIndex);
        object[,] GetRecurrenceInstances(byte[] entryId, uint attachIndex);
        object[,] GetDefaultMessageProperties(byte[] entryId);
        ISpecialFolder GetSpecialFolderID(SpecialFolderType type);
        ISpecialFolder[] GetAllSpecialFolderIDs();
        INamedPropertyManager GetPropertyManager();
        uint GetNextAttachmentIndex();
        void GetErrorInfo(uint errorCode, out string errorMessage, out string errorComponent, out uint componentContext);
        byte[] CreateTemporaryEntryID();
        int RegisterNotificationSink(INotificationSink sink);
        void UnregisterNotificationSink(int connectionID);
    }

    /// <summary>The class the native provider creates through COM (ProgId MellaLor.ExtendedMapi.ProductLoader).</summary>
    [ComVisible(true)]
    public interface IProductLoader
    {
        IProductConnectionEx OpenProductEx(string productName, byte[] mapiUID, byte[] storeEntryID, byte[] recordKey, byte[] MDBProviderID, ulong storeSupportMask);
    }
}
