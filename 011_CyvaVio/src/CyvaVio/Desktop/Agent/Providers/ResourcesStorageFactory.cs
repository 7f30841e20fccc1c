using System;
using log4net;
using MellaLor.Utilities.ElvoLix.Resources;
using MellaLor.Utilities;
using System.Collections.Generic;
using System.IO;
using CyvaVio.Desktop.Agent.Providers;

namespace CyvaVio.Desktop.Agent.Providers
{
    /// <summary>
    /// A singleton of display texts that is rebuilt on the next Instance call once its one-hour
    /// lifetime ends.
    /// </summary>
    public sealed class ResourcesStorageFactory
    {
        static object syncManager = new object();
        static volatile ResourcesStorageFactory _resourcesStorageFactory;
        /// <summary>
        /// MinValue marks the first call as already expired.
        /// </summary>
        static DateTime _expiry = DateTime.MinValue;

        private object syncObj = new object();

        private ResourcesStorageFactory()
        {
            IEnumerable<ResourceMessageItem> resourceMessages = null;
            Provider = CreateStorageFactory();
            try
            {
                // A missing resource file gives an empty list, not a failure.
                resourceMessages = Provider.GetResourcesFromStorage();
            }
            catch (FileNotFoundException)
            {
                Agent.Logger.Warn(@"File is not created yet on system or was deleted: resxFilename.resx");
            }

            Fill(resourceMessages);

        }

        internal static ResourcesStorageFactory Instance()
        {
            lock (syncManager)
            {
                // Rebuilding swaps in a new object. Callers still holding the old instance keep
                // its texts.
                if (_resourcesStorageFactory == null || HasExpired)
                {
                    _resourcesStorageFactory = new ResourcesStorageFactory();

                    //Set expiry to 1 hour
                    _expiry = DateTime.Now.AddMinutes(60);
                }
            }
            return _resourcesStorageFactory;
        }

        static bool HasExpired
        {
            get
            {
                lock (syncManager)
                {
                    return _expiry < DateTime.Now;
                }
            }
        }

        /// <summary>
        /// Gets the resources repository.
        /// </summary>
        /// <value>
        /// The resources repository.
        /// </value>
        public IEnumerable<ResourceMessageItem> ResourcesRepository { get; private set; }


        /// <summary>
        /// Gets the provider.
        /// </summary>
        /// <value>
        /// The provider.
        /// </value>
        internal IResourcesStorageProvider Provider { get; private set; }


        /// <summary>
        /// Gets or sets the last resources file update.
        /// </summary>
        /// <value>
        /// The last modified date.
        /// </value>
        public DateTime? LastModifiedDate { get; set; }


        /// <summary>
        /// Gets a value indicating whether this instance is filled.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is filled; otherwise, <c>false</c>.
        /// </value>
        public bool IsFilled
        {
            get { return LastModifiedDate != null; }

        }

        /// <summary>
        /// Set _expiry to current time
        /// </summary>
        public void Refresh()
        {
            // This forces a rebuild on the next Instance call. The write happens without the lock.
            _expiry = DateTime.Now;
        }

        /// <summary>
        /// Fills the specified resources.
        /// </summary>
        /// <param name="resources">The resources.</param>
        private void Fill(IEnumerable<ResourceMessageItem> resources)
        {
            lock (syncObj)
            {
                // A new instance always has a null repository here, so a null input becomes an
                // empty list.
                if (ResourcesRepository == null && resources == null)
                {
                    ResourcesRepository = new List<ResourceMessageItem>();
                }
                else
                {
                    ResourcesRepository = resources;
                }
                LastModifiedDate = DateTime.Now;
            }
        }

        /// <summary>
        /// Creates the storage factory.
        /// </summary>
        /// <returns></returns>
        private IResourcesStorageProvider CreateStorageFactory()
        {
            return new ResourcesFileStorageProvider();
        }
    }
}
