using System.Collections.Generic;
using System.Linq;
using MellaLor.Outlook2007.BusinessLogic.Interfaces;
using Microsoft.Office.Interop.Outlook;

namespace MellaLor.Outlook2007.Wrappers
{
    /// <summary>
    /// Outlook's stores as 007 sees them: the profile's root (above the stores, path "\\"), whose folders
    /// are the stores' root folders, and the items opened from files.
    /// </summary>
    internal sealed class OutlookItemStore : IItemStore
    {
        private readonly Application _application;
        private OutlookNamespace _session;

        public OutlookItemStore(Application application)
        {
            _application = application;
            _session = new OutlookNamespace(application.GetNamespace("MAPI"));
        }

        public IFolder RootFolder
        {
            get { return new OutlookFolder(_application.Session, null); }
        }

        public List<IFolder> Folders
        {
            get { return _session.ChildFolders.ToList(); }
        }

        /// <summary>A mail opened from a message file; it is in no folder until moved into one.</summary>
        public IMailItem OpenSharedMailItem(string path)
        {
            return new OutlookMailItem((MailItem)_application.Session.OpenSharedItem(path));
        }

        /// <summary>Takes the MAPI namespace afresh (after stores were added or removed).</summary>
        public void ResetStore()
        {
            _session.Dispose();
            _session = new OutlookNamespace(_application.GetNamespace("MAPI"));
        }

        public IContactItem OpenSharedContactItem(string path)
        {
            return new OutlookContactItem((ContactItem)_application.Session.OpenSharedItem(path));
        }

        public INamespace Session
        {
            get { return _session; }
        }

        public void RemoveFolderFromCurrentMapiProfile(IFolder folderToRemove)
        {
            _session.RemoveFolderFromCurrentMapiProfile(folderToRemove);
        }

        public void Dispose()
        {
            _session.Dispose();
        }
    }
}
