/*
 * Presents a FreeBusy special folder to MAPI as an empty, read-only container. Its only state is
 * the child folder list. The constructor adopts that list and tells each child who its parent is,
 * and GetItemProperties reads the list when it reports whether subfolders exist. All other reads
 * return null, and all writes do nothing or report failure.
 */
using MellaLor.ExtendedMapi.Helpers;
using System;
using System.Collections.Generic;
using System.Text;

namespace MellaLor.ExtendedMapi.Business.Folders
{
    internal class FreeBusyFolder : MessageStoreFolder
    {
        /// <summary>
        /// Starts as an empty list so _children.Count works when no children are passed; a supplied
        /// list replaces it by reference, not by copy, so later changes to the caller's list show
        /// up in PR_SUBFOLDERS.
        /// </summary>
        private readonly List<MessageStoreFolder> _children = new List<MessageStoreFolder>();

        public FreeBusyFolder(SpecialFolderType parent, PersistentNamedPropertyManager propManager, byte[] entryId, List<MessageStoreFolder> children = null)
            : base(propManager, entryId, parent)
        {
            if (children != null)
            {
                _children = children;
                foreach (var child in _children)
                {
                    // Parent wiring happens only in this branch; with a null argument no child is
                    // told about this folder.
                    child.OnParentSet(this);
                }
            }
        }

        /// <summary>
        /// The folder uses its own FreeBusy name for its identifier, instance key and record key.
        /// </summary>
        public override Property[] GetItemProperties(byte[] entryId)
        {
            // Enum.GetName returns the member's name, so the identifier is the text of
            // SpecialFolderType.FreeBusy, and the two keys below are its UTF-8 bytes, one byte per
            // ASCII character.
            var receiveName = Enum.GetName(typeof(SpecialFolderType), SpecialFolderType.FreeBusy);
            // The array size must equal the highest index plus one: every slot from 0 to 23 is
            // filled, so adding a property means growing this array too.
            var prop = new Property[24];
            prop[0] = Properties.Find(PropertyIDs.PA_ITEM_IDENTIFIER).Clone(receiveName);
            prop[1] = Properties.Find(PropertyIDs.PR_INSTANCE_KEY).Clone(Encoding.UTF8.GetBytes(receiveName));
            prop[2] = Properties.Find(PropertyIDs.PR_RECORD_KEY).Clone(Encoding.UTF8.GetBytes(receiveName));
            // The entry id echoes the caller's argument rather than a value stored on the folder.
            prop[3] = Properties.Find(PropertyIDs.PR_ENTRYID).Clone(entryId);
            prop[4] = Properties.Find(PropertyIDs.PR_DISPLAY_NAME).Clone("Freebusy Data");
            // Content and unread counts stay at zero, which matches GetItemContentTableData
            // returning no rows.
            prop[5] = Properties.Find(PropertyIDs.PR_CONTENT_COUNT).Clone(0);
            prop[6] = Properties.Find(PropertyIDs.PR_CONTENT_UNREAD).Clone(0);
            prop[7] = Properties.Find(PropertyIDs.PR_SELECTABLE).Clone(true);
            // This is the only property that depends on state: it is true once at least one child
            // was supplied.
            prop[8] = Properties.Find(PropertyIDs.PR_SUBFOLDERS).Clone(_children.Count > 0);
            prop[9] = Properties.Find(PropertyIDs.PR_STATUS).Clone(0);
            prop[10] = Properties.Find(PropertyIDs.PR_ASSOC_CONTENT_COUNT).Clone(0);
            prop[11] = Properties.Find(PropertyIDs.PR_ACCESS).Clone(3);
            prop[12] = Properties.Find(PropertyIDs.PR_ACCESS_LEVEL).Clone(1);
            prop[13] = Properties.Find(PropertyIDs.PR_CONTAINER_CLASS).Clone("IPF.Note");
            prop[14] = Properties.Find(PropertyIDs.PR_DEPTH).Clone(0);
            prop[15] = Properties.Find(PropertyIDs.PR_DISPLAY_TYPE).Clone(DisplayTypes.DT_FOLDER);
            prop[16] = Properties.Find(PropertyIDs.PR_EXTENDED_FOLDER_FLAGS).Clone(EXTENDED_FOLDER_FLAGS);
            // The parent entry id comes from the Parent folder type through FolderTypeToEntryId,
            // not from a stored id.
            prop[17] = Properties.Find(PropertyIDs.PR_PARENT_ENTRYID).Clone(ProductConnection.FolderTypeToEntryId(Parent));
            prop[18] = Properties.Find(PropertyIDs.PR_OUTLOOKSTORETYPE_PRIVATE).Clone(0);
            prop[19] = Properties.Find(PropertyIDs.PR_CONTAINER_CONTENTS).Clone(1);
            prop[20] = Properties.Find(PropertyIDs.PR_CONTAINER_HIERARCHY).Clone(1);
            prop[21] = Properties.Find(PropertyIDs.PR_FOLDER_ASSOCIATED_CONTENTS).Clone(1);
            prop[22] = Properties.Find(PropertyIDs.PR_OBJECT_TYPE).Clone(MAPIObjectType.MAPI_FOLDER);
            prop[23] = Properties.Find(PropertyIDs.PR_FOLDER_TYPE).Clone(FolderType.FOLDER_GENERIC);
            return prop;
        }

        /// <summary>
        /// These queries return null. ToMAPIPropertyTable maps a null table to null, so table
        /// requests on this folder yield no data rather than an empty table.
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

        /// <summary>
        /// The fixed FreeBusy type matches the name used for the identifier and keys in
        /// GetItemProperties.
        /// </summary>
        protected override SpecialFolderType GetFolderTypeInternal()
        {
            return SpecialFolderType.FreeBusy;
        }

        /// <summary>
        /// UpdateItem and CreateNewItem return null instead of an entry id, and DeleteItem returns
        /// false, so callers see that nothing was written.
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

        /// <summary>
        /// The attachment writes have empty bodies: they neither store anything nor raise an error.
        /// </summary>
        public override void CreateOrUpdateAttachmentMessage(byte[] itemId, object[,] attachProperties, uint attachID, object[,] messageProperties)
        {
        }

        public override void CreateOrUpdateAttachment(byte[] itemId, object[,] properties, uint attachID, string filename, uint subAttachID)
        {
        }

        public override void DeleteAttachment(byte[] itemId, uint index)
        {
        }
    }
}
