/*
 * Contract for a disposable wrapper over a MAPI session object, exposed raw as MAPIObject. It
 * finds or creates top-level product folders, lists its child folders, and removes stores, folders
 * and PST files from the current profile.
 */
using System;
using System.Collections.Generic;

namespace MellaLor.Outlook2007.BusinessLogic.Interfaces
{
    public interface INamespace : IDisposable
    {
        string RemoveFolderFromCurrentMapiProfile(IFolder folderToRemove);

        string RemoveStoreFromCurrentMapiProfile(string storeName, bool partialNameSearch = false);

        void DeleteFolderFromCurrentMapiProfile(String productName);

        string GetPSTName(string productName, bool online);

        bool DeletePSTFile(string filePath);

        IList<IFolder> ChildFolders { get; }
        IFolder GetTopLevelFolder(string folderName, bool partialNameSearch = false);

        IFolder GetOrCreateTopLevelFolder(string productName, bool forOnline = true);
        object MAPIObject { get; }
    }
}
