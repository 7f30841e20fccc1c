/*
 * Contract for a disposable store wrapper. It gives the root folder, top-level folders and
 * session, opens shared mail or contact items by path, and removes a folder from the current MAPI
 * profile.
 */
using System;
using System.Collections.Generic;

namespace MellaLor.Outlook2007.BusinessLogic.Interfaces
{
    public interface IItemStore : IDisposable
    {
        IFolder RootFolder { get; }

        List<IFolder> Folders { get; }

        IMailItem OpenSharedMailItem(string path);

        void ResetStore();

        IContactItem OpenSharedContactItem(string path);

        INamespace Session { get; }

        void RemoveFolderFromCurrentMapiProfile(IFolder folderToRemove);
    }
}
