using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using MellaLor.Outlook2007.BusinessLogic;
using MellaLor.Outlook2007.BusinessLogic.Enumerations;
using MellaLor.Outlook2007.BusinessLogic.Interfaces;
using MellaLor.Utilities.ComUtils;
using MellaLor.Utilities.Services;
using Microsoft.Office.Interop.Outlook;
using stdole;
using FolderType = MellaLor.Outlook2007.BusinessLogic.Enumerations.FolderType;

namespace MellaLor.Outlook2007.Wrappers
{
    /// <summary>
    /// An Outlook folder with the product's classification. The kind of a product folder is kept in the
    /// folder's property X-TR-FOLDER-TYPE: "Root" on the root of a product store (what makes its tree a
    /// product tree), else the service's folder type (Client, Matter, Subfolder, ...). A folder without
    /// a MAPI folder stands for the profile's root, above the stores (path "\\").
    /// </summary>
    internal sealed class OutlookFolder : IFolder
    {
        public const string FolderTypeProperty = "X-TR-FOLDER-TYPE";
        private const string SuppressedParentProperty = "X-TR-SUPPRESSED-PARENT";
        private const string PublicStrings = "{00020329-0000-0000-C000-000000000046}";

        private readonly NameSpace _session;
        private readonly MAPIFolder _folder;

        public OutlookFolder(NameSpace session, MAPIFolder folder)
        {
            _session = session;
            _folder = folder;
        }

        public static OutlookFolder Of(MAPIFolder folder)
        {
            return folder == null ? null : new OutlookFolder(folder.Session, folder);
        }

        public MAPIFolder MapiFolder
        {
            get { return _folder; }
        }

        public bool ContainsMail
        {
            get { return DefaultItemType == ItemType.Mail; }
        }

        public string FolderPath
        {
            get { return _folder == null ? @"\\" : _folder.FolderPath; }
        }

        public string Name
        {
            get { return _folder == null ? string.Empty : _folder.Name; }
            set { _folder.Name = value; }
        }

        public string StoreName
        {
            get { return _folder == null ? string.Empty : _folder.Store.DisplayName; }
        }

        public string StoreID
        {
            get { return _folder == null ? null : _folder.StoreID; }
        }

        /// <summary>Null for a store's root folder (Outlook gives the NameSpace there) and for the profile's root.</summary>
        public IFolder Parent
        {
            get { return _folder == null ? null : Of(_folder.Parent as MAPIFolder); }
        }

        public string ParentName
        {
            get { return Parent == null ? string.Empty : Parent.Name; }
        }

        public string ParentFolderPath
        {
            get { return Parent == null ? string.Empty : Parent.FolderPath; }
        }

        /// <summary>False once the folder is gone from the profile.</summary>
        public bool IsValid
        {
            get
            {
                if (_folder == null)
                    return true;
                try
                {
                    return _session.GetFolderFromID(_folder.EntryID, _folder.StoreID) != null;
                }
                catch (COMException)
                {
                    return false;
                }
            }
        }

        public List<IMailItem> GetMailItems()
        {
            return _folder == null ? new List<IMailItem>() : _folder.Items.OfType<MailItem>().Select(m => (IMailItem)new OutlookMailItem(m)).ToList();
        }

        public List<IFolder> GetChildFolders()
        {
            var folders = _folder == null ? _session.Folders : _folder.Folders;
            return folders.Select(f => (IFolder)new OutlookFolder(_session, f)).ToList();
        }

        public ItemType DefaultItemType
        {
            get
            {
                if (_folder == null)
                    return ItemType.Unknown;
                switch (_folder.DefaultItemType)
                {
                    case OlItemType.olMailItem: return ItemType.Mail;
                    case OlItemType.olAppointmentItem: return ItemType.Appointment;
                    case OlItemType.olContactItem: return ItemType.Contact;
                    case OlItemType.olTaskItem: return ItemType.Task;
                    case OlItemType.olJournalItem: return ItemType.Journal;
                    case OlItemType.olNoteItem: return ItemType.Note;
                    case OlItemType.olPostItem: return ItemType.Post;
                    case OlItemType.olDistributionListItem: return ItemType.DistributionList;
                    default: return ItemType.Unknown;
                }
            }
        }

        /// <summary>The folder's home page; setting one turns it on, null turns it off.</summary>
        public Uri WebViewUrl
        {
            get { return string.IsNullOrEmpty(_folder.WebViewURL) ? null : new Uri(_folder.WebViewURL); }
            set
            {
                _folder.WebViewURL = value == null ? string.Empty : value.ToString();
                _folder.WebViewOn = value != null;
            }
        }

        public int ItemsCount
        {
            get { return _folder == null ? 0 : _folder.Items.Count; }
        }

        public int FoldersCount
        {
            get { return _folder == null ? _session.Folders.Count : _folder.Folders.Count; }
        }

        public string EntryID
        {
            get { return _folder == null ? string.Empty : _folder.EntryID; }
        }

        public bool IsRoot
        {
            get { return _folder == null || _folder.Parent is NameSpace || Type == FolderType.Root.ToString(); }
        }

        public bool Is2007
        {
            get { return _session.Application.Version.StartsWith("12.", StringComparison.Ordinal); }
        }

        public bool IsTrFolder
        {
            get { return _folder != null && TypeOf(RootOf(_folder)) == FolderType.Root.ToString(); }
        }

        public bool IsClient
        {
            get { return Type == MetaDataTypes.Client.ToString() || Type == FolderType.Client.ToString(); }
        }

        public bool IsClientMatterLabel
        {
            get { return Type == MetaDataTypes.Matter_Client_Title.ToString(); }
        }

        public bool IsRecents
        {
            get { return Type == MetaDataTypes.Recent.ToString() || Type == MetaDataTypes.RecentMatters.ToString() || Type == FolderType.Recents.ToString(); }
        }

        public bool IsMatter
        {
            get { return Type == MetaDataTypes.Matter.ToString(); }
        }

        public bool IsContacts
        {
            get { return DefaultItemType == ItemType.Contact; }
        }

        public bool IsCalendar
        {
            get { return DefaultItemType == ItemType.Appointment; }
        }

        /// <summary>
        /// A folder of a product tree takes items only when the service's type of it allows drops
        /// (matters, sub folders, ...); contacts and calendar folders are governed by their own rules.
        /// </summary>
        public bool IsReadOnly
        {
            get
            {
                if (!IsTrFolder || IsContacts || IsCalendar)
                    return false;
                MetaDataTypes type;
                return !(Enum.TryParse(Type, out type) && (type & MetaDataTypes.AllowDrop) == MetaDataTypes.AllowDrop);
            }
        }

        public string GetRootClientName
        {
            get { return ClientName; }
        }

        public string MatterName
        {
            get { return NameOfNearest(f => f.IsMatter); }
        }

        public string ClientName
        {
            get { return NameOfNearest(f => f.IsClient); }
        }

        /// <summary>The product store's name (without " (Offline)"); empty outside a product tree.</summary>
        public string GetRootName
        {
            get { return IsTrFolder ? Presenter.RemoveOffline(RootOf(_folder).Name) : string.Empty; }
        }

        /// <summary>Null when no suppressed folder stands between this folder and its parent.</summary>
        public string SuppressedParent
        {
            get
            {
                var name = GetUserProperty(SuppressedParentProperty);
                return string.IsNullOrEmpty(name) ? null : name;
            }
            set
            {
                if (string.IsNullOrEmpty(value))
                    RemoveUserProperty(SuppressedParentProperty);
                else
                    SetProperty(SuppressedParentProperty, value);
            }
        }

        public IFolder GetRootIFolder()
        {
            return _folder == null ? this : new OutlookFolder(_session, RootOf(_folder));
        }

        public void AddUserProperty(string propertyName, object type)
        {
            if (GetProperty(propertyName) == null)
                SetProperty(propertyName, string.Empty, type);
        }

        public void RemoveUserProperty(string propertyName)
        {
            DeleteProperty(propertyName);
        }

        /// <summary>Null when the folder has no such property.</summary>
        public string GetUserProperty(string propertyName)
        {
            var value = GetProperty(propertyName);
            return value == null ? null : Convert.ToString(value);
        }

        public void SetFolderType(string type)
        {
            SetProperty(FolderTypeProperty, type);
        }

        public void SetProperty(string propertyName, object value, object type = null)
        {
            _folder.PropertyAccessor.SetProperty(SchemaName(propertyName, PublicStrings), value);
        }

        public object GetProperty(string propertyName, string propertyNamespace = PublicStrings)
        {
            if (_folder == null)
                return null;
            try
            {
                return _folder.PropertyAccessor.GetProperty(SchemaName(propertyName, propertyNamespace));
            }
            catch (COMException)
            {
                return null;
            }
        }

        public void DeleteProperty(string propertyName)
        {
            try
            {
                _folder.PropertyAccessor.DeleteProperty(SchemaName(propertyName, PublicStrings));
            }
            catch (COMException)
            {
            }
        }

        public bool ChildFolderExists(string folderName)
        {
            return GetChildFolder(folderName) != null;
        }

        public IFolder CreateChildFolder(string folderName, FolderContent content)
        {
            return new OutlookFolder(_session, _folder.Folders.Add(folderName, ToOutlook(content)));
        }

        public IFolder CreateChildFolder(string folderName, FolderContent content, MetaDataTypes dataType)
        {
            var folder = CreateChildFolder(folderName, content);
            folder.SetFolderType(dataType.ToString());
            return folder;
        }

        public IFolder GetOrCreateChildFolder(string folderName, FolderContent content)
        {
            return GetChildFolder(folderName) ?? CreateChildFolder(folderName, content);
        }

        public IFolder GetOrCreateChildFolder(string folderName, FolderContent content, MetaDataTypes dataType)
        {
            return GetChildFolder(folderName) ?? CreateChildFolder(folderName, content, dataType);
        }

        /// <summary>Null when there is no child of that name.</summary>
        public IFolder GetChildFolder(string folderName)
        {
            return GetChildFolders().FirstOrDefault(f => f.Name.Equals(folderName, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>A new unsaved mail of this folder; Save stores it here.</summary>
        public IMailItem CreateMailItem()
        {
            return new OutlookMailItem((MailItem)_folder.Items.Add(OlItemType.olMailItem));
        }

        public void RemoveAllItems()
        {
            foreach (var item in _folder.Items.ToList())
                ((OutlookItem)item).Delete();
        }

        public void RemoveAllChildFolders()
        {
            foreach (var child in _folder.Folders.ToList())
                child.Delete();
        }

        /// <summary>Removes the child folders that are in the given store.</summary>
        public void RemoveAllChildFolders(IItemStore itemStore)
        {
            var stores = itemStore.Folders.Select(f => f.StoreID).ToList();
            foreach (var child in _folder.Folders.Where(f => stores.Contains(f.StoreID)).ToList())
                child.Delete();
        }

        public void RemoveAllChildFolders(IItemStore itemStore, ItemType childFolderDefaultItemType)
        {
            var stores = itemStore.Folders.Select(f => f.StoreID).ToList();
            foreach (var child in GetChildFolders().Where(f => stores.Contains(f.StoreID) && f.DefaultItemType == childFolderDefaultItemType).ToList())
                child.Delete();
        }

        /// <summary>Moves the folder to its store's Deleted Items (Outlook's delete).</summary>
        public void Delete()
        {
            _folder.Delete();
        }

        /// <summary>Deletes the folder for good: a second delete takes it out of Deleted Items.</summary>
        public void Erase()
        {
            _folder.Delete();
            if (_folder.Parent is MAPIFolder)
                _folder.Delete();
        }

        public void DeleteContactFolders()
        {
            foreach (var child in GetChildFolders().Where(f => f.IsContacts).ToList())
                child.Delete();
        }

        public void DeleteEmailFolders()
        {
            foreach (var child in GetChildFolders().Where(f => f.ContainsMail).ToList())
                child.Delete();
        }

        public void SetFolderImage(IPictureDisp image, bool releaseImage = true)
        {
            _folder.SetCustomIcon(image);
            if (releaseImage)
                ComHelper.ReleaseComObj(image);
        }

        public void MoveTo(IFolder destinationFolder)
        {
            _folder.MoveTo(destinationFolder.MapiFolder);
        }

        public void Dispose()
        {
            ComHelper.ReleaseComObj(_folder);
        }

        private string Type
        {
            get { return _folder == null ? null : TypeOf(_folder); }
        }

        private static string TypeOf(MAPIFolder folder)
        {
            try
            {
                return Convert.ToString(folder.PropertyAccessor.GetProperty(SchemaName(FolderTypeProperty, PublicStrings)));
            }
            catch (COMException)
            {
                return null;
            }
        }

        private static MAPIFolder RootOf(MAPIFolder folder)
        {
            while (folder.Parent is MAPIFolder)
                folder = (MAPIFolder)folder.Parent;
            return folder;
        }

        private string NameOfNearest(Func<OutlookFolder, bool> kind)
        {
            for (var folder = this; folder != null; folder = (OutlookFolder)folder.Parent)
            {
                if (kind(folder))
                    return folder.Name;
            }
            return string.Empty;
        }

        private static string SchemaName(string propertyName, string propertyNamespace)
        {
            return "http://schemas.microsoft.com/mapi/string/" + propertyNamespace + "/" + propertyName;
        }

        private static OlDefaultFolders ToOutlook(FolderContent content)
        {
            switch (content)
            {
                case FolderContent.Calendar: return OlDefaultFolders.olFolderCalendar;
                case FolderContent.Contacts: return OlDefaultFolders.olFolderContacts;
                case FolderContent.Journal: return OlDefaultFolders.olFolderJournal;
                case FolderContent.Notes: return OlDefaultFolders.olFolderNotes;
                case FolderContent.Tasks: return OlDefaultFolders.olFolderTasks;
                case FolderContent.Drafts: return OlDefaultFolders.olFolderDrafts;
                default: return OlDefaultFolders.olFolderInbox;
            }
        }
    }
}
