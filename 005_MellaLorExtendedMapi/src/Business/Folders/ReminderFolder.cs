/*
 * Presents a read-only reminders search folder whose contents are built on demand from cached
 * items. The delegate passed to the constructor supplies the caches. GetReminderProperties walks
 * every item in them and keeps those that have both a reminder delta and a signal time other than
 * one fixed far-future date. The content table and PR_CONTENT_COUNT both come from that same scan,
 * so each request rescans all caches. Write, delete and attachment operations do nothing, or
 * return null or false.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using MellaLor.ExtendedMapi.Helpers;
using MellaLor.Utilities;


namespace MellaLor.ExtendedMapi.Business.Folders {
  public class ReminderFolder : MessageStoreFolder {
    private readonly List<MessageStoreFolder> _children = new List<MessageStoreFolder>();
    /// <summary>
    /// Invoked on every content request; each cache it yields is read by position, and each
    /// element's GetAll supplies that item's properties.
    /// </summary>
    private GetCache _GetCache;

    /// <summary>
    /// When children are supplied, they replace the default empty list and each is told that this
    /// folder is its parent; with null the list stays empty.
    /// </summary>
    public ReminderFolder(SpecialFolderType parent, PersistentNamedPropertyManager propManager, byte[] entryId,
                          GetCache getCache, List<MessageStoreFolder> children = null)
      : base(propManager, entryId, parent) {
      _GetCache = getCache;
      if (children != null) {
        _children = children;
        foreach (var child in _children) {
          child.OnParentSet(this);
        }
      }
    }

    public override Property[] GetItemProperties(byte[] entryId) {
      byte[] extendedby = new byte[] {1, 4, 0, 0, 0, 1};

      // The timestamps use the local time at each call, so creation and modification times differ
      // between requests. Record and search keys are the UTF-8 bytes of the enum name, so
      // "Reminder" gives 8 bytes.
      return new[] {
        Properties.Find(PropertyIDs.PR_ACCESS).Clone(OutlookConstants.ACCESS_READ | OutlookConstants.ACCESS_MODIFY |
                                                     OutlookConstants.ACCESS_DELETE),
        Properties.Find(PropertyIDs.PR_ACCESS_LEVEL).Clone(OutlookConstants.ACCESS_MODIFY),
        Properties.Find(PropertyIDs.PR_CONTAINER_CLASS).Clone("Outlook.Reminder"),
        Properties.Find(PropertyIDs.PR_CONTAINER_CONTENTS).Clone(1),
        Properties.Find(PropertyIDs.PR_CONTAINER_HIERARCHY).Clone(1),
        Properties.Find(PropertyIDs.PR_CONTENT_COUNT).Clone(GetReminderProperties().Count),
        Properties.Find(PropertyIDs.PR_CONTENT_UNREAD).Clone(0),
        Properties.Find(PropertyIDs.PR_DISPLAY_NAME).Clone("Reminders"),
        Properties.Find(PropertyIDs.PR_DISPLAY_TYPE).Clone(DisplayTypes.DT_FOLDER_SPECIAL),
        Properties.Find(PropertyIDs.PR_ENTRYID).Clone(entryId),
        Properties.Find(PropertyIDs.PR_EXTENDED_FOLDER_FLAGS).Clone(extendedby),
        Properties.Find(PropertyIDs.PR_FOLDER_ASSOCIATED_CONTENTS).Clone(1),
        Properties.Find(PropertyIDs.PR_FOLDER_CHILD_COUNT).Clone(0),
        Properties.Find(PropertyIDs.PR_FOLDER_TYPE).Clone(FolderType.FOLDER_SEARCH),

        Properties.Find(PropertyIDs.PR_MESSAGE_SIZE).Clone(0),
        Properties.Find(PropertyIDs.PR_LAST_MODIFICATION_TIME).Clone(DateTime.Now.ToFileTime()),
        Properties.Find(PropertyIDs.PR_CREATION_TIME).Clone(DateTime.Now.ToFileTime()),
        Properties.Find(PropertyIDs.PR_OBJECT_TYPE).Clone(MAPIObjectType.MAPI_FOLDER),

        Properties.Find(PropertyIDs.PR_PARENT_ENTRYID).Clone(ProductConnection.FolderTypeToEntryId(Parent)),
        Properties.Find(PropertyIDs.PR_RECORD_KEY).Clone(Encoding.UTF8.GetBytes(SpecialFolderType.Reminder.ToString())),
        Properties.Find(PropertyIDs.PR_SEARCH_KEY).Clone(
          Encoding.UTF8.GetBytes(SpecialFolderType.Reminder.ToString())),
        Properties.Find(PropertyIDs.PA_ITEM_IDENTIFIER).Clone(SpecialFolderType.Reminder.ToString()),
        Properties.Find(PropertyIDs.PR_STORE_SUPPORT_MASK).Clone(ProductConnection.GetStoreSupportMask()),
        Properties.Find(PropertyIDs.PR_SUBFOLDERS).Clone(false)
      };
    }

    public override List<Property> GetProductProperties() {
      return null;
    }

    /// <summary>
    /// The content rows are exactly the filtered reminder property lists from the cache scan.
    /// </summary>
    public override List<List<Property>> GetItemContentTableData(byte[] entryid = null) {
      return GetReminderProperties();
    }

    private List<List<Property>> GetReminderProperties() {
      long _reminderDelta;
      long _reminderDate;
      // Items whose signal time converts exactly to this date are left out of the folder.
      DateTime _defaultReminderDate = new DateTime(4501, 1, 1, 0, 0, 0);
      List<List<Property>> reminders = new List<List<Property>>();

      foreach (var cache in _GetCache()) {
        for (int i = 0; i < cache.Count; i++) {
          // Each row is a new list, but the Property objects in it are the cache's own.
          List<Property> properties = new List<Property>(cache.ElementAt(i).GetAll());
          try {
            try {
              // A missing property makes Find return null and .Value throw, and a non-Int64 value
              // fails the cast. Both cases land in the catch and count as -1, the same as a stored
              // value of -1.
              _reminderDelta = (Int64) properties.Find(x => x.Identifier.Equals(PropertyIDs.PR_REMINDERDELTA)).Value;
            } catch {
              _reminderDelta = -1;
            }
            try {
              _reminderDate =
                (Int64) properties.Find((p => p.Identifier.Equals(PropertyIDs.PR_REMINDERSIGNALTIME))).Value;
            } catch {
              _reminderDate = -1;
            }
            // Example: a delta of 15 with a signal time of 4501-01-01 UTC is dropped, while a
            // delta of 15 with any other signal time is kept.
            if (_reminderDelta != -1 && _reminderDate != -1 &&
                DateTime.FromFileTimeUtc(_reminderDate) != _defaultReminderDate) {
              reminders.Add(properties);
            }
          } catch (Exception ex) {
            // A failure on one item is logged and the loop moves on to the next item, so the
            // remaining reminders are still returned.
            ProductConnection.Logger.Error("Exception caught in for loop of GetReminderProperties.", ex);

          }
        }
      }
      return reminders;
    }

    public override List<List<Property>> GetItemHeirarchyTable(byte[] entryId) {
      return null;
    }

    public override List<List<Property>> GetItemAttachmentTableData(byte[] entryId,
                                                                    uint subAttachmentIndex) {
      return null;
    }

    public override Property[] GetAttachmentProperties(byte[] entryId, uint attachIndex) {
      return null;
    }

    protected override SpecialFolderType GetFolderTypeInternal() {
      return SpecialFolderType.Reminder;
    }

    /// <summary>
    /// Reminders cannot be edited through this folder: updates return null, and deletes and creates
    /// report nothing done.
    /// </summary>
    public override byte[] UpdateItem(byte[] entryId, object[,] properties) {
      return null;
    }

    public override bool DeleteItem(byte[] entryId) {
      return false;
    }

    public override byte[] CreateNewItem(byte[] parentId, List<Property> properties) {
      return null;
    }

    public override void CreateOrUpdateAttachmentMessage(byte[] itemId, object[,] attachProperties,
                                                         uint attachID, object[,] messageProperties) { }

    public override void CreateOrUpdateAttachment(byte[] itemId, object[,] properties, uint attachID,
                                                  string filename, uint subAttachID) { }

    public override void DeleteAttachment(byte[] itemId, uint index) { }

    public override List<Property> GetRecurrenceInstances(byte[] entryId, uint attachIndex) {
      return null;
    }

    public override List<List<Property>> GetItemRecurrenceTable(byte[] entryId) {
      return null;
    }
  }
}
