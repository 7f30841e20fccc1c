/*
 * Models the IPM root folder as a hidden generic folder with a fixed property set and a list of
 * child folders. The constructor, AddChild and RemoveChild keep that list in step with each
 * child's parent link through OnParentSet. The child count, the subfolder flag and the hierarchy
 * rows are all read from the same list, so they match the current children. Item, attachment and
 * recurrence operations return null or false, or do nothing.
 */
using MellaLor.ExtendedMapi.Helpers;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
namespace MellaLor.ExtendedMapi.Business.Folders
{
	public class IPMRootFolder : MessageStoreFolder
	{
		/// <summary>
		/// Starts empty. When the constructor receives a list, it replaces this one by reference,
		/// so later changes the caller makes to that list show up here.
		/// </summary>
		private readonly List<MessageStoreFolder> _children = new List<MessageStoreFolder>();

		public IPMRootFolder(
			SpecialFolderType parent,
			PersistentNamedPropertyManager propManager,
			byte[] entryId,
			List<MessageStoreFolder> children = null)
			: base(propManager, entryId, parent)
		{
			if (children != null)
			{
				_children = children;
				// Each supplied child gets its parent link set to this root.
				_children.ForEach(child => child.OnParentSet(this));
			}
		}

		/// <summary>
		/// There is no duplicate check: a folder added twice is listed twice and counted twice in
		/// PR_FOLDER_CHILD_COUNT.
		/// </summary>
		public void AddChild(MessageStoreFolder folder)
		{
			_children.Add(folder);
			folder.OnParentSet(this);
		}

		/// <summary>
		/// List.Remove drops only the first match and does nothing if the folder is absent, but the
		/// parent link is cleared in either case.
		/// </summary>
		public void RemoveChild(MessageStoreFolder folder)
		{
			_children.Remove(folder);
			folder.OnParentSet(null);
		}

		/// <summary>
		/// Each row clones a template from Properties and gives it a value. The identifier and
		/// display name are the enum name IpmRoot, and the instance and record keys are that name's
		/// UTF-8 bytes. The entryId argument feeds only PR_ENTRYID. With two children,
		/// PR_SUBFOLDERS is true and PR_FOLDER_CHILD_COUNT is 2.
		/// </summary>
		public override Property[] GetItemProperties(byte[] entryId)
		{
			var properties = new[]
			{
				Properties.Find(PropertyIDs.PA_ITEM_IDENTIFIER).Clone(Enum.GetName(typeof(SpecialFolderType), SpecialFolderType.IpmRoot)),
				Properties.Find(PropertyIDs.PR_INSTANCE_KEY).Clone(Encoding.UTF8.GetBytes(Enum.GetName(typeof(SpecialFolderType), SpecialFolderType.IpmRoot))),
				Properties.Find(PropertyIDs.PR_RECORD_KEY).Clone(Encoding.UTF8.GetBytes(Enum.GetName(typeof(SpecialFolderType), SpecialFolderType.IpmRoot))),
				Properties.Find(PropertyIDs.PR_ENTRYID).Clone(entryId),
					Properties.Find(PropertyIDs.PR_DISPLAY_NAME).Clone(Enum.GetName(typeof(SpecialFolderType), SpecialFolderType.IpmRoot)),
					Properties.Find(PropertyIDs.PR_CONTENT_COUNT).Clone(0),
					Properties.Find(PropertyIDs.PR_CONTENT_UNREAD).Clone(0),
					Properties.Find(PropertyIDs.PR_SELECTABLE).Clone(true),
					Properties.Find(PropertyIDs.PR_SUBFOLDERS).Clone(_children.Count > 0),
					Properties.Find(PropertyIDs.PR_FOLDER_CHILD_COUNT).Clone(_children.Count),
					Properties.Find(PropertyIDs.PR_STATUS).Clone(0),
					Properties.Find(PropertyIDs.PR_ASSOC_CONTENT_COUNT).Clone(0),
					Properties.Find(PropertyIDs.PR_ACCESS).Clone(3), // We need to override exchange provider message store permissions
					Properties.Find(PropertyIDs.PR_ACCESS_LEVEL).Clone(1),
					Properties.Find(PropertyIDs.PR_CONTAINER_CLASS).Clone("IPF.Note"),
					Properties.Find(PropertyIDs.PR_DEPTH).Clone(0),
					Properties.Find(PropertyIDs.PR_DISPLAY_TYPE).Clone(DisplayTypes.DT_FOLDER),
					Properties.Find(PropertyIDs.PR_PARENT_ENTRYID).Clone(ProductConnection.FolderTypeToEntryId(Parent)),
					Properties.Find(PropertyIDs.PR_OUTLOOKSTORETYPE_PRIVATE).Clone(0),
					Properties.Find(PropertyIDs.PR_CONTAINER_CONTENTS).Clone(1),
					Properties.Find(PropertyIDs.PR_CONTAINER_HIERARCHY).Clone(1),
					Properties.Find(PropertyIDs.PR_FOLDER_ASSOCIATED_CONTENTS).Clone(1),
					Properties.Find(PropertyIDs.PR_OBJECT_TYPE).Clone(MAPIObjectType.MAPI_FOLDER),
					Properties.Find(PropertyIDs.PR_FOLDER_TYPE).Clone(FolderType.FOLDER_GENERIC),
					Properties.Find(PropertyIDs.PR_ATTR_HIDDEN).Clone(true),
					Properties.Find(PropertyIDs.PR_FOLDER_METATYPE).Clone("RootFolder")
			};
			return properties;
		}

		public override List<Property> GetProductProperties()
		{
			return null;
		}

		/// <summary>
		/// Builds one row per child, in list order, from each child's own EntryId. The entryId
		/// argument is not used, and a root with no children gives an empty list rather than null.
		/// </summary>
		public override List<List<Property>> GetItemHeirarchyTable(byte[] entryId)
		{
			//The folder properties downlevel versions are not as rich as the name space folder properties, so we list out minimal list here.
			return _children.ConvertAll(x => (x.GetItemProperties(x.EntryId)).ToList());
		}

		/// <summary>
		/// The root holds no items, so content, attachment and recurrence queries return null
		/// rather than empty lists, and callers must check for null.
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
		/// Accepts the call and ignores it.
		/// </summary>
		public override void CreateOrUpdateAttachmentMessage(byte[] itemId, object[,] attachProperties, uint attachID, object[,] messageProperties)
		{
		}

		public override void CreateOrUpdateAttachment(byte[] itemId, object[,] properties, uint attachID, string filename, uint subAttachID)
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
		/// This value matches the enum name used for the root's keys in GetItemProperties.
		/// </summary>
		protected override SpecialFolderType GetFolderTypeInternal()
		{
			return SpecialFolderType.IpmRoot;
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
