using System;
using System.Collections.Generic;
using log4net;
using MellaLor.ExplorerIntegration.Helpers;
using MellaLor.ExplorerIntegration.Presenters;
using MellaLor.Utilities.ElvoLix.Files;
using MellaLor.Utilities.Services;

namespace MellaLor.ExplorerIntegration
{
    /// <summary>
    /// What every folder and Send To handler loaded in one Explorer process shares: the logger, the
    /// agent client, the cache of folder listings and the registered root folders. Made on first use,
    /// because Explorer creates the roots through their parameterless COM constructors.
    /// </summary>
    public class Context
    {
        // The Explorer integration's account on the bus. The code names none, so these placeholders
        // stand for it; run/start-bus.sh registers them.
        private const string BusUser = "EXPLORER_USER_PLACEHOLDER";
        private const string BusPassword = "EXPLORER_PASSWORD_PLACEHOLDER";
        private const string PacketPrefix = "NSE_";

        /// <summary>How long a folder listing is used before the agent is asked again.</summary>
        private static readonly TimeSpan ListingExpiry = TimeSpan.FromSeconds(60);

        private static readonly object _lock = new object();
        private static Context _current;

        internal Context(IContentManagerService service)
        {
            Logger = LogManager.GetLogger("MellaLor.ExplorerIntegration");
            ContentManagerService = service;
            RootFolders = new List<FolderItemPresenter>();
            NSEFactory = new NSEFactoryCache(service, ListingExpiry);
            service.UploadCompleted += OnUploadCompleted;
        }

        public static Context Current
        {
            get
            {
                if (_current == null)
                {
                    lock (_lock)
                    {
                        if (_current == null)
                        {
                            _current = new Context(new ContentManagerService(BusUser, BusPassword, PacketPrefix));
                        }
                    }
                }

                return _current;
            }

            internal set
            {
                lock (_lock)
                {
                    _current = value;
                }
            }
        }

        public ILog Logger { get; private set; }

        public IContentManagerService ContentManagerService { get; private set; }

        public NSEFactoryCache NSEFactory { get; private set; }

        public List<FolderItemPresenter> RootFolders { get; private set; }

        /// <summary>Raised with the local path of a folder once an upload into it has finished.</summary>
        public event UploadCompletedEventHandler UploadCompleted;

        public string GetResourceByKey(string key)
        {
            return MellaLor.Utilities.Context.ResourceManager.GetResourceTranslation(key);
        }

        /// <summary>
        /// The folder's listing is fetched again before the open views hear of the upload, so their
        /// refresh shows the new item.
        /// </summary>
        private void OnUploadCompleted(string folderPath)
        {
            try
            {
                NSEFactory.RefreshChildren(folderPath, FolderMetaDataRequest.CacheUsageOptions.MustRefresh, true);
            }
            catch (Exception ex)
            {
                Logger.Error(string.Format("Can't refresh the listing of {0} after an upload.", folderPath), ex);
            }

            var handler = UploadCompleted;
            if (handler != null)
            {
                handler(folderPath);
            }
        }
    }
}
