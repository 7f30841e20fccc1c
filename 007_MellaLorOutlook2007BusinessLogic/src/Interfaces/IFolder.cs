/*
 * Contract for a disposable wrapper around an Outlook MAPIFolder. It covers identity and location
 * (path, store, entry ID, parent) and classification flags such as IsRoot, IsClient, IsMatter and
 * IsRecents. It also covers named properties, child folder lookup and creation, and bulk removal
 * of items and child folders. Child folders are created with a FolderContent kind and, in the
 * overloads, a MetaDataTypes value as well.
 */
using System;
using System.Collections.Generic;
using Microsoft.Office.Interop.Outlook;
using MellaLor.Outlook2007.BusinessLogic.Enumerations;
using MellaLor.Utilities.Services;
using stdole;

namespace MellaLor.Outlook2007.BusinessLogic.Interfaces
{
    public interface IFolder : IDisposable
    {
        bool ContainsMail { get; }
        string FolderPath { get; }
        String Name { get; set; }
        String StoreName { get; }
        String StoreID { get; }
        IFolder Parent { get; }

        String ParentName { get; }

        String ParentFolderPath { get; }

        bool IsValid { get; }

        List<IMailItem> GetMailItems();

        List<IFolder> GetChildFolders();

        ItemType DefaultItemType { get; }

        Uri WebViewUrl { get; set; }

        MAPIFolder MapiFolder { get; }

        int ItemsCount { get; }

        int FoldersCount { get; }

        string EntryID { get; }

        bool IsRoot { get; }
        bool Is2007 { get; }

        bool IsTrFolder { get; }

        bool IsClient { get; }

        bool IsClientMatterLabel { get; }

        bool IsRecents { get; }

        bool IsMatter { get; }

        bool IsContacts { get; }

        bool IsCalendar { get; }
        bool IsReadOnly { get; }

        string GetRootClientName { get; }

        string MatterName { get; }

        string ClientName { get; }

        string GetRootName { get; }

        String SuppressedParent { get; set; }

        IFolder GetRootIFolder();

        void AddUserProperty(string propertyName, object type);

        void RemoveUserProperty(string propertyName);

        string GetUserProperty(string propertyName);

        void SetFolderType(string type);

        /// <summary>
        /// The type argument is optional and defaults to null.
        /// </summary>
        void SetProperty(string propertyName, object value, object type = null);
        /// <summary>
        /// When no namespace is passed, the lookup uses the GUID given as the default. A property
        /// stored under any other namespace needs that namespace passed explicitly.
        /// </summary>
        object GetProperty(string propertyName, string propertyNamespace = "{00020329-0000-0000-C000-000000000046}");

        void DeleteProperty(string propertyName);

        bool ChildFolderExists(string folderName);

        IFolder CreateChildFolder(string folderName, FolderContent content);

        IFolder CreateChildFolder(string folderName, FolderContent content, MetaDataTypes dataType);

        IFolder GetOrCreateChildFolder(string folderName, FolderContent content);
        IFolder GetOrCreateChildFolder(string folderName, FolderContent content, MetaDataTypes dataType);

        IFolder GetChildFolder(string folderName);

        IMailItem CreateMailItem();

        void RemoveAllItems();

        void RemoveAllChildFolders();

        /// <summary>
        /// The overloads add an item store, and then a default item type for the child folders.
        /// </summary>
        void RemoveAllChildFolders(IItemStore itemStore);

        void RemoveAllChildFolders(IItemStore itemStore, ItemType childFolderDefaultItemType);

        void Delete();

        void Erase();

        void DeleteContactFolders();

        void DeleteEmailFolders();
        /// <summary>
        /// releaseImage is optional and true unless passed.
        /// </summary>
        void SetFolderImage(IPictureDisp image, bool releaseImage = true);

        void MoveTo(IFolder destinationFolder);
    }
}
