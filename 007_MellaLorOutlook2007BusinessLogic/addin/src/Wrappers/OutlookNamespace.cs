using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using MellaLor.Outlook2007.BusinessLogic;
using MellaLor.Outlook2007.BusinessLogic.Interfaces;
using MellaLor.Utilities;
using MellaLor.Utilities.ComUtils;
using MellaLor.Utilities.Services;
using Microsoft.Office.Interop.Outlook;
using FolderType = MellaLor.Outlook2007.BusinessLogic.Enumerations.FolderType;

namespace MellaLor.Outlook2007.Wrappers
{
    /// <summary>
    /// The stores of the MAPI profile. A product has one store of its own, a data file named after it
    /// in the product's data folder ("Firm Central.pst", "Firm Central (Offline).pst" for the offline
    /// one), whose root folder carries the product's name and is marked as a product root.
    /// </summary>
    internal sealed class OutlookNamespace : INamespace
    {
        private readonly NameSpace _session;

        public OutlookNamespace(NameSpace session)
        {
            _session = session;
        }

        /// <summary>Takes the folder's store out of the profile and gives its data file (null when it has none).</summary>
        public string RemoveFolderFromCurrentMapiProfile(IFolder folderToRemove)
        {
            var store = _session.Stores.FirstOrDefault(s => s.GetRootFolder().EntryID == folderToRemove.GetRootIFolder().EntryID);
            if (store == null || store.FilePath == null)
                return null;
            _session.RemoveStore(store.GetRootFolder());
            return store.FilePath;
        }

        public string RemoveStoreFromCurrentMapiProfile(string storeName, bool partialNameSearch = false)
        {
            using (var folder = GetTopLevelFolder(storeName, partialNameSearch))
            {
                return folder == null ? null : RemoveFolderFromCurrentMapiProfile(folder);
            }
        }

        /// <summary>Removes the product's online and offline stores and deletes their data files.</summary>
        public void DeleteFolderFromCurrentMapiProfile(string productName)
        {
            foreach (var name in new[] { productName, Presenter.AppendOffline(productName) })
            {
                var path = RemoveStoreFromCurrentMapiProfile(name);
                if (path != null)
                    DeletePSTFile(path);
            }
        }

        public string GetPSTName(string productName, bool online)
        {
            var name = online ? productName : Presenter.AppendOffline(productName);
            return Path.Combine(FolderLocations.AppDataFolder, ContentManagerService.CleanFileName(name) + ".pst");
        }

        public bool DeletePSTFile(string filePath)
        {
            try
            {
                if (!File.Exists(filePath))
                    return false;
                File.Delete(filePath);
                return true;
            }
            catch (IOException ex)
            {
                Context.Current.Logger.Warn("Could not delete " + filePath, ex);
                return false;
            }
        }

        public IList<IFolder> ChildFolders
        {
            get { return _session.Folders.Select(f => (IFolder)new OutlookFolder(_session, f)).ToList(); }
        }

        /// <summary>
        /// The store root of that name; with partialNameSearch also one whose name is contained in the
        /// name given or contains it ("Contoso Legal Firm Central" finds "Firm Central"). Null when none.
        /// </summary>
        public IFolder GetTopLevelFolder(string folderName, bool partialNameSearch = false)
        {
            var folders = _session.Folders.ToList();
            var folder = folders.FirstOrDefault(f => f.Name.Equals(folderName, StringComparison.OrdinalIgnoreCase));
            if (folder == null && partialNameSearch)
            {
                folder = folders.FirstOrDefault(f => folderName.IndexOf(f.Name, StringComparison.OrdinalIgnoreCase) >= 0
                                                     || f.Name.IndexOf(folderName, StringComparison.OrdinalIgnoreCase) >= 0);
            }
            return folder == null ? null : new OutlookFolder(_session, folder);
        }

        /// <summary>The product's store root, online or offline; a new store is added when there is none.</summary>
        public IFolder GetOrCreateTopLevelFolder(string productName, bool forOnline = true)
        {
            var name = forOnline ? productName : Presenter.AppendOffline(productName);
            var folder = GetTopLevelFolder(name);
            if (folder != null)
                return folder;

            var path = GetPSTName(productName, forOnline);
            _session.AddStoreEx(path, OlStoreType.olStoreDefault);
            var root = _session.Stores.First(s => path.Equals(s.FilePath, StringComparison.OrdinalIgnoreCase)).GetRootFolder();
            root.Name = name;
            folder = new OutlookFolder(_session, root);
            folder.SetFolderType(FolderType.Root.ToString());
            return folder;
        }

        public object MAPIObject
        {
            get { return _session.MAPIOBJECT; }
        }

        public void Dispose()
        {
            ComHelper.ReleaseComObj(_session);
        }
    }
}
