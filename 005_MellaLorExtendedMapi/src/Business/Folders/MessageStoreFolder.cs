/*
 * An abstract base for one folder back-end that stores a property manager, the folder's entry ID
 * and an optional parent folder type, and leaves reading item, attachment and recurrence data, and
 * changing items, to subclasses. GetFolderType and both IsMine overloads all go through the
 * subclass's GetFolderTypeInternal, so each subclass states its folder type in one place.
 */
using System;
using System.Collections.Generic;
using MellaLor.ExtendedMapi.Helpers;
using System.Runtime.InteropServices;

namespace MellaLor.ExtendedMapi.Business.Folders
{
    [ComVisible(true)]
    public abstract class MessageStoreFolder : ISpecialFolder
    {
        /// <summary>
        /// The parent type is optional and can only be set here, because its setter is private.
        /// </summary>
        protected MessageStoreFolder( PersistentNamedPropertyManager propManager, byte[] entryId, SpecialFolderType? parent = null )
        {
            Parent = parent;
            Properties = propManager;
            EntryId = entryId;
        }
        protected SpecialFolderType? Parent
        {
            get;
            private set;
        }

        protected PersistentNamedPropertyManager Properties
        {
            get;
            set;
        }
        protected byte[] EXTENDED_FOLDER_FLAGS = new byte[] { 0x01, 0x04, 0x00, 0x00, 0x00, 0x00 };
        public byte[] EntryId {get;set;}

        public abstract Property[] GetItemProperties( byte[] entryId );
        public abstract List<Property> GetProductProperties();
        public SpecialFolderType GetFolderType()
        {
            return GetFolderTypeInternal();
        }
        /// <summary>
        /// Returns the same array reference held in EntryId, not a copy, so changes to the returned
        /// bytes change this folder's ID.
        /// </summary>
        public byte[] GetID()
        {
            return EntryId;
        }

        public abstract List<List<Property>> GetItemHeirarchyTable( byte[] entryId );
        public abstract List<List<Property>> GetItemContentTableData(byte[] entryid=null);
        public abstract List<List<Property>> GetItemAttachmentTableData(byte[] entryId, uint subAttachmentIndex);
        public abstract Property[] GetAttachmentProperties(byte[] entryId, uint attachIndex);
        public abstract List<Property> GetRecurrenceInstances(byte[] entryId, uint attachIndex);
        protected abstract SpecialFolderType GetFolderTypeInternal();
        /// <summary>
        /// Compares the enum's underlying integer with iType; for example, a folder type whose
        /// value is 3 matches only IsMine(3).
        /// </summary>
        public virtual bool IsMine( int iType )
        {
            return ( int )GetFolderTypeInternal() == iType;
        }
        /// <summary>
        /// The base ignores entryId, so overrides can narrow the match to particular items.
        /// </summary>
        public virtual bool IsMine(int iType, byte[] entryId)
        {
            return IsMine(iType);
        }
        /// <summary>
        /// Hook that receives the parent folder; the default does nothing, so overriding it is
        /// optional.
        /// </summary>
        internal virtual void OnParentSet(MessageStoreFolder parentFolder)
        {
            //nothing to do
        }

        public abstract List<List<Property>> GetItemRecurrenceTable(byte[] entryId);
        #region ModifyFunctions
        public abstract byte[] UpdateItem( byte[] entryId, object[,] properties );

        public abstract bool DeleteItem( byte[] entryId );

        public abstract byte[] CreateNewItem( byte[] parentId, List<Property> properties );

        public abstract void CreateOrUpdateAttachmentMessage( byte[] itemId, object[,] attachProperties, uint attachID, object[,] messageProperties );

        public abstract void CreateOrUpdateAttachment( byte[] itemId, object[,] properties, uint attachID, string filename, UInt32 subAttachID );

        public abstract void DeleteAttachment( byte[] itemId, uint index );
        #endregion


    }
}
