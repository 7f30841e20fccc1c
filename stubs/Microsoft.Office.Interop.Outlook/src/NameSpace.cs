// Stand-in for Outlook's MAPI NameSpace and Store (Microsoft.Office.Interop.Outlook; Outlook is not
// rebuilt): the stores of the profile, each a tree of folders kept in memory, with a hidden search
// root. A store added with AddStoreEx is backed by a data file at the given path (the stand-in writes
// only the store's name into it; the folders and items live in memory).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;

namespace Microsoft.Office.Interop.Outlook
{
    public class NameSpace
    {
        private const int MapiENotFound = unchecked((int)0x8004010F);
        private readonly List<Store> _stores = new List<Store>();

        internal NameSpace(Application application)
        {
            Application = application;
            var store = AddStore(null, "Personal Folders");
            foreach (var folder in new[] { OlDefaultFolders.olFolderInbox, OlDefaultFolders.olFolderOutbox, OlDefaultFolders.olFolderSentMail,
                                           OlDefaultFolders.olFolderDrafts, OlDefaultFolders.olFolderContacts, OlDefaultFolders.olFolderCalendar })
            {
                store.Root.Folders.Add(DefaultFolderName(folder), folder);
            }
        }

        public Application Application { get; private set; }

        /// <summary>The top-level folders: the root folder of each store.</summary>
        public Folders Folders
        {
            get { return new Folders(null, this, _stores.Select(s => s.Root)); }
        }

        public Stores Stores
        {
            get { return new Stores(_stores); }
        }

        /// <summary>The MAPI session itself, as Redemption takes it.</summary>
        public object MAPIOBJECT
        {
            get { return this; }
        }

        /// <summary>Outlook's work-offline state.</summary>
        public bool Offline { get; internal set; }

        public MAPIFolder GetDefaultFolder(OlDefaultFolders FolderType)
        {
            var root = _stores[0].Root;
            return root.Folders.Find(DefaultFolderName(FolderType));
        }

        public MAPIFolder GetFolderFromID(string EntryIDFolder, object EntryIDStore = null)
        {
            var folder = AllFolders().FirstOrDefault(f => f.EntryID.Equals(EntryIDFolder, StringComparison.OrdinalIgnoreCase)
                                                          && (!(EntryIDStore is string) || f.StoreID.Equals((string)EntryIDStore, StringComparison.OrdinalIgnoreCase)));
            if (folder == null)
                throw new COMException("The folder " + EntryIDFolder + " cannot be found.", MapiENotFound);
            return folder;
        }

        public object GetItemFromID(string EntryIDItem, object EntryIDStore = null)
        {
            var item = AllFolders().SelectMany(f => f.Items.Stored).FirstOrDefault(i => i.EntryID.Equals(EntryIDItem, StringComparison.OrdinalIgnoreCase));
            if (item == null)
                throw new COMException("The item " + EntryIDItem + " cannot be found.", MapiENotFound);
            return item;
        }

        /// <summary>Opens a store's data file, adding a new store (root "Personal Folders") when the path is new.</summary>
        public void AddStoreEx(object Store, OlStoreType Type)
        {
            var path = Path.GetFullPath((string)Store);
            if (_stores.Any(s => path.Equals(s.FilePath, StringComparison.OrdinalIgnoreCase)))
                return;
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            var store = AddStore(path, "Personal Folders");
            store.Root.Folders.Add(DefaultFolderName(OlDefaultFolders.olFolderDeletedItems), OlDefaultFolders.olFolderDeletedItems);
            store.WriteFile();
        }

        /// <summary>Takes the store whose root this is out of the profile; its data file stays.</summary>
        public void RemoveStore(MAPIFolder Folder)
        {
            var store = _stores.FirstOrDefault(s => s.Root == Folder);
            if (store == null || store == _stores[0])
                throw new COMException("Only the root folder of an added store can be removed.");
            _stores.Remove(store);
        }

        /// <summary>A .msg file opens as a MailItem, a .vcf file as a ContactItem; neither is in a folder.</summary>
        public object OpenSharedItem(string Path)
        {
            if (!File.Exists(Path))
                throw new COMException("Cannot open the file " + Path + ".", MapiENotFound);
            var extension = System.IO.Path.GetExtension(Path).ToLowerInvariant();
            if (extension == ".msg")
                return ItemFiles.ReadMessage(this, Path);
            if (extension == ".vcf")
                return ItemFiles.ReadVCard(this, Path);
            throw new COMException("Cannot open this kind of file: " + Path);
        }

        internal IEnumerable<MAPIFolder> AllFolders()
        {
            foreach (var store in _stores.ToList())
            {
                foreach (var folder in store.Root.SelfAndDescendants())
                    yield return folder;
                yield return store.SearchRoot;
            }
        }

        internal Store StoreOf(MAPIFolder folder)
        {
            var root = folder;
            while (root.ParentFolder != null)
                root = root.ParentFolder;
            return _stores.FirstOrDefault(s => s.Root == root || s.SearchRoot == folder);
        }

        private Store AddStore(string path, string rootName)
        {
            var store = new Store(this, path);
            store.Root = new MAPIFolder(this, null, rootName, OlItemType.olMailItem);
            store.SearchRoot = new MAPIFolder(this, null, "Finder", OlItemType.olMailItem);
            store.Root.StoreID = store.SearchRoot.StoreID = store.StoreID;
            _stores.Add(store);
            return store;
        }

        internal static string DefaultFolderName(OlDefaultFolders folder)
        {
            switch (folder)
            {
                case OlDefaultFolders.olFolderDeletedItems: return "Deleted Items";
                case OlDefaultFolders.olFolderOutbox: return "Outbox";
                case OlDefaultFolders.olFolderSentMail: return "Sent Items";
                case OlDefaultFolders.olFolderInbox: return "Inbox";
                case OlDefaultFolders.olFolderCalendar: return "Calendar";
                case OlDefaultFolders.olFolderContacts: return "Contacts";
                case OlDefaultFolders.olFolderJournal: return "Journal";
                case OlDefaultFolders.olFolderNotes: return "Notes";
                case OlDefaultFolders.olFolderTasks: return "Tasks";
                default: return "Drafts";
            }
        }

        internal static string NewId()
        {
            return "00000000" + Guid.NewGuid().ToString("N").ToUpperInvariant();
        }
    }

    public class Store
    {
        private readonly NameSpace _session;

        internal Store(NameSpace session, string filePath)
        {
            _session = session;
            FilePath = filePath;
            StoreID = NameSpace.NewId();
        }

        internal MAPIFolder Root { get; set; }

        /// <summary>The store's search root (MAPI's finder folder), which Redemption shows as SearchRootFolder.</summary>
        internal MAPIFolder SearchRoot { get; set; }

        public string StoreID { get; private set; }

        /// <summary>The data file; null for the default store.</summary>
        public string FilePath { get; private set; }

        /// <summary>The store's name is its root folder's name.</summary>
        public string DisplayName
        {
            get { return Root.Name; }
        }

        public MAPIFolder GetRootFolder()
        {
            return Root;
        }

        internal void WriteFile()
        {
            if (FilePath != null)
                File.WriteAllText(FilePath, DisplayName);
        }
    }

    public class Stores : IEnumerable<Store>
    {
        private readonly List<Store> _stores;

        internal Stores(IEnumerable<Store> stores)
        {
            _stores = stores.ToList();
        }

        public IEnumerator<Store> GetEnumerator()
        {
            return _stores.GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
