/*
 * Models the search folder as a visible generic folder with a property set and a list of child
 * folders. The constructor and AddChild put folders into that list and set each child's parent
 * link through OnParentSet. The child count, the subfolder flag and the hierarchy rows are all
 * read from the list. Item, attachment and recurrence operations return null or false, or do
 * nothing.
 */
using MellaLor.ExtendedMapi.Helpers;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
namespace MellaLor.ExtendedMapi.Business.Folders
{
	public class SearchFolder : MessageStoreFolder
	{
		/// <summary>
		/// Starts empty. A list passed to the constructor replaces it by reference, so the caller's
		/// later changes to that list are seen here.
		/// </summary>
		private readonly List<MessageStoreFolder> _children = new List<MessageStoreFolder>();

		public SearchFolder(
			SpecialFolderType parent,
			PersistentNamedPropertyManager propManager,
			byte[] entryId,
			List<MessageStoreFolder> children = null)
			: base(propManager, entryId, parent)
		{
			if (children != null)
			{
				_children = children;
				_children.ForEach(child => child.OnParentSet(this));
			}
		}

		/// <summary>
		/// There is no duplicate check, and this class offers no way to remove a child, so a folder
		/// stays listed once it is added.
		/// </summary>
		public void AddChild(MessageStoreFolder folder)
		{
			_children.Add(folder);
			folder.OnParentSet(this);
		}

		/// <summary>
		/// Each row clones a template from Properties with a value. The identifier and display name
		/// are the enum name Search, and the instance, record and search keys are its UTF-8 bytes.
		/// Both timestamps come from DateTime.Now.ToFileTime on every call, so they hold the
		/// current time as a UTC file time and change from one call to the next. The support mask
		/// and the parent entry ID are fetched from ProductConnection on each call.
		/// </summary>
		public override Property[] GetItemProperties(byte[] entryId)
		{
			var properties = new[]
			{
				Properties.Find(PropertyIDs.PA_ITEM_IDENTIFIER).Clone(Enum.GetName(typeof(SpecialFolderType), SpecialFolderType.Search)),
				Properties.Find(PropertyIDs.PR_INSTANCE_KEY).Clone(Encoding.UTF8.GetBytes(Enum.GetName(typeof(SpecialFolderType), SpecialFolderType.Search))),
				Properties.Find(PropertyIDs.PR_RECORD_KEY).Clone(Encoding.UTF8.GetBytes(Enum.GetName(typeof(SpecialFolderType), SpecialFolderType.Search))),
				Properties.Find(PropertyIDs.PR_SEARCH_KEY).Clone(Encoding.UTF8.GetBytes(Enum.GetName(typeof(SpecialFolderType), SpecialFolderType.Search))),
				Properties.Find(PropertyIDs.PR_ENTRYID).Clone(entryId),
				Properties.Find(PropertyIDs.PR_CREATION_TIME).Clone(DateTime.Now.ToFileTime()),
				Properties.Find(PropertyIDs.PR_LAST_MODIFICATION_TIME).Clone(DateTime.Now.ToFileTime()),
				Properties.Find(PropertyIDs.PR_STORE_SUPPORT_MASK).Clone(ProductConnection.GetStoreSupportMask()),
				Properties.Find(PropertyIDs.PR_DISPLAY_NAME).Clone(Enum.GetName(typeof(SpecialFolderType), SpecialFolderType.Search)),
				Properties.Find(PropertyIDs.PR_CONTENT_COUNT).Clone(0),
				Properties.Find(PropertyIDs.PR_FOLDER_CHILD_COUNT).Clone(_children.Count),
				Properties.Find(PropertyIDs.PR_CONTENT_UNREAD).Clone(0),
				Properties.Find(PropertyIDs.PR_SELECTABLE).Clone(true),
				Properties.Find(PropertyIDs.PR_SUBFOLDERS).Clone(_children.Count > 0),
				Properties.Find(PropertyIDs.PR_STATUS).Clone(0),
				Properties.Find(PropertyIDs.PR_ACCESS).Clone(63),
				Properties.Find(PropertyIDs.PR_ACCESS_LEVEL).Clone(1),
				Properties.Find(PropertyIDs.PR_DISPLAY_TYPE).Clone(DisplayTypes.DT_FOLDER),
				Properties.Find(PropertyIDs.PR_PARENT_ENTRYID).Clone(ProductConnection.FolderTypeToEntryId(Parent)),
				Properties.Find(PropertyIDs.PR_MESSAGE_SIZE).Clone(0),
				Properties.Find(PropertyIDs.PR_CONTAINER_CONTENTS).Clone(1),
				Properties.Find(PropertyIDs.PR_CONTAINER_HIERARCHY).Clone(1),
				Properties.Find(PropertyIDs.PR_FOLDER_ASSOCIATED_CONTENTS).Clone(1),
				Properties.Find(PropertyIDs.PR_OBJECT_TYPE).Clone(MAPIObjectType.MAPI_FOLDER),
				Properties.Find(PropertyIDs.PR_FOLDER_TYPE).Clone(FolderType.FOLDER_GENERIC)
			};
			return properties;
		}

		public override List<Property> GetProductProperties()
		{
			return null;
		}

		/// <summary>
		/// Logs the child count at info level on every call, then builds one row per child from
		/// that child's own EntryId. The entryId argument is unused, and with no children the
		/// result is an empty list.
		/// </summary>
		public override List<List<Property>> GetItemHeirarchyTable(byte[] entryId)
		{
			//The folder properties downlevel versions are not as rich as the name space folder properties, so we list out minimal list here.
			ProductConnection.Logger.InfoFormat("TEMP: GetItemHeirarchyTable is called in SearchFolder. Child count: {0}.", _children.Count);
			return _children.ConvertAll(x => (x.GetItemProperties(x.EntryId)).ToList());
		}

		/// <summary>
		/// This folder exposes no items, so this and the attachment and recurrence queries below
		/// return null rather than empty lists.
		/// </summary>
		public override List<List<Property>> GetItemContentTableData(byte[] entryid = null)
		{
			return null;
		}

		public override List<List<Property>> GetItemAttachmentTableData(byte[] entryId, uint subAttachmentIndex)
		{
			return null;
		}

		/// <summary>
		/// Accepts the call and ignores it, as do the two attachment methods that follow.
		/// </summary>
		public override void CreateOrUpdateAttachment(byte[] itemId, object[,] properties, uint attachID, string filename, uint subAttachID)
		{
			// Operation not supported
		}

		public override void CreateOrUpdateAttachmentMessage(byte[] itemId, object[,] attachProperties, uint attachID, object[,] messageProperties)
		{
			// Operation not supported
		}

		public override void DeleteAttachment(byte[] itemId, uint index)
		{
			// Operation not supported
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
		/// This value matches the enum name used for the folder's keys in GetItemProperties.
		/// </summary>
		protected override SpecialFolderType GetFolderTypeInternal()
		{
			return SpecialFolderType.Search;
		}

		#region Unsupported methods
		/// <summary>
		/// These methods signal no support by returning null or false rather than throwing.
		/// </summary>
		public override byte[] UpdateItem(byte[] entryId, object[,] properties)
		{
			// Operation not supported
			return null;
		}

		public override bool DeleteItem(byte[] entryId)
		{
			// Operation not supported
			return false;
		}

		public override byte[] CreateNewItem(byte[] parentId, List<Property> properties)
		{
			// Operation not supported
			return null;
		}
		#endregion
	}
}
