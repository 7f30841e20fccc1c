// Stand-in for Outlook's MAPIFolder, Folders and PropertyAccessor (Microsoft.Office.Interop.Outlook;
// Outlook is not rebuilt): an in-memory folder tree. A folder's path is "\\Store\A\B"; names are unique
// among siblings (case-insensitive), as in Outlook. Deleting a folder moves it to its store's Deleted
// Items; deleting it there (or in a store without one) removes it.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;

namespace Microsoft.Office.Interop.Outlook
{
    public class MAPIFolder
    {
        private readonly NameSpace _session;
        private readonly List<MAPIFolder> _children = new List<MAPIFolder>();
        private string _name;

        internal MAPIFolder(NameSpace session, MAPIFolder parent, string name, OlItemType defaultItemType)
        {
            _session = session;
            ParentFolder = parent;
            _name = name;
            DefaultItemType = defaultItemType;
            EntryID = NameSpace.NewId();
            StoreID = parent != null ? parent.StoreID : null;
            Items = new Items(this);
            PropertyAccessor = new PropertyAccessor();
        }

        internal MAPIFolder ParentFolder { get; private set; }

        internal List<MAPIFolder> Children
        {
            get { return _children; }
        }

        public NameSpace Session
        {
            get { return _session; }
        }

        public string Name
        {
            get { return _name; }
            set
            {
                if (ParentFolder != null && ParentFolder._children.Any(c => c != this && c._name.Equals(value, StringComparison.OrdinalIgnoreCase)))
                    throw new COMException("A folder named " + value + " exists already.");
                _name = value;
                if (ParentFolder == null && Store != null)
                    Store.WriteFile();
            }
        }

        public string EntryID { get; private set; }

        public string StoreID { get; internal set; }

        public Store Store
        {
            get { return _session.StoreOf(this); }
        }

        public string FolderPath
        {
            get { return ParentFolder == null ? @"\\" + _name : ParentFolder.FolderPath + @"\" + _name; }
        }

        /// <summary>The parent folder, or the NameSpace for a store's root folder.</summary>
        public object Parent
        {
            get { return ParentFolder != null ? (object)ParentFolder : _session; }
        }

        public Folders Folders
        {
            get { return new Folders(this, _session, _children); }
        }

        public Items Items { get; private set; }

        public OlItemType DefaultItemType { get; private set; }

        public string WebViewURL { get; set; }

        public bool WebViewOn { get; set; }

        public PropertyAccessor PropertyAccessor { get; private set; }

        /// <summary>The icon set with SetCustomIcon (Outlook 2010 and later).</summary>
        internal stdole.IPictureDisp CustomIcon { get; private set; }

        public void SetCustomIcon(stdole.IPictureDisp Picture)
        {
            CustomIcon = Picture;
        }

        public void Delete()
        {
            if (ParentFolder == null)
                throw new COMException("A store's root folder cannot be deleted.");
            var deletedItems = Store == null ? null : Store.Root._children.FirstOrDefault(c => c._name == NameSpace.DefaultFolderName(OlDefaultFolders.olFolderDeletedItems));
            if (deletedItems == null || deletedItems == this || SelfAndAncestors().Contains(deletedItems))
            {
                ParentFolder._children.Remove(this);
                ParentFolder = null;
                StoreID = null;
            }
            else
            {
                MoveTo(deletedItems);
            }
        }

        public void MoveTo(MAPIFolder DestinationFolder)
        {
            if (DestinationFolder.SelfAndAncestors().Contains(this))
                throw new COMException("A folder cannot be moved into itself.");
            if (DestinationFolder._children.Any(c => c._name.Equals(_name, StringComparison.OrdinalIgnoreCase)))
                throw new COMException("A folder named " + _name + " exists already in " + DestinationFolder.FolderPath + ".");
            ParentFolder._children.Remove(this);
            ParentFolder = DestinationFolder;
            DestinationFolder._children.Add(this);
            foreach (var folder in SelfAndDescendants())
                folder.StoreID = DestinationFolder.StoreID;
        }

        internal IEnumerable<MAPIFolder> SelfAndDescendants()
        {
            yield return this;
            foreach (var child in _children.ToList())
                foreach (var folder in child.SelfAndDescendants())
                    yield return folder;
        }

        internal IEnumerable<MAPIFolder> SelfAndAncestors()
        {
            for (var folder = this; folder != null; folder = folder.ParentFolder)
                yield return folder;
        }

        internal Application Application
        {
            get { return _session.Application; }
        }
    }

    public class Folders : IEnumerable<MAPIFolder>
    {
        private readonly MAPIFolder _parent;
        private readonly NameSpace _session;
        private readonly IEnumerable<MAPIFolder> _folders;

        internal Folders(MAPIFolder parent, NameSpace session, IEnumerable<MAPIFolder> folders)
        {
            _parent = parent;
            _session = session;
            _folders = folders;
        }

        public int Count
        {
            get { return _folders.Count(); }
        }

        /// <summary>By 1-based position or by name; an unknown name fails as in Outlook.</summary>
        public MAPIFolder this[object Index]
        {
            get
            {
                var folder = Index is int ? _folders.ElementAtOrDefault((int)Index - 1) : Find(Convert.ToString(Index));
                if (folder == null)
                    throw new COMException("The folder " + Index + " cannot be found.", unchecked((int)0x8004010F));
                return folder;
            }
        }

        /// <summary>A new folder; Type is an OlDefaultFolders value that sets the kind of items it holds (mail when missing).</summary>
        public MAPIFolder Add(string Name, object Type = null)
        {
            if (_parent == null)
                throw new COMException("Top-level folders are the roots of stores; add a store instead.");
            if (Find(Name) != null)
                throw new COMException("A folder named " + Name + " exists already.");
            var folder = new MAPIFolder(_session, _parent, Name, ItemTypeOf(Type == null ? OlDefaultFolders.olFolderInbox : (OlDefaultFolders)Convert.ToInt32(Type)));
            _parent.Children.Add(folder);
            return folder;
        }

        internal MAPIFolder Find(string name)
        {
            return _folders.FirstOrDefault(f => f.Name.Equals(name, StringComparison.OrdinalIgnoreCase));
        }

        private static OlItemType ItemTypeOf(OlDefaultFolders type)
        {
            switch (type)
            {
                case OlDefaultFolders.olFolderCalendar: return OlItemType.olAppointmentItem;
                case OlDefaultFolders.olFolderContacts: return OlItemType.olContactItem;
                case OlDefaultFolders.olFolderJournal: return OlItemType.olJournalItem;
                case OlDefaultFolders.olFolderNotes: return OlItemType.olNoteItem;
                case OlDefaultFolders.olFolderTasks: return OlItemType.olTaskItem;
                default: return OlItemType.olMailItem;
            }
        }

        public IEnumerator<MAPIFolder> GetEnumerator()
        {
            return _folders.ToList().GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    /// <summary>
    /// MAPI properties of a folder by schema name, e.g.
    /// "http://schemas.microsoft.com/mapi/string/{00020329-0000-0000-C000-000000000046}/Name".
    /// </summary>
    public class PropertyAccessor
    {
        private readonly Dictionary<string, object> _properties = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);

        public void SetProperty(string SchemaName, object Value)
        {
            _properties[SchemaName] = Value;
        }

        /// <summary>A property that is not set fails as in Outlook (MAPI_E_NOT_FOUND).</summary>
        public object GetProperty(string SchemaName)
        {
            object value;
            if (!_properties.TryGetValue(SchemaName, out value))
                throw new COMException("The property \"" + SchemaName + "\" is unknown or cannot be found.", unchecked((int)0x8004010F));
            return value;
        }

        public void DeleteProperty(string SchemaName)
        {
            if (!_properties.Remove(SchemaName))
                throw new COMException("The property \"" + SchemaName + "\" is unknown or cannot be found.", unchecked((int)0x8004010F));
        }
    }
}
