/*
 * Represents the top folder of the message store. It reports a fixed set of root properties and
 * lists its child folders as the hierarchy table. Children passed to the constructor are told this
 * folder is their parent, and both the subfolder flag and the child count are derived from that
 * list. It claims the MessageStore and None folder types, and for any other value it uses the base
 * class check. Content, attachment, recurrence and item-editing requests return null or false, or
 * do nothing.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using MellaLor.ExtendedMapi.Helpers;

namespace MellaLor.ExtendedMapi.Business.Folders {
  public class RootFolder : MessageStoreFolder {
    private readonly List<MessageStoreFolder> _children = new List<MessageStoreFolder>();

    /// <summary>
    /// Passing null leaves the default empty list, so PR_SUBFOLDERS reports false and
    /// PR_FOLDER_CHILD_COUNT reports 0.
    /// </summary>
    public RootFolder(PersistentNamedPropertyManager propManager, byte[] entryId,
                      List<MessageStoreFolder> children = null) :
      base(propManager, entryId) {
      if (children != null) {
        _children = children;
        foreach (var child in _children) {
          child.OnParentSet(this);
        }
      }
    }

    /// <summary>
    /// Lets the root answer for the store as a whole and for requests that carry no folder type;
    /// every other value goes to the base check.
    /// </summary>
    public override bool IsMine(int iType) {
      if (iType == (int) SpecialFolderType.MessageStore || iType == (int) SpecialFolderType.None) {
        return true;
      } else {
        return base.IsMine(iType);
      }
    }

    public override Property[] GetItemProperties(byte[] entryId) {
      // The parent entry ID is set to the root's own entry ID. Example: three children give
      // PR_SUBFOLDERS true and PR_FOLDER_CHILD_COUNT 3.
      return new[] {
        Properties.Find(PropertyIDs.PA_ITEM_IDENTIFIER).Clone(SpecialFolderType.Root.ToString()),
        Properties.Find(PropertyIDs.PR_ENTRYID).Clone(ProductConnection.FolderTypeToEntryId(SpecialFolderType.Root)),
        Properties.Find(PropertyIDs.PR_DISPLAY_NAME).Clone("Store Root"),
        Properties.Find(PropertyIDs.PR_DISPLAY_TYPE).Clone(DisplayTypes.DT_FOLDER),
        Properties.Find(PropertyIDs.PR_CONTENT_COUNT).Clone(0),
        Properties.Find(PropertyIDs.PR_CONTENT_UNREAD).Clone(0),
        Properties.Find(PropertyIDs.PR_SELECTABLE).Clone(true),
        Properties.Find(PropertyIDs.PR_SUBFOLDERS).Clone(_children.Count > 0),
        Properties.Find(PropertyIDs.PR_STATUS).Clone(0),
        Properties.Find(PropertyIDs.PR_ASSOC_CONTENT_COUNT).Clone(0),
        Properties.Find(PropertyIDs.PR_ACCESS).Clone(OutlookConstants.ACCESS_READ | OutlookConstants.ACCESS_MODIFY),
        Properties.Find(PropertyIDs.PR_ACCESS_LEVEL).Clone(OutlookConstants.ACCESS_MODIFY),
        Properties.Find(PropertyIDs.PR_PARENT_ENTRYID).Clone(ProductConnection.FolderTypeToEntryId(SpecialFolderType.Root)),
        Properties.Find(PropertyIDs.PR_MDB_PROVIDER).Clone(ProductConnection.GetMDBProviderID()),
        Properties.Find(PropertyIDs.PR_STORE_RECORD_KEY).Clone(ProductConnection.GetStoreRecordKey()), 
        Properties.Find(PropertyIDs.PR_STORE_SUPPORT_MASK).Clone(ProductConnection.GetStoreSupportMask()),
        Properties.Find(PropertyIDs.PR_OUTLOOKSTORETYPE_PRIVATE).Clone(0),
        Properties.Find(PropertyIDs.PR_CONTAINER_CONTENTS).Clone(1),
        Properties.Find(PropertyIDs.PR_CONTAINER_HIERARCHY).Clone(1),
        Properties.Find(PropertyIDs.PR_FOLDER_ASSOCIATED_CONTENTS).Clone(1),
        Properties.Find(PropertyIDs.PR_OBJECT_TYPE).Clone(MAPIObjectType.MAPI_FOLDER),
        Properties.Find(PropertyIDs.PR_FOLDER_TYPE).Clone(FolderType.FOLDER_ROOT),
        Properties.Find(PropertyIDs.PR_FOLDER_CHILD_COUNT).Clone(_children.Count),
        Properties.Find(PropertyIDs.PR_RECORD_KEY).Clone(
          Encoding.UTF8.GetBytes(SpecialFolderType.Root.ToString())),
        Properties.Find(PropertyIDs.PR_SEARCH_KEY).Clone(Encoding.UTF8.GetBytes(SpecialFolderType.Root.ToString()))
      };
    }

    public override List<Property> GetProductProperties() {
      return null;
    }

    public override List<List<Property>> GetItemHeirarchyTable(byte[] entryId) {
      // Returns one row per child in list order, each built from that child's own
      // GetItemProperties for its EntryId, whatever entryId is passed.
      return _children.ConvertAll<List<Property>>(x => x.GetItemProperties(x.EntryId).ToList());
    }

    /// <summary>
    /// Returns null rather than an empty list, so callers must check for null.
    /// </summary>
    public override List<List<Property>> GetItemContentTableData(byte[] entryid = null) {
      return null;
    }

    public override List<List<Property>> GetItemAttachmentTableData(byte[] entryId,
                                                                    uint subAttachmentIndex) {
      return null;
    }

    public override void CreateOrUpdateAttachmentMessage(byte[] itemId, object[,] attachProperties,
                                                         uint attachID, object[,] messageProperties) { }

    public override void CreateOrUpdateAttachment(byte[] itemId, object[,] properties, uint attachID,
                                                  string filename, uint subAttachID) { }

    public override void DeleteAttachment(byte[] itemId, uint index) { }

    public override Property[] GetAttachmentProperties(byte[] entryId, uint attachIndex) {
      return null;
    }

    public override List<Property> GetRecurrenceInstances(byte[] entryId, uint attachIndex) {
      return null;
    }

    public override List<List<Property>> GetItemRecurrenceTable(byte[] entryId) {
      return null;
    }

    protected override SpecialFolderType GetFolderTypeInternal() {
      return SpecialFolderType.Root;
    }

    /// <summary>
    /// The root cannot be edited: updates and creates return null, and deletes return false.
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

  }

}
