using System;
using System.Collections.Generic;
using System.Text;
using MellaLor.ExtendedMapi.Helpers;

namespace MellaLor.ExtendedMapi.Business.Folders
{
    /// <summary>
    /// The store's "Deleted Items" folder. Deleted events go straight to the server, so this folder
    /// always shows empty and refuses every write.
    /// </summary>
    public class TrashFolder : MessageStoreFolder
    {
        private readonly List<MessageStoreFolder> _children = new List<MessageStoreFolder>();

        public TrashFolder(SpecialFolderType parent, PersistentNamedPropertyManager propManager, byte[] entryId,
            List<MessageStoreFolder> children = null) : base(propManager, entryId, parent)
        {
            if (children != null)
            {
                _children = children;
                foreach (var folder in _children)
                {
                    folder.OnParentSet(this);
                }
            }
        }

        /// <summary>
        /// The identifier and the keys come from the enum name, like the other fixed folders.
        /// </summary>
        public override Property[] GetItemProperties(byte[] entryId)
        {
            var trashName = Enum.GetName(typeof (SpecialFolderType), SpecialFolderType.Trash);
            return new[]
            {
                Properties.Find(PropertyIDs.PA_ITEM_IDENTIFIER).Clone(trashName),
                Properties.Find(PropertyIDs.PR_INSTANCE_KEY).Clone(Encoding.UTF8.GetBytes(trashName)),
                Properties.Find(PropertyIDs.PR_RECORD_KEY).Clone(Encoding.UTF8.GetBytes(trashName)),
                Properties.Find(PropertyIDs.PR_ENTRYID).Clone(entryId),
                Properties.Find(PropertyIDs.PR_DISPLAY_NAME).Clone("Deleted Items"),
                Properties.Find(PropertyIDs.PR_CONTENT_COUNT).Clone(0),
                Properties.Find(PropertyIDs.PR_CONTENT_UNREAD).Clone(0),
                Properties.Find(PropertyIDs.PR_SELECTABLE).Clone(true),
                Properties.Find(PropertyIDs.PR_SUBFOLDERS).Clone(_children.Count > 0),
                Properties.Find(PropertyIDs.PR_FOLDER_CHILD_COUNT).Clone(_children.Count),
                Properties.Find(PropertyIDs.PR_STATUS).Clone(0),
                Properties.Find(PropertyIDs.PR_ASSOC_CONTENT_COUNT).Clone(0),
                Properties.Find(PropertyIDs.PR_ACCESS).Clone(OutlookConstants.ACCESS_READ),
                Properties.Find(PropertyIDs.PR_ACCESS_LEVEL).Clone(0),
                Properties.Find(PropertyIDs.PR_CONTAINER_CLASS).Clone("IPF.Note"),
                Properties.Find(PropertyIDs.PR_DEPTH).Clone(0),
                Properties.Find(PropertyIDs.PR_DISPLAY_TYPE).Clone(DisplayTypes.DT_FOLDER),
                Properties.Find(PropertyIDs.PR_EXTENDED_FOLDER_FLAGS).Clone(EXTENDED_FOLDER_FLAGS),
                Properties.Find(PropertyIDs.PR_PARENT_ENTRYID).Clone(ProductConnection.FolderTypeToEntryId(Parent)),
                Properties.Find(PropertyIDs.PR_OUTLOOKSTORETYPE_PRIVATE).Clone(0),
                Properties.Find(PropertyIDs.PR_CONTAINER_CONTENTS).Clone(1),
                Properties.Find(PropertyIDs.PR_CONTAINER_HIERARCHY).Clone(1),
                Properties.Find(PropertyIDs.PR_FOLDER_ASSOCIATED_CONTENTS).Clone(1),
                Properties.Find(PropertyIDs.PR_OBJECT_TYPE).Clone(MAPIObjectType.MAPI_FOLDER),
                Properties.Find(PropertyIDs.PR_FOLDER_TYPE).Clone(FolderType.FOLDER_GENERIC)
            };
        }

        public override List<Property> GetProductProperties()
        {
            return null;
        }

        public override List<List<Property>> GetItemHeirarchyTable(byte[] entryId)
        {
            return null;
        }

        public override List<List<Property>> GetItemContentTableData(byte[] entryid = null)
        {
            return null;
        }

        public override List<List<Property>> GetItemAttachmentTableData(byte[] entryId, uint subAttachmentIndex)
        {
            return null;
        }

        public override Property[] GetAttachmentProperties(byte[] entryId, uint attachIndex)
        {
            return null;
        }

        public override List<Property> GetRecurrenceInstances(byte[] entryId, uint attachIndex)
        {
            return null;
        }

        public override List<List<Property>> GetItemRecurrenceTable(byte[] entryId)
        {
            return null;
        }

        protected override SpecialFolderType GetFolderTypeInternal()
        {
            return SpecialFolderType.Trash;
        }

        public override byte[] UpdateItem(byte[] entryId, object[,] properties)
        {
            return null;
        }

        public override bool DeleteItem(byte[] entryId)
        {
            return false;
        }

        public override byte[] CreateNewItem(byte[] parentId, List<Property> properties)
        {
            return null;
        }

        public override void CreateOrUpdateAttachmentMessage(byte[] itemId, object[,] attachProperties,
            uint attachID, object[,] messageProperties)
        {
        }

        public override void CreateOrUpdateAttachment(byte[] itemId, object[,] properties, uint attachID,
            string filename, uint subAttachID)
        {
        }

        public override void DeleteAttachment(byte[] itemId, uint index)
        {
        }
    }
}
