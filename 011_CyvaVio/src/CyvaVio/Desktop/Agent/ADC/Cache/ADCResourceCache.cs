/*
 * Wraps another resource provider and forwards nearly every call to it unchanged, but serves
 * folder metadata through an ExpiringDeferredCache. Successful uploads, moves, copies, renames and
 * deletes refresh the cached listings of the affected parent folder. The cache is built lazily on
 * first read while the inner provider is connected. Building it uses the token provider stored by
 * Connect, so Connect must run before that first read. Disconnect clears and drops the cache, and
 * connection changes from the inner provider are re-raised with this wrapper as the sender.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MellaLor.JabberAgentService.ADC;
using MellaLor.Utilities;
using MellaLor.Utilities.Extensions;
using MellaLor.Utilities.ElvoLix.Calendar;
using MellaLor.Utilities.ElvoLix.Contacts;
using MellaLor.Utilities.ElvoLix.FeaturesArea;
using MellaLor.Utilities.ElvoLix.Files;
using MellaLor.Utilities.ElvoLix.Resources;
using MellaLor.Utilities.ElvoLix.TimeAndBilling;
using MellaLor.Utilities.Services;
using CyvaVio.Desktop.Agent.ADC.Files;
using CyvaVio.Desktop.Agent.OnePass;

namespace CyvaVio.Desktop.Agent.ADC.Cache
{
    /// <summary>
    /// Callers use this wrapper in place of the inner provider, so the folder-metadata cache stays
    /// consistent with file operations that go through it.
    /// </summary>
    public class ADCResourceCache : IADCResourceProvider
    {
        /// <summary>
        /// The wrapped provider. Every member here except the cache logic delegates straight to it.
        /// </summary>
        private IADCResourceProvider Provider { get; set; }

        /// <summary>
        /// Null until the first read while connected, and set back to null by Disconnect.
        /// </summary>
        private ExpiringDeferredCache _metaDataCache;

        private ExpiringDeferredCache MetaDataCache
        {
            get
            {
                // The cache is built only when the provider is connected and none exists yet.
                // While disconnected with no cache, the getter returns null, which
                // RefreshCacheItem checks for.
                if (IsConnected && _metaDataCache == null)
                {
                    // Persistence is on only if the DesktopSettings feature exists and grants the
                    // DesktopPersistentCacheEnabled permission. A missing feature leaves it off.
                    BaseFeature feature = GetFeatureInfo().GetFeature(FeatureType.DesktopSettings);

                    bool isDesktopPersistentCacheEnabled = feature != null && feature.IsPermissioned("DesktopPersistentCacheEnabled");

                    Context.Current.Logger.InfoFormat("DesktopPersistentCacheEnabled = {0}", isDesktopPersistentCacheEnabled);

                    // Cache misses load through the inner provider's GetFolderMetaData, and keys
                    // match by FolderRequestComparer. The cache is scoped by user profile name and
                    // client GUID. _tokenProvider is dereferenced here, so Connect must have been
                    // called before this first read.
                    _metaDataCache = new ExpiringDeferredCache(Provider.GetFolderMetaData,
                                                               new FolderRequestComparer(),
                                                               _tokenProvider.GetUserProfileName(),
                                                               ClientGuid,
                                                               isDesktopPersistentCacheEnabled);
                }

                return _metaDataCache;
            }
            set
            {
                // Assigning null clears the old cache's contents before dropping the reference, so
                // its entries are not left behind.
                if (value == null)
                {
                    if (_metaDataCache != null)
                    {
                        _metaDataCache.Clear();
                    }
                }
                _metaDataCache = value;
            }
        }

        public event ConnectionChanged OnConnectionChanged;

        public ADCResourceCache(IADCResourceProvider provider)
        {
            Provider = provider;
            // Subscribing here lets the wrapper relay every connection change the inner provider
            // reports.
            provider.OnConnectionChanged += FireOnConnectionChanged;
        }

        /// <summary>
        /// Re-raises the event with this wrapper as the provider argument, so listeners see the
        /// wrapper rather than the inner provider. With no subscribers, nothing happens.
        /// </summary>
        private void FireOnConnectionChanged(bool connectionState, IADCResourceProvider provider)
        {
            if (OnConnectionChanged != null)
            {
                OnConnectionChanged(connectionState, this);
            }
        }

        public bool WillProvideResource(string resource)
        {
            return Provider.WillProvideResource(resource);
        }

        public bool WillProvideProductResource(PaProductFamily productFamily)
        {
            return Provider.WillProvideProductResource(productFamily);
        }

        /// <summary>
        /// Also decides whether MetaDataCache may build a new cache.
        /// </summary>
        public bool IsConnected
        {
            get
            {
                return Provider.IsConnected;
            }
        }

        // An external name to this provider, such as a username or other descriptor,
        // for use by the Desktop when displaying information about the provider.
        public string Name
        {
            get
            {
                return Provider.Name;
            }
            set
            {
                Provider.Name = value;
            }
        }

        /// <summary>
        /// Besides being forwarded, this value is one of the scoping arguments when the cache is
        /// built.
        /// </summary>
        public string ClientGuid
        {
            get
            {
                return Provider.ClientGuid;
            }
        }

        public PaProductFamily ProductFamily
        {
            get
            {
                return Provider.ProductFamily;
            }
        }

        public List<ADCCollection> CurrentCollections
        {
            get
            {
                return Provider.CurrentCollections;
            }
        }

        //----------------------------------
        // Properties
        //----------------------------------
        public int RegistrationType
        {
            get 
            {
                return Provider.RegistrationType;
            }
            set
            {
                Provider.RegistrationType = value;
            }
        }

        //----------------------------------
        // Outbound Methods
        //----------------------------------
        public void Disconnect(bool? userHasSignedOff)
        {
            // Clearing the cache first means the next connected read builds a fresh one. That
            // fresh cache re-reads the persistence permission and the profile name for whichever
            // token provider is then connected.
            MetaDataCache = null;
            Provider.Disconnect(userHasSignedOff);
        }

        /// <summary>
        /// Held only so the lazily built cache can be named after the signed-in user's profile.
        /// </summary>
        private IAccessTokenProvider _tokenProvider;

        public Deferred<bool> Connect(IAccessTokenProvider tokenProvider)
        {
            // Stored before connecting, so it is in place once IsConnected turns true and the
            // cache getter needs it.
            _tokenProvider = tokenProvider;
            return Provider.Connect(tokenProvider);
        }

        /// <summary>
        /// Uploads source file to destination path.
        /// </summary>
        /// <param name="localPath">Location of the source file on the agent's association computer.</param>
        /// <param name="sourcePath">Source path is the original path of the file being sent. Used when the file being sent is already stored in a ADC provider.</param>
        /// <param name="destinationPath">The destination path for the new file</param>
        /// <param name="unreadMsg">Determines whether the email should be moved as "unread"</param>
        /// <param name="creationDate">Set the create date if the source file is part of an email, otherwise leave as 0.</param>
        /// <param name="lastModifiedDate">Set the last modified date if the source file is part of an email, otherwise leave as 0.</param>
        /// <param name="duplicateOption">Option to perform if the file already exists at the destination path.</param>
        /// <param name="noPathMappingNeeded">Path is already known</param>
        public Deferred<bool> UploadFile(string localPath, string sourcePath, string destinationPath, string unreadMsg, DateTime creationDate, DateTime lastModifiedDate, DuplicacteFileOption duplicateOption, bool noPathMappingNeeded = false, string destinationURlPath = "")
        {
            Deferred<bool> d = Provider.UploadFile(localPath, sourcePath, destinationPath, unreadMsg, creationDate, lastModifiedDate, duplicateOption, noPathMappingNeeded, destinationURlPath);

            // The callback passes the result through unchanged, so later callbacks and the caller
            // see the same value.
            d.AddCallback(res =>
            {
                if (res.Data) // Indicates a successful file upload
                {
                    // After a successful upload, only the destination folder's cached listings are
                    // affected, so they are refreshed with UpdateOnly.
                    RefreshCacheItem(destinationPath, FolderMetaDataRequest.CacheUsageOptions.UpdateOnly);
                }
                return res;
            }
            );

            return d;
        }

        public Deferred<ResourceSet> CreateFolder(FolderCreateItem item)
        {
            return Provider.CreateFolder(item);
        }

        public Deferred<FileDownloadResponse> DownloadFile(FileDownloadRequest fileDownloadRequest)
        {
            // Forwards with no metadata. Downloads never touch the cache.
            return DownloadFile(fileDownloadRequest, null);
        }

        public Deferred<FileDownloadResponse> DownloadFile(FileDownloadRequest request, AdcFile meta)
        {
            Deferred<FileDownloadResponse> d = Provider.DownloadFile(request);
            return d;
        }

        public Deferred<ContactList> GetContacts(ContactsGetRequest request)
        {
            return Provider.GetContacts(request);
        }

        public Deferred<VCFData> DownloadContact(string path)
        {
            return Provider.DownloadContact(path);
        }

        public Deferred<bool> UploadContact(MellaLor.Utilities.ElvoLix.Contacts.ContactSendRequest request)
        {
            return Provider.UploadContact(request);
        }

        public Deferred<bool> DeleteContact(string destinationHttpPath)
        {
            return Provider.DeleteContact(destinationHttpPath);
        }

        public Deferred<ContactsCustomizationResponse> GetContactsCustomization(string path)
        {
            return Provider.GetContactsCustomization(path);
        }

        public Deferred<ActivitiesGetResponse> GetActivities(string path)
        {
            return Provider.GetActivities(path);
        }

        public Deferred<TimersGetResponse> GetAllTimers(string path)
        {
            return Provider.GetAllTimers(path);
        }

        public Deferred<bool> ValidateFileUpload(string filename, string sourceFile, long filesize, FileAction fileAction, DuplicacteFileOption duplicateOption, KeepAnnotationsType keepAnnotations, bool noPathMappingNeeded = false, string destinationUrlPath = "", string sourceUrl = "", string newName = "")
        {
            return Provider.ValidateFileUpload(filename, sourceFile, filesize, fileAction, duplicateOption, keepAnnotations, noPathMappingNeeded, destinationUrlPath, sourceUrl, newName);
        }

        public Deferred<bool> MoveFile(string sourceHttpPath, string destinationHttpPath, DuplicacteFileOption duplicateOption, KeepAnnotationsType keepAnnotations, bool noPathMappingNeeded = false, string destinationURlPath = "", string sourceURL = "", string newFileName = "")
        {
            Deferred<bool> d = Provider.MoveFile(sourceHttpPath, destinationHttpPath, duplicateOption, keepAnnotations, noPathMappingNeeded, destinationURlPath, sourceURL, newFileName);

            d.AddCallback(res =>
            {
                if (res.Data) // Indicates a successful file move
                {
                    // After a move, the source folder's listings are refreshed with RefreshCache,
                    // since the file has left them. The destination's listings get UpdateOnly, as
                    // after an upload.
                    RefreshCacheItem(sourceHttpPath, FolderMetaDataRequest.CacheUsageOptions.RefreshCache);
                    RefreshCacheItem(destinationHttpPath, FolderMetaDataRequest.CacheUsageOptions.UpdateOnly);
                }
                return res;
            }
            );

            return d;
        }

        public Deferred<FileRenameResponse> RenameFile(FileRenameRequest request)
        {
            var deferred = Provider.RenameFile(request);
            deferred.AddCallback(result =>
            {
                // A rename refreshes only the source file's parent, because the renamed file stays
                // in the same folder.
                if (result.Data.IsSuccess)
                {
                    RefreshCacheItem(request.SourceFile, FolderMetaDataRequest.CacheUsageOptions.RefreshCache);
                }
                return result;
            });

            return deferred;
        }

        public Deferred<bool> CopyFile(string sourceHttpPath, string destinationHttpPath, DuplicacteFileOption duplicateOption, KeepAnnotationsType keepAnnotations, bool noPathMappingNeeded = false, string destinationURlPath = "", string sourceURL = "", string newFileName = "")
        {
            Deferred<bool> d = Provider.CopyFile(sourceHttpPath, destinationHttpPath, duplicateOption, keepAnnotations, noPathMappingNeeded, destinationURlPath, sourceURL, newFileName);

            d.AddCallback(res =>
            {
                if (res.Data) // Indicates a successful file copy
                {
                    // After a copy the source folder is unchanged, so only the destination's
                    // parent listings are refreshed.
                    RefreshCacheItem(destinationHttpPath, FolderMetaDataRequest.CacheUsageOptions.UpdateOnly);
                }
                return res;
            }
            );

            return d;
        }

        public Deferred<bool> DeleteFile(FilePaths paths)
        {
            Deferred<bool> d = Provider.DeleteFile(paths);

            d.AddCallback(res =>
            {
                if (res.Data) // Indicates a successful file delete
                {
                    // After a delete, the deleted resource's parent listings are refreshed with
                    // RefreshCache.
                    RefreshCacheItem(paths.ResourcePath, FolderMetaDataRequest.CacheUsageOptions.RefreshCache);
                }
                return res;
            }
            );

            return d;
        }

        /// <summary>
        /// Finds the parent of a given path, and asks the cache to update that item when you performt he provided action on the child.
        /// </summary>
        private void RefreshCacheItem(string childPath, FolderMetaDataRequest.CacheUsageOptions cacheUsage = FolderMetaDataRequest.CacheUsageOptions.UpdateOnly)
        {
            // The parent is the part of the child path before its last backslash. The refresh then
            // applies to every cached listing of that parent, whatever depth or resolving flag it
            // was requested with.
            string parent = childPath.StripAtLastIndexOf(@"\");

            // For a folder path with a trailing backslash, cutting at the last backslash would
            // return the folder itself. Trimming first makes "\a\b\" yield "\a" instead of "\a\b".
            if (childPath.EndsWith(@"\"))
            {
                parent = childPath.TrimEnd(@"\").StripAtLastIndexOf(@"\");
            }

            // Go through metadata cache, locate parent item(s) and refresh those according to the correct
            // cacheUsage option
            ExpiringDeferredCache cache = MetaDataCache;
            // No cache exists while disconnected and not yet built, so there is nothing to
            // refresh.
            if (cache == null)
            {
                return;
            }
            // Cached keys are compared with trailing backslashes trimmed, since the derived parent
            // has none. The match uses string.Equals, which is ordinal and case-sensitive. Several
            // keys can match when the same folder was requested with different Depth or
            // SkipFolderResolving values. ToList takes a snapshot, so the loop does not enumerate
            // the live key collection while refreshes run.
            List<FolderMetaDataRequest> possibles = cache.Keys.Where(
                dataRequest => dataRequest.Path.TrimEnd(@"\").Equals(parent))
                                                                      .ToList();

            foreach (FolderMetaDataRequest request in possibles)
            {
                // This mutates the key object itself. FolderRequestComparer ignores CacheUsage, so
                // changing it does not change which entry the key matches.
                request.CacheUsage = cacheUsage;
                cache.RefreshItem(request);
            }
        }

        public Deferred<ADCCollection[]> GetCollections(ADCCollection.ADCCollectionType type)
        {
            return Provider.GetCollections(type);
        }

        public Deferred<MattersResponse> GetMatters(MattersRequest request)
        {
            return Provider.GetMatters(request);
        }

        public Deferred<TaskCodesResponse> GetTaskCodes(TaskCodesRequest request)
        {
            return Provider.GetTaskCodes(request);
        }

        public Deferred<RateGetResponse> GetRate(RateGetRequest request)
        {
            return Provider.GetRate(request);
        }

        public Deferred<DeleteTimerResponse> DeleteTimer(DeleteTimerRequest request)
        {
            return Provider.DeleteTimer(request);
        }

        public Deferred<CreateNewTimerResponse> CreateNewTimer(CreateNewTimerRequest request)
        {
            return Provider.CreateNewTimer(request);
        }

        public Deferred<UpdateTimersResponse> UpdateTimers(UpdateTimersRequest request)
        {
            return Provider.UpdateTimers(request);
        }

        /// <summary>
        /// Uploads a CalDav object, e.g. VEVENT
        /// </summary>
        public Deferred<CalDavSendResponse> UploadCalDavItem(CalDavSendRequest request)
        {
            return Provider.UploadCalDavItem(request);
        }

        /// <summary>
        /// Downloads a CalDav object, e.g. VEVENT
        /// </summary>
        public Deferred<CalDavGetResponse> GetCalendarItems(CalDavGetRequest request)
        {
            return Provider.GetCalendarItems(request);
        }

        public Deferred<CalDavDownloadAttachmentResponse> DownloadCalendarAttachment(CalDavDownloadAttachmentRequest request)
        {
            return Provider.DownloadCalendarAttachment(request);
        }

        /// <summary>
        /// Returns a list of MattersItems within the user's mru for use with the calendar event meet context panels
        /// </summary>
        public Deferred<MattersResponse> GetRecentMatters(RecentMattersRequest request)
        {
            return Provider.GetRecentMatters(request);
        }

        /// <summary>
        /// Returns the file types associated with the given user
        /// </summary>
        public Deferred<FileTypesResponse> GetFileTypes(FileTypesRequest request)
        {
            return Provider.GetFileTypes(request);
        }

        public Deferred<ResourceSet> GetFolderMetaData(FolderMetaDataRequest request)
        {
            // Any option other than RefreshCache can be answered from the cache. RefreshCache
            // forces the entry to reload through RefreshItem.
            if (request.CacheUsage != FolderMetaDataRequest.CacheUsageOptions.RefreshCache)
            {
                // Calls the cached version of getting folder metadata
                return MetaDataCache.GetDeferred(request);
            }
            else
            {
                // Calls the non cached version of getting folder metadata
                return MetaDataCache.RefreshItem(request);
            }
        }

        public ProviderMetadata GetCalDavProviderMetadata()
        {
            return Provider.GetCalDavProviderMetadata();
        }

        public ProviderMetadata GetCalendarEventsProviderMetadata()
        {
            return Provider.GetCalendarEventsProviderMetadata();
        }
        public Features GetFeatureInfo()
        {
            return Provider.GetFeatureInfo();
        }
        public Deferred<ResourceTree> GetFolderStructure(FolderTreeRequest request)
        {
            return Provider.GetFolderStructure(request);
        }

        public Deferred<bool> DeleteCalDavItem(CalDavFilePaths request)
        {
            return Provider.DeleteCalDavItem(request);
        }

        public Deferred<bool> DeleteOrphanedFile(FilePaths request)
        {
            return Provider.DeleteOrphanedFile(request);
        }

        public Deferred<CalDavEventsByDateResponse> GetCalendarEventsByDate(CalDavEventsByDateRequest request)
        {
            return Provider.GetCalendarEventsByDate(request);
        }

        public Deferred<CalDavEventsDeltaResponse> GetCalendarEventsDelta(CalDavEventsDeltaRequest request)        
        {
            return Provider.GetCalendarEventsDelta(request);
        }

        public Deferred<CategoriesDavResponse> GetCategories(CategoriesDavRequest request)
        {
            return Provider.GetCategories(request);
        }

        /// <summary>
        /// Decides which folder requests share one cache entry.
        /// </summary>
        [Serializable]
        public class FolderRequestComparer : IEqualityComparer<FolderMetaDataRequest>
        {
            public bool Equals(FolderMetaDataRequest x, FolderMetaDataRequest y)
            {
                // CacheUsage is deliberately absent, so the same folder requested with different
                // cache options hits one entry. The Path comparison is ordinal and case-sensitive.
                // Two requests with null paths are equal.
                return x.Depth == y.Depth && x.SkipFolderResolving == y.SkipFolderResolving && x.Path == y.Path;
            }

            public int GetHashCode(FolderMetaDataRequest obj)
            {
                // A null path is hashed as an empty string so the anonymous-type hash can be
                // computed. Null and "" then share a hash while Equals treats them as different,
                // which an equality comparer allows.
                string path = obj.Path ?? "";
                // The anonymous type's hash combines the same three fields that Equals compares,
                // so equal requests always hash alike.
                return new { path, obj.Depth, obj.SkipFolderResolving }.GetHashCode();
            }

        }
    }
}
