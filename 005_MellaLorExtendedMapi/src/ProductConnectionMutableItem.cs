using System.Collections.Generic;
using System.Runtime.InteropServices;
using MellaLor.ExtendedMapi.Business.Folders;
using MellaLor.ExtendedMapi.Helpers;

namespace MellaLor.ExtendedMapi
{
  public partial class ProductConnection
  {
    #region Implementation of IProductConnection

    /// <summary>
    /// Returns null when the parent folder is unknown or refuses the item; otherwise notifies item
    /// creation, the parent's contents table and the reminder folder's contents table.
    /// </summary>
    public byte[] CreateNewItem(byte[] parentId, object[,] properties)
    {
      List<Property> propertyList = properties.FromMAPIPropertyArray(Properties);

      int folderType = EntryIdHelper.GetIdType(parentId);
      MessageStoreFolder parentFolder = GetFolderByEntryId(folderType, parentId);
      if (parentFolder == null)
        return (null);

      byte[] newItemId = parentFolder.CreateNewItem(parentId, propertyList);
      if (newItemId == null)
          return (null);

      notificationSink.ItemChanged(newItemId, NotificationType.ItemCreated, TableNotificationType.None);
      notificationSink.ItemChanged(parentFolder.EntryId, NotificationType.TableModified, TableNotificationType.ContentsTable);

      byte[] entryID = FolderTypeToEntryId(SpecialFolderType.Reminder);
      Logger.Info("TEMP: In ProductConnection.CreateNewItem() before reminder notify.");
      if (entryID != null)
      {
          notificationSink.ItemChanged(entryID, NotificationType.TableModified, TableNotificationType.ContentsTable);
      }
      Logger.Info("TEMP: In ProductConnection.CreateNewItem() called notificationSink itemchanged on reminder table.");
      return (newItemId);
    }

      public byte[] UpdateItem(byte[] itemId, object[,] properties)
    {
      // folders cannot be updated
      int folderType = EntryIdHelper.GetIdType(itemId);
      // Types 0 and 3 are folder IDs; they are refused here.
      if ((folderType == (int)SpecialFolderType.None) || (folderType == (int)SpecialFolderType.Root))
        return null;

      MessageStoreFolder folder = GetFolderByEntryId(folderType, itemId);
      if (folder == null)
        return (null);
      byte[] newEntryId = folder.UpdateItem(itemId, properties);
      if (newEntryId != null)
      {
          // The notification uses the original item ID, not the one the folder returned.
          notificationSink.ItemChanged(itemId, NotificationType.ItemChanged, TableNotificationType.None);
          if (folder.EntryId != null)
          {
              notificationSink.ItemChanged(folder.EntryId, NotificationType.TableModified, TableNotificationType.ContentsTable);
          }
      }
      return (newEntryId);
    }

    public bool DeleteItem(byte[] itemId)
    {
      int folderType = EntryIdHelper.GetIdType(itemId);
      if ((folderType == (int)SpecialFolderType.None) || (folderType == (int)SpecialFolderType.Root))
        return false;

      MessageStoreFolder folder = GetFolderByEntryId(folderType, itemId);
      if (folder == null)
        return (false);
      bool success = folder.DeleteItem(itemId);
      if (success == true)
      {
           notificationSink.ItemChanged(itemId, NotificationType.ItemDeleted, TableNotificationType.None);
           if (folder.EntryId != null)
           {
               notificationSink.ItemChanged(folder.EntryId, NotificationType.TableModified, TableNotificationType.ContentsTable);
           }

           // Deleting an item can change the reminder view, so its contents table is refreshed as
           // well.
           byte[] entryID = FolderTypeToEntryId(SpecialFolderType.Reminder);
           if (entryID != null)
           {
                notificationSink.ItemChanged(entryID, NotificationType.TableModified, TableNotificationType.ContentsTable);
           }
      }
     return (success);
    }

    public void CreateOrUpdateAttachmentMessage(byte[] itemId, object[,] attachProperties, uint attachID, object[,] messageProperties, uint subAttachID)
    {
      int folderType = EntryIdHelper.GetIdType(itemId);
      MessageStoreFolder folder = GetFolderByEntryId(folderType, itemId);
      if (folder == null)
        return;
      folder.CreateOrUpdateAttachmentMessage(itemId, attachProperties, attachID, messageProperties);
      // The attachments-table notification goes to the folder's entry ID, not the item's.
      notificationSink.ItemChanged(folder.EntryId, NotificationType.TableModified, TableNotificationType.AttachmentsTable);
    }

    public void CreateOrUpdateAttachment(byte[] itemId, object[,] properties, uint attachID, string filename, uint subAttachID)
    {
      int folderType = EntryIdHelper.GetIdType(itemId);
      MessageStoreFolder folder = GetFolderByEntryId(folderType, itemId);
      if (folder == null)
        return;
      folder.CreateOrUpdateAttachment(itemId, properties, attachID, filename, subAttachID);
      notificationSink.ItemChanged(folder.EntryId, NotificationType.TableModified, TableNotificationType.AttachmentsTable);
    }

    public void DeleteAttachment(byte[] itemId, uint index, uint subAttachID)
    {
      int folderType = EntryIdHelper.GetIdType(itemId);
      MessageStoreFolder folder = GetFolderByEntryId(folderType, itemId);
      if (folder == null)
        return;
      folder.DeleteAttachment(itemId, index);
      notificationSink.ItemChanged(folder.EntryId, NotificationType.TableModified, TableNotificationType.AttachmentsTable);
    }

    #endregion

      public uint GetNextAttachmentIndex()
      {
          // Throws if no calendar folders have been built yet, since AttachCache is only created
          // in CreateCalendarFolders.
          return AttachCache.GetNextAttachmentNumber();
      }

      public object[,] GetAttachmentProperties(byte[] entryId, uint attachIndex, uint subAttachIndex)
      {
          int folderType = EntryIdHelper.GetIdType(entryId);
          MessageStoreFolder folder = GetFolderByEntryId(folderType, entryId);
          if (folder == null)
              return (null);

          var props = folder.GetAttachmentProperties(entryId, attachIndex);
          if (props == null)
              return (null);
          return props.ToMAPIPropertyArray(CommonItemProperties);
      }
  }
}
