/*
 * Describes the Receive special folder as a MAPI folder with no items of its own. Its only real
 * content is the property set from GetItemProperties. Every item, attachment, table and recurrence
 * override returns null or false, or does nothing. Child folders passed to the constructor are
 * told this folder is their parent. After that, only their count is read, and it decides
 * PR_SUBFOLDERS.
 */
using System;
using System.Collections.Generic;
using System.Text;
using MellaLor.ExtendedMapi.Helpers;

namespace MellaLor.ExtendedMapi.Business.Folders
{
    /// <summary>
    /// GetFolderTypeInternal fixes this folder's own type to Receive. The parent type given to the
    /// constructor is passed to the base and later turned into PR_PARENT_ENTRYID.
    /// </summary>
    public class RecieveFolder : MessageStoreFolder
    {
        /// <summary>
        /// Stays empty when the constructor gets no list. Only its Count is read afterwards.
        /// </summary>
        private readonly List<MessageStoreFolder> _children = new List<MessageStoreFolder>();

        public RecieveFolder(SpecialFolderType parent, PersistentNamedPropertyManager propManager, byte[] entryId,
            List<MessageStoreFolder> children = null) : base(propManager, entryId, parent)
        {
            if (children != null)
            {
                // The caller's list is kept by reference, not copied, so children the caller adds
                // to it later change the PR_SUBFOLDERS result.
                _children = children;
                // Each child gets OnParentSet with this folder. A null list leaves no child to
                // notify.
                foreach (var folder in _children)
                {
                    folder.OnParentSet(this);
                }
            }
        }

        /// <summary>
        /// Returns a fixed array in which only entryId, the reminder and parent entry IDs and the
        /// child count vary. The identifier, display name, instance key and record key all come
        /// from the enum name of SpecialFolderType.Receive; the two keys hold its UTF-8 bytes.
        /// Content and unread counts are always reported as 0.
        /// </summary>
        public override Property[] GetItemProperties(byte[] entryId)
        {
            // The same Reminder folder entry ID is used for both the offline and the online
            // reminder properties below.
            var remId = ProductConnection.FolderTypeToEntryId(SpecialFolderType.Reminder);
            return new[]
            {
                Properties.Find(PropertyIDs.PA_ITEM_IDENTIFIER)
                    .Clone(Enum.GetName(typeof (SpecialFolderType), SpecialFolderType.Receive)),
                Properties.Find(PropertyIDs.PR_INSTANCE_KEY)
                    .Clone(Encoding.UTF8.GetBytes(Enum.GetName(typeof (SpecialFolderType), SpecialFolderType.Receive))),
                Properties.Find(PropertyIDs.PR_RECORD_KEY)
                    .Clone(Encoding.UTF8.GetBytes(Enum.GetName(typeof (SpecialFolderType), SpecialFolderType.Receive))),
                Properties.Find(PropertyIDs.PR_ENTRYID).Clone(entryId),
                Properties.Find(PropertyIDs.PR_REM_OFFLINE_ENTRYID).Clone(remId),
                Properties.Find(PropertyIDs.PR_REM_ONLINE_ENTRYID).Clone(remId), Properties.Find(PropertyIDs.PR_SEARCH).Clone(1),
                Properties.Find(PropertyIDs.PR_DISPLAY_NAME)
                    .Clone(Enum.GetName(typeof (SpecialFolderType), SpecialFolderType.Receive)),
                Properties.Find(PropertyIDs.PR_CONTENT_COUNT).Clone(0),
                Properties.Find(PropertyIDs.PR_CONTENT_UNREAD).Clone(0),
                Properties.Find(PropertyIDs.PR_SELECTABLE).Clone(true),
                Properties.Find(PropertyIDs.PR_SUBFOLDERS).Clone(_children.Count > 0),
                Properties.Find(PropertyIDs.PR_STATUS).Clone(0), Properties.Find(PropertyIDs.PR_ASSOC_CONTENT_COUNT).Clone(0),
                Properties.Find(PropertyIDs.PR_ACCESS).Clone(3), Properties.Find(PropertyIDs.PR_ACCESS_LEVEL).Clone(1),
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

        /// <summary>
        /// No product properties are supplied for this folder. The table and attachment getters
        /// below likewise return null, and the attachment writers do nothing.
        /// </summary>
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
            return SpecialFolderType.Receive;
        }

        /// <summary>
        /// Item changes are not kept here: UpdateItem and CreateNewItem return null, and DeleteItem
        /// reports false.
        /// </summary>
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
    }
}
