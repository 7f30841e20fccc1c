/*
 * Adapts the shared ContentManagerService for Outlook by filtering what the base service returns.
 * Both tree and folder-metadata lookups drop resources whose type is Backup or VersionHistory,
 * together with everything under them. Children of a suppressed type are lifted one level up, with
 * the suppressed folder's name recorded in SuppressedParent. Batch tree requests go through
 * DotnetParallelism, which is handed the same filtered GetFolderTree for each request.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using MellaLor.Utilities;
using MellaLor.Utilities.ElvoLix.Files;
using MellaLor.Utilities.Services;

namespace MellaLor.Outlook2007.BusinessLogic
{
    internal class OutlookContentManagerService : ContentManagerService
    {
        /// <summary>
        /// Types listed here are removed together with their descendants in both overrides.
        /// </summary>
        private readonly MetaDataTypes[] _removedFolderTypes = { MetaDataTypes.Backup, MetaDataTypes.VersionHistory };
        private readonly MetaDataTypes[] _suppressedFolderTypes = { };

        public OutlookContentManagerService(string jabberUser, string jabberPassword)
            : base(jabberUser, jabberPassword, "OL_", null) { }

        public override ResourceTree GetFolderTree(string path, string matterId, string matterURL, string client)
        {
            ResourceTree replyContents = base.GetFolderTree(path, matterId, matterURL, client);

            // Collected once before filtering, so each resource is checked against a fixed list. A
            // removed folder also matches itself, since its Uri starts with its own Uri.
            var removedFolders = replyContents.Resources.Where(resource => _removedFolderTypes.Contains(resource.MetaDataType)).Select(resource => resource).ToList();

            var suppressedfolders = replyContents.Resources.Where(resource => _suppressedFolderTypes.Contains(resource.MetaDataType)).Select(resource => resource).ToList();
            var resources = replyContents.Resources.Where(resource =>
            {
                //exclude the removed folders and any child items within them
                if (removedFolders.Any(removedResource => resource.Uri.StartsWith(removedResource.Uri))) return false;
                //exclude any suppressed folders and move their child items one level up
                if (suppressedfolders.Any(suppressedResource =>
                {
                    if (resource.Uri == suppressedResource.Uri) return true;
                    if (resource.Uri.StartsWith(suppressedResource.Uri))
                    {
                        // The suppressed folder's depth gives the segment to cut. For a suppressed
                        // Path A\B\S the index is 2, so a child Path A\B\S\X becomes A\B\X and its
                        // ParentPath A\B\S becomes A\B.
                        int suppressedResourceIndex = suppressedResource.Path.Split(new[] { '\\' }).Count() - 1;
                        var resourcePath = resource.Path.Split(new[] { '\\' }).ToList();
                        resourcePath.RemoveAt(suppressedResourceIndex);
                        resource.Path = string.Join("\\", resourcePath);

                        var parent = resource.ParentPath.Split(new[] { '\\' }).ToList();
                        parent.RemoveAt(suppressedResourceIndex);
                        resource.ParentPath = string.Join("\\", parent);

                        // reassign parent if we are the 1st level child
                        if (resource.ParentUri == suppressedResource.Uri)
                        {
                            resource.SuppressedParent = suppressedResource.DisplayName;
                        }

                        // Descendants are rewritten in place but still return false here, so Any
                        // keeps looking and the resource itself is kept.
                        return false;
                    }

                    return false;
                })) return false;

                return true;
            });

            // ToArray runs the deferred filter exactly once. The path rewriting happens inside it,
            // so enumerating the query a second time would cut another segment.
            replyContents.Resources = resources.ToArray();

            return replyContents;


        }

        public override FolderContentMetaData GetFolderContentMetaData(string resourcePath, FolderMetaDataRequest.CacheUsageOptions cacheUsage, bool noPathMappingNeeded = false, string matterUrl = "", bool useBackgroundLoad = false)
        {
            var folderContentMetaData = base.GetFolderContentMetaData(resourcePath, cacheUsage, noPathMappingNeeded, matterUrl, useBackgroundLoad);

            List<AdcFolder> addedFolders = new List<AdcFolder>();
            var folders = folderContentMetaData.Folders.Where(
                    folder =>
                    {
                        if (_removedFolderTypes.Contains(folder.Type)) return false;
                        if (_suppressedFolderTypes.Contains(folder.Type))
                        {
                            // Recurses through this override, so the child list is itself
                            // filtered. Background loading is off for the nested call.
                            FolderContentMetaData childFolderContentMetaData = GetFolderContentMetaData(folder.ResourceURI, cacheUsage, noPathMappingNeeded, matterUrl, false);
                            childFolderContentMetaData.Folders.ForEach(adcFolder => adcFolder.SuppressedParent = folder.Name);
                            addedFolders = childFolderContentMetaData.Folders;
                            return false;
                        }

                        return true;
                    }).Select(resource => resource).ToList();
            // addedFolders is only set while ToList above runs the lambda, so this must come after
            // it.
            folders.AddRange(addedFolders);
            folderContentMetaData.Folders = folders;
            return folderContentMetaData;
        }

        /// <summary>
        /// Each request goes through the filtered GetFolderTree above, with the cancellation token
        /// handed to DotnetParallelism.
        /// </summary>
        public override ConcurrentDictionary<string, ResourceTree> GetFolderTreeAsync(IList<FolderTreeRequest> requests, CancellationToken cancellationToken = default(CancellationToken))
        {
            Parallelism.IParallelismProvider parallelism = new Parallelism.DotnetParallelism(cancellationToken);
            return parallelism.SwampThreads(GetFolderTree, requests);
        }
    }
}
