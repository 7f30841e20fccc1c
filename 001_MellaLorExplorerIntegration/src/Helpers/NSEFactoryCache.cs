/*
 * Supplies the children of folders under the namespace root, keyed by full path, through an
 * expiring cache whose factory queries the content manager service. Every public member trims
 * trailing slashes before it touches the cache, so each path has one key form. The factory builds
 * folder and file presenters from the service's metadata. Only inside the Explorer process, it
 * also starts a background task that hands on-disk entries missing from that metadata to the
 * service for deletion.
 */
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using LogicNP.EZNamespaceExtensions;
using MellaLor.ExplorerIntegration.Presenters;
using MellaLor.Utilities.Caching;
using MellaLor.Utilities.Extensions;
using MellaLor.Utilities.Helpers;
using MellaLor.Utilities.ElvoLix.Files;
using MellaLor.Utilities.Services;
using System;
using System.Collections.Generic;
using Constants = MellaLor.Utilities.NamespaceExtensions.Constants;

namespace MellaLor.ExplorerIntegration.Helpers
{
    public class NSEFactoryCache
    {
        private readonly IContentManagerService _service;
        /// <summary>
        /// Keyed by cleaned full path; InternalFactory is the builder handed to it and expiresIn is
        /// passed through as its lifetime setting.
        /// </summary>
        private readonly ExpiringCache<NSEItem> _cache;
        /// <summary>
        /// True only when the hosting process is named Explorer in any letter case; it gates the
        /// orphan cleanup in InternalFactory.
        /// </summary>
        private readonly bool _deleteOrphanedFiles;

        public NSEFactoryCache(IContentManagerService contentManagerService, TimeSpan? expiresIn)
        {
            _service = contentManagerService;
            _cache = new ExpiringCache<NSEItem>(InternalFactory, expiresIn);
            _deleteOrphanedFiles = Process.GetCurrentProcess().ProcessName.Equals("Explorer",
                                                                                  StringComparison.
                                                                                      InvariantCultureIgnoreCase);
        }

        [ExcludeFromCodeCoverage]
        public Dictionary<string, NSEItem> GetChildren(string parentPath, FolderMetaDataRequest.CacheUsageOptions cacheUsage)
        {
            return _cache.GetChildren(CleanPath(parentPath), cacheUsage);
        }

        [ExcludeFromCodeCoverage]
        public Dictionary<string, NSEItem> GetChildren(string parentPath)
        {
            // CleanPath runs again in the overload called here, but trimming twice gives the same
            // key; the default CacheUsageOptions value is used.
            return GetChildren(CleanPath(parentPath), default(FolderMetaDataRequest.CacheUsageOptions));
        }

        public bool TryGetChild(string fullPath, out NSEItem child)
        {
            return _cache.TryGetChild(CleanPath(fullPath), out child);
        }

        /// <summary>
        /// Drops all trailing backslashes and slashes, so "R\A\\" and "R\A" both become the key
        /// "R\A".
        /// </summary>
        private string CleanPath(string fullPath)
        {
            return fullPath.TrimEnd('\\', '/');
        }

        public bool ContainsKey(string fullPath)
        {
            return _cache.ContainsKey(CleanPath(fullPath));
        }

        public void RefreshChildren(string fullPath,
                                    FolderMetaDataRequest.CacheUsageOptions cacheUsage,
                                    bool waitServerRefresh = false)
        {
            _cache.RefreshChildren(CleanPath(fullPath), cacheUsage, waitServerRefresh);
        }

        /// <summary>
        /// Returns an empty map for paths outside the root base, for the root base itself, and when
        /// the service is not connected; otherwise it keys each child by the parent path combined
        /// with the child's name.
        /// </summary>
        private Dictionary<string, NSEItem> InternalFactory(string fullPath,
                                                            FolderMetaDataRequest.CacheUsageOptions cacheUsage,
                                                            bool waitServerRefresh = false)
        {
            var retval = new Dictionary<string, NSEItem>();
            var metadataItems = new List<string>();

            // StartsWith here is case-sensitive and culture-based, while the equality check
            // against the root base ignores case.
            if (!fullPath.StartsWith(Constants.RootPathBase) || fullPath.Equals(Constants.RootPathBase, StringComparison.InvariantCultureIgnoreCase))
                return retval;

            Context.Current.Logger.InfoFormat("Explorer getting folder content metadata for: {0}", fullPath);

            if (!_service.IsConnected)
            {
                Context.Current.Logger.InfoFormat("Not connected. Can't retrieve info for: {0}", fullPath);
                return retval;
            }

            // Background loading is requested unless the caller asked to wait for a server
            // refresh.
            FolderContentMetaData folderContent = _service.GetFolderContentMetaData(CleanPath(fullPath).TrimStart(Constants.RootPathBase), cacheUsage, useBackgroundLoad: !waitServerRefresh);

            folderContent.Folders.ForEach(folder =>
            {
                string itemFullpath = Path.Combine(fullPath, folder.Name);

                // Names that Path rejects and names already in the map are skipped, so the first
                // entry with a given path wins.
                if (!PathIsNotTooLong(itemFullpath) || retval.ContainsKey(itemFullpath))
                    return;

                // Recorded so the orphan scan below treats this path as known.
                metadataItems.Add(itemFullpath);
                // Single throws unless exactly one root folder's path is a prefix of the item
                // path, so a missing or overlapping root fails the whole build.
                FolderItemPresenter achord = Context.Current.RootFolders.Single(root => itemFullpath.StartsWith(root.Model.FullPath));

                FolderItemPresenter nseFolder = achord.CreateInstance(_service, IOModel.FromAdcFolder(fullPath, folder));

                retval.Add(itemFullpath, nseFolder);

                // Makes sure a local directory exists for the new folder presenter's path and
                // type.
                FolderINI.CreateNSEDirectoryIfNotExists(nseFolder.Model.FullPath, nseFolder.Model.Type);
            });

            // Folders were added first, so a file whose name equals a folder's name is dropped by
            // the ContainsKey check.
            folderContent.Files.ForEach(file =>
            {
                string itemFullpath = Path.Combine(fullPath, file.Name);

                if (PathIsNotTooLong(itemFullpath) && !retval.ContainsKey(itemFullpath))
                {
                    var nseFile = new FileItemPresenter(_service, IOModel.FromAdcFile(fullPath, file));
                    retval.Add(itemFullpath, nseFile);
                    metadataItems.Add(itemFullpath);
                }
            });


            if (_deleteOrphanedFiles)
            {
                try
                {
                    // The try covers only creating and starting the task; the scan and deletion
                    // run after this method has returned, outside this catch.
                    Task orphanTask = new Task(
                        () =>
                        {
                            // Keeps entries that are neither Hidden nor System and not in
                            // metadataItems; List.Contains compares exact strings, so a path
                            // differing only in case from a listed item counts as orphaned.
                            var files =
                                Directory.GetFileSystemEntries(fullPath)
                                    .Where(
                                        filePath =>
                                            !metadataItems.Contains(filePath) &&
                                            0 == (WindowsOSHelper.GetFileAttributes(filePath) &
                                                  (FileAttributes.Hidden | FileAttributes.System))).ToList();

                            // The service is called only when at least one entry is left.
                            if (files.Count > 0)
                                _service.DeleteOrphanedMonitoringFiles(files);
                        });
                    orphanTask.Start();
                }
                catch (Exception ex)
                {
                    Context.Current.Logger.Error("Can't delete file items.", ex);
                }
            }

            return retval;
        }

        /// <summary>
        /// Tests a path by calling Path.GetDirectoryName and discarding its result; any exception,
        /// such as for an over-long or malformed path, is logged as a warning and yields false.
        /// </summary>
        private static bool PathIsNotTooLong(string path)
        {
            try
            {
                Path.GetDirectoryName(path);
                return true;
            }
            catch (Exception ex)
            {
                Context.Current.Logger.Warn(string.Format("Unsupported folder/file name: {0}", path), ex);
                return false;
            }
        }

        /// <summary>
        /// Trims the path like the other lookups; whether children were found comes back as the
        /// return value instead of a built map.
        /// </summary>
        public bool TryGetChildren(string fullPath, out Dictionary<string, NSEItem> children)
        {
            return _cache.TryGetChildren(CleanPath(fullPath), out children);
        }
    }
}
