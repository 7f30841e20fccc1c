/*
 * Wraps another resource provider and turns backslash-separated display paths into the provider's
 * own resource identifiers before file and folder calls are forwarded. Display paths are built
 * from display names, starting at a root collection. A tree keyed by full display path holds each
 * known segment and its resource; its root is the UID of the first WebDAV collection returned
 * after a connection change. When a path is not yet known, EnsureResourcePath chains folder
 * metadata requests for each unresolved segment in order, and MetadataResultUpdater adds the
 * returned resources to the tree so the next segment can be found. Once the path is resolved, the
 * operation's delegate looks it up and calls the inner provider with resource identifiers, and
 * moves, renames and deletes then drop the old entry. Calls flagged as needing no mapping, along
 * with contact, calendar, timer and billing calls, go straight through.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Text;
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

namespace CyvaVio.Desktop.Agent.ADC
{
    /// <summary>
    /// Implements the provider interface itself, so the mapper can stand wherever the inner
    /// provider was used; most members only delegate to it.
    /// </summary>
    internal class ADCResourcePathMapper : IADCResourceProvider
    {
        /// <summary>
        /// Maps full display paths such as \UID\Docs to PathMap entries holding the provider
        /// resource. It starts empty and gets its root only after a connection change that returns
        /// at least one collection.
        /// </summary>
        private readonly Tree<PathMap> _mappingTree;  
        /// <summary>
        /// Inner provider that every call is forwarded to; set once in the constructor.
        /// </summary>
        private IADCResourceProvider Provider { get; set; }

        public ADCResourcePathMapper(IADCResourceProvider provider)
        {
            // This will currently default with '\'. The tree item has been designed to handle 
            // seperators on a per call basis, so it will be easy to implement mixed slashes later
            _mappingTree = new Tree<PathMap>();
            Provider = provider;
            // This subscription is what adds the root later. Without a connection change after
            // construction the tree has no root, and mapped paths cannot be resolved.
            Provider.OnConnectionChanged += ProviderConnectionChanged;
        }

        /// <summary>
        /// Capability checks and the properties below read and write the inner provider directly;
        /// the mapper keeps no state of its own for them.
        /// </summary>
        public bool WillProvideResource(string resource)
        {
            return Provider.WillProvideResource(resource);
        }

        public bool WillProvideProductResource(PaProductFamily productFamily)
        {
            return Provider.WillProvideProductResource(productFamily);
        }

        public bool IsConnected
        {
            get { return Provider.IsConnected; }
        }

        public string Name
        {
            get { return Provider.Name; }
            set { Provider.Name = value; }
        }

        public string ClientGuid
        {
            get { return Provider.ClientGuid; }
        }

        public PaProductFamily ProductFamily
        {
            get { return Provider.ProductFamily; }
        }

        public List<ADCCollection> CurrentCollections
        {
            get { return Provider.CurrentCollections; }
        }

        public int RegistrationType
        {
            get { return Provider.RegistrationType; }
            set { Provider.RegistrationType = value; }
        }

        /// <summary>
        /// Raised with the mapper as the sender rather than the inner provider, so subscribers keep
        /// talking to the mapping layer.
        /// </summary>
        public event ConnectionChanged OnConnectionChanged;
        private void ProviderConnectionChanged(bool connectionStatus, IADCResourceProvider provider)
        {
            // Runs on every connection change, whatever the status. The collections request is
            // asynchronous, so the event below may be raised before the root exists.
            provider.GetCollections(ADCCollection.ADCCollectionType.WebDAV).AddCallback(success =>
            {
                // Only the first collection is used, and only while there is no root, so a
                // reconnect keeps the existing tree. The UID serves as both display name and
                // resource, so the root's key is the UID with a leading backslash.
                if (success.Data.Length > 0 && _mappingTree.Root == null)
                {
                    _mappingTree.AddRoot(new PathMap { NamePart = success.Data[0].UID, Type = MetaDataTypes.Folder, Resource = success.Data[0].UID});
                }
                return success;
            }, null);

            if (OnConnectionChanged != null)
            {
                OnConnectionChanged(connectionStatus, this);
            }

        }

        public void Disconnect(bool? userHasSignedOff)
        {
            Provider.Disconnect(userHasSignedOff);
        }

        public Deferred<bool> Connect(IAccessTokenProvider tokenProvider)
        {
            return Provider.Connect(tokenProvider);
        }

        public Deferred<FileDownloadResponse> DownloadFile(FileDownloadRequest fileDownloadRequest)
        {
            // Same as the two-argument overload with no file metadata.
            return DownloadFile(fileDownloadRequest, null);
        }

        public Deferred<FileDownloadResponse> DownloadFile(FileDownloadRequest request, AdcFile meta)
        {
            // NoPathMappingNeeded means Source is already a provider location. Otherwise Source is
            // resolved, and a clone of the request carries the resource, so the caller's request
            // keeps its display path.
            if (request.NoPathMappingNeeded)
                return Provider.DownloadFile(request, meta);
            return EnsureResourcePath(request.Source, (path) =>
            {
                TreeItem<PathMap> adcResource = _mappingTree.Get(path);

                FileDownloadRequest newRequest = request.Clone();
                newRequest.Source = adcResource.Item.Resource;
                return Provider.DownloadFile(newRequest, meta);
            });
        }

        /// <summary>
        /// Contact, activity and timer calls are forwarded unchanged, without any tree lookup.
        /// </summary>
        public Deferred<ContactList> GetContacts(ContactsGetRequest request)
        {
            return Provider.GetContacts(request);
        }

        public Deferred<VCFData> DownloadContact(string path)
        {
            return Provider.DownloadContact(path);
        }

        public Deferred<bool> UploadContact(ContactSendRequest request)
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

        public Deferred<bool> ValidateFileUpload(string filename, string sourceFile, long filesize,
            FileAction fileAction, DuplicacteFileOption duplicateOption,
            KeepAnnotationsType keepAnnotations, bool noPathMappingNeeded, string destinationUrlPath, string sourceUrl, string newName)
        {
            // Name the file gets in the destination folder: newName when the duplicate option is
            // Rename and newName is not empty, otherwise the file name from filename. Example:
            // filename \UID\Docs\a.pdf with Rename and newName b.pdf gives b.pdf; with any other
            // option it gives a.pdf.
            string destinationHttpPath = (duplicateOption == DuplicacteFileOption.Rename && !string.IsNullOrEmpty(newName)) ? System.IO.Path.GetFileName(newName) : System.IO.Path.GetFileName(filename);
            if (noPathMappingNeeded)
            {
                // When the action is not an upload, the destination folder URL is passed in place
                // of sourceFile.
                if (fileAction != FileAction.Upload)
                {
                    sourceFile = destinationUrlPath;
                }
                // The destination URL is the folder URL, a slash and the escaped name; for "my
                // file.pdf" the tail is "/my%20file.pdf".
                return Provider.ValidateFileUpload(filename, sourceFile, filesize, fileAction, duplicateOption, keepAnnotations, noPathMappingNeeded, destinationUrlPath + "/" + Uri.EscapeDataString(destinationHttpPath), sourceUrl, newName);
            }
            else
            {
                // Parent folder of the destination: everything before the last backslash. filename
                // must contain a backslash, or Substring receives -1 and throws before any
                // deferred is returned.
                var resourcePath = filename.Substring(0, filename.LastIndexOf('\\'));
                return EnsureResourcePath(resourcePath, path =>
                {
                    TreeItem<PathMap> adcResource = _mappingTree.Get(path);
                    // For actions other than upload, sourceFile is also a display path. It is
                    // resolved in a nested step once the destination folder is known, so both
                    // resources are mapped before validating.
                    if (fileAction != FileAction.Upload)
                    {
                        return EnsureResourcePath(sourceFile, (result) =>
                        {
                            TreeItem<PathMap> s = _mappingTree.Get(result);
                            // Mapped calls send the destination as the folder's resource, a
                            // backslash and the name, with empty URLs and the no-mapping flag
                            // cleared.
                            return Provider.ValidateFileUpload(adcResource.Item.Resource.EnsureEndsWith("\\") + destinationHttpPath, s.Item.Resource, filesize, fileAction, duplicateOption, keepAnnotations, false, "", "", newName);
                        });
                    }
                    return Provider.ValidateFileUpload(adcResource.Item.Resource.EnsureEndsWith("\\") + destinationHttpPath, sourceFile, filesize, fileAction, duplicateOption, keepAnnotations, false, "", "", newName);
                });
            }
        }

        public Deferred<bool> UploadFile(string localPath, string sourcePath, string destinationPath, string unreadMsg,
            DateTime creationDate, DateTime lastModifiedDate, DuplicacteFileOption duplicateOption, bool noPathMappingNeeded = false, string destinationUrlPath = "")
        {
            // Step one, resolve destination to ADC objects
            var resourcePath = destinationPath.Substring(0, destinationPath.LastIndexOf('\\'));
            var destinationHttpPath = System.IO.Path.GetFileName(destinationPath);
            // resourcePath is computed before this branch, so destinationPath needs a backslash
            // even when no mapping is needed.
            if (noPathMappingNeeded)
            {
                // In the unmapped branch the file name goes unescaped into the destination path
                // argument and escaped into the URL argument.
                return Provider.UploadFile(localPath, sourcePath, destinationUrlPath + "/" + destinationHttpPath, unreadMsg, creationDate, lastModifiedDate, duplicateOption, noPathMappingNeeded, destinationUrlPath + "/" + Uri.EscapeDataString(destinationHttpPath));
            }
            else
            {
                // Only the parent folder is resolved, since the uploaded file is not in the tree
                // yet.
                return EnsureResourcePath(resourcePath, path =>
                {
                    TreeItem<PathMap> adcResource = _mappingTree.Get(path);
                    return Provider.UploadFile(localPath, sourcePath, adcResource.Item.Resource.EnsureEndsWith("\\") + destinationHttpPath, unreadMsg, creationDate, lastModifiedDate, duplicateOption, false, "");
                });
            }
        }

        public Deferred<ResourceSet> CreateFolder(FolderCreateItem item)
        {
            // A destination URL means the folder can be created without any mapping.
            if (!string.IsNullOrEmpty(item.DestinationUrl))
                return Provider.CreateFolder(item);
            // parentWebpath is used both to resolve the parent and, after the provider answers, as
            // the updater's key, so both steps refer to the same tree entry.
            var parentWebpath = item.RemoveProviderName(Provider.Name, item.ParentWebPath);
            return EnsureResourcePath(parentWebpath, (path) =>
            {
                TreeItem<PathMap> adcResource = _mappingTree.Get(path);
                // Writes the provider location onto the caller's item itself: the parent's
                // resource, a backslash and the folder name.
                item.AdcCWebPath = adcResource.Item.Resource.EnsureEndsWith("\\") + item.FolderName;
                Deferred<ResourceSet> d = Provider.CreateFolder(item);
                // Once the provider answers, the returned resources are merged under the parent,
                // so the new folder is mapped without another lookup.
                MetadataResultUpdater result = new MetadataResultUpdater(_mappingTree, parentWebpath);
                d.AddCallback(result.OnFolderRequestSuccess, null);
                return d;
            });
        }

        public Deferred<bool> MoveFile(string sourceHttpPath, string destinationHttpPath, DuplicacteFileOption duplicateOption, KeepAnnotationsType keepAnnotations, bool noPathMappingNeeded = false, string destinationUrlPath = "", string sourceURL = "", string newFileName = "")
        {
            // The file name is taken from the destination; only its parent folder is mapped.
            var fileName = System.IO.Path.GetFileName(destinationHttpPath);
            if (noPathMappingNeeded)
            {
                return Provider.MoveFile(sourceHttpPath, destinationHttpPath, duplicateOption, keepAnnotations, noPathMappingNeeded, destinationUrlPath + "/" + Uri.EscapeDataString(fileName), sourceURL, newFileName);
            }
            else
            {
                // Only the source path is resolved. The destination's parent must already be in
                // the tree, or Get throws inside this callback.
                return EnsureResourcePath(sourceHttpPath, (sourcePath) =>
                {
                    TreeItem<PathMap> source = _mappingTree.Get(sourcePath);
                    var parent = destinationHttpPath.Substring(0, destinationHttpPath.LastIndexOf('\\'));
                    TreeItem<PathMap> destination = _mappingTree.Get(parent);
                    return Provider.MoveFile(source.Item.Resource, destination.Item.Resource.EnsureEndsWith("\\") + fileName, duplicateOption, keepAnnotations, false, "", "", newFileName).AddCallback(result =>
                    {
                        // After a successful move, the source entry and all its descendants leave
                        // the tree, because the old display path no longer names anything. The new
                        // location is not added; it is resolved on its next use.
                        _mappingTree.Remove(sourcePath);
                        return result;
                    }, null);
                });
            }
        }

        public Deferred<FileRenameResponse> RenameFile(FileRenameRequest request)
        {
            // The delegate receives the resolved source path.
            return EnsureResourcePath(request.SourceFile, delegate(string destination)
            {
                TreeItem<PathMap> source;
                // A failed lookup becomes a failed deferred instead of an exception.
                try
                {
                    source = _mappingTree.Get(destination);
                }
                catch (Exception e)
                {
                    var df = new Deferred<FileRenameResponse>();
                    df.DoErrbacks(e);
                    return df;
                }
                // A clone keeps the caller's request on its display path.
                FileRenameRequest newRequest = request.Clone();
                newRequest.SourceFile = source.Item.Resource;
                return Provider.RenameFile(newRequest).AddCallback(result =>
                    {
                        // The old display path is removed after success, so later calls resolve
                        // the new name through the provider. request.SourceFile is the same string
                        // that was passed to EnsureResourcePath.
                        _mappingTree.Remove(request.SourceFile);
                        return result;
                    }, null);
            });
        }

        public Deferred<bool> CopyFile(string sourceHttpPath, string destinationHttpPath, DuplicacteFileOption duplicateOption, KeepAnnotationsType keepAnnotations, bool noPathMappingNeeded = false, string destinationUrlPath = "", string sourceURL = "", string newFileName = "")
        {
            var fileName = System.IO.Path.GetFileName(destinationHttpPath);
            if (noPathMappingNeeded)
            {
                // In the unmapped branch the destination path already holds the file name and is
                // passed on as it is.
                return Provider.CopyFile(sourceHttpPath, destinationHttpPath, duplicateOption, keepAnnotations, noPathMappingNeeded, destinationUrlPath + "/" + Uri.EscapeDataString(fileName), sourceURL, newFileName);
            }
            else
            {
                // Same resolution as MoveFile, but the tree is left unchanged because the source
                // still exists.
                return EnsureResourcePath(sourceHttpPath, (sourcePath) =>
                {
                    TreeItem<PathMap> source = _mappingTree.Get(sourcePath);
                    var parent = destinationHttpPath.Substring(0, destinationHttpPath.LastIndexOf('\\'));
                    TreeItem<PathMap> destination = _mappingTree.Get(parent);
                    return Provider.CopyFile(source.Item.Resource, destination.Item.Resource.EnsureEndsWith("\\") + fileName, duplicateOption, keepAnnotations, false, "", "", newFileName);
                });
            }
        }

        public Deferred<bool> DeleteFile(FilePaths paths)
        {
            // A source URI lets the provider delete directly, without a tree lookup.
            if (!string.IsNullOrEmpty(paths.SourceURI))
                return Provider.DeleteFile(paths);
            return EnsureResourcePath(paths.ResourcePath, delegate(string destination)
                {
                    TreeItem<PathMap> request;
                    try
                    {
                        // A path that cannot be found after resolution counts as already deleted
                        // and reports success without calling the provider.
                        request = _mappingTree.Get(destination) as TreeItem<PathMap>;
                    } catch {
                        return Deferred<bool>.Success(true); 
                    }
                    var resource = request.Item.Resource;
                    // The resource replaces the display path and the file system path is kept.
                    // After success, the entry and its descendants are dropped from the tree.
                    return Provider.DeleteFile(new FilePaths(resource, paths.FileSystemPath)).AddCallback(result =>
                    {
                        _mappingTree.Remove(destination);
                        return result;
                    }, null);
                });
        }

        public Deferred<bool> DeleteOrphanedFile(FilePaths request)
        {
            return Provider.DeleteOrphanedFile(request);
        }
        
        public Deferred<ADCCollection[]> GetCollections(ADCCollection.ADCCollectionType type)
        {
            return Provider.GetCollections(type);
        }

        public Deferred<MattersResponse> GetMatters(MattersRequest request)
        {
            return Provider.GetMatters(request);
        }

        public Deferred<CategoriesDavResponse> GetCategories(CategoriesDavRequest request)
        {
            return Provider.GetCategories(request);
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

        public Deferred<MattersResponse> GetRecentMatters(RecentMattersRequest request)
        {
            return Provider.GetRecentMatters(request);
        }

        public Deferred<FileTypesResponse> GetFileTypes(FileTypesRequest request)
        {
            return Provider.GetFileTypes(request);
        }

        public Deferred<CalDavSendResponse> UploadCalDavItem(CalDavSendRequest request)
        {
            return Provider.UploadCalDavItem(request);
        }

        public Deferred<bool> DeleteCalDavItem(CalDavFilePaths request)
        {
            return Provider.DeleteCalDavItem(request);
        }

        public Deferred<CalDavGetResponse> GetCalendarItems(CalDavGetRequest request)
        {
            return Provider.GetCalendarItems(request);
        }

        public Deferred<CalDavDownloadAttachmentResponse> DownloadCalendarAttachment(CalDavDownloadAttachmentRequest request)
        {
            return Provider.DownloadCalendarAttachment(request);
        }

        public Deferred<ResourceTree> GetFolderStructure(FolderTreeRequest request)
        {
            // Unlike the other mapped calls, this one does not resolve missing segments.
            // request.Path must already be in the tree, or Get throws a 404
            // ServiceRequestException synchronously.
            TreeItem<PathMap> adcResource = _mappingTree.Get(request.Path);
            FolderTreeRequest newRequest = new FolderTreeRequest
            {
                Path = adcResource.Item.Resource,
                RefreshCache = request.RefreshCache,
                FoldersOnly = request.FoldersOnly,
                MatterId = request.MatterId,
                MatterUrl = request.MatterUrl
            };
            Deferred<ResourceTree> def = Provider.GetFolderStructure(newRequest);
            // The callback rewrites the returned tree in place so each node carries its display
            // path.
            def.AddCallback(success => GetFolderStructureSuccess(success, adcResource, newRequest), null);
            return def;
        }

        private DeferredResult<ResourceTree> GetFolderStructureSuccess(DeferredResult<ResourceTree> resource, TreeItem<PathMap> adcResource, FolderTreeRequest request)
        {
            // The returned tree's root ID is set to the matter ID from the request.
            resource.Data.RootItemId = request.MatterId;
            // Resolve the resource tree back into our tree, or create a new leaf for the resource
            resource.Data.Walk((parent, item) => {
                if (parent == null)
                {
                    // It's the root request (ie the one we made). This should already
                    // exist in our tree. Just give the path to the caller
                    item.Path = _mappingTree.GetFullName(adcResource);
                    return adcResource;
                }

                // We already have the parent from the previous walk, since this is an empty list
                TreeItem<PathMap> pParent = parent as TreeItem<PathMap>;
                // Children are matched by resource URI, not by name, so a renamed folder keeps its
                // entry and only takes the new display name.
                TreeItem<PathMap> exists = pParent.Children.Find(ch => ch.Item.Resource == item.Uri);
                if (exists != null)
                {
                    exists.Item.NamePart = item.DisplayName;
                    item.Path = _mappingTree.GetFullName(exists);
                    return exists;
                }
                // Any node not yet known is added as a folder entry under the matched parent.
                TreeItem<PathMap> newLeaf = _mappingTree.Add(pParent, new PathMap { NamePart = item.DisplayName, Type = MetaDataTypes.Folder, Resource = item.Uri });
                item.Path = _mappingTree.GetFullName(newLeaf);
                return newLeaf;
            });
            return resource;
        }

        /// <summary>
        /// Work that runs once a path is resolved; it receives the path it was called with.
        /// </summary>
        private delegate Deferred<T> Implementation<T>(string path);

        /// <summary>
        /// Attempts to resolve a Java ADC path mapping. If all parts of the tree but the tail has been resolved
        /// successfully, we may attempt resolution of the last part of the tree (using the remaining results
        /// as a method to validate a file or folder exists). 
        /// </summary>
        /// <param name="path"></param>
        /// <param name="impl"></param>
        /// <returns></returns>
        private Deferred<T> EnsureResourcePath<T>(string path, Implementation<T> impl)
        {
            // The returned deferred is separate from the lookup chain. It receives only impl's
            // outcome or a lookup error.
            Deferred<T> deferred = new Deferred<T>();
            try
            {
                // Starts as an already-succeeded deferred, so a path that is already mapped runs
                // impl at once.
                Deferred<ResourceSet> d = Deferred<ResourceSet>.Success(new ResourceSet());

                TreeItem<PathMap> tItem;
                // A path found in the tree runs impl without any provider request.
                if (!_mappingTree.TryGet(path, out tItem))
                {
                    d = BuildPathCallbacks(path, deferred);
                }
                d.AddCallback(delegate(DeferredResult<ResourceSet> success) {
                    // impl's success or failure is copied to the outer deferred.
                    Deferred<T> implDeferred = impl(path);
                    implDeferred.AddCallback(delegate(DeferredResult<T> implsuccess)
                    {
                        deferred.DoCallbacks(implsuccess);
                        return implsuccess;
                    }, delegate(DeferredError<T> implfail)
                    {
                        deferred.DoErrbacks(implfail);
                        return implfail;
                    });
                    return success;
                }, delegate(DeferredError<ResourceSet> fail)
                {
                    // A failed segment lookup fails the outer deferred with the same exception,
                    // and impl is not called.
                    deferred.DoErrbacks(new DeferredError<T>(fail.Exception));
                    return fail;
                });
            }
            catch (Exception e)
            {
                // Exceptions thrown while setting up are delivered as an errback rather than
                // thrown to the caller.
                deferred.DoErrbacks(new DeferredError<T>(e));
            }
            return deferred;
        }
        /// <summary>
        /// Builds a chain that loads metadata for every segment of path, from the first segment not
        /// usable in the tree down to the last one.
        /// </summary>
        private Deferred<ResourceSet> BuildPathCallbacks<T>(string path, Deferred<T> deferred)
        {
            // Using unix '/' as a seperator to simplify java providers with go mapping-style paths.
            var parts = path.Split(new[] {'/', '\\'}, 40, StringSplitOptions.RemoveEmptyEntries);
            // Splits on either slash into at most 40 parts and drops empty parts, so a leading
            // backslash gives no empty first part.
            Queue<string> squeue = new Queue<string>(parts);
            // Tree keys start with a backslash, so rebuilding starts from one.
            string rebuilt = "\\";
            
            // Queue callbacks for each path part 
            Deferred<ResourceSet> d = Deferred<ResourceSet>.Success(new ResourceSet());
           
            // In case access is denied etc, don't keep iterating callbacks.
            d.AddErrorback((fail) =>
            {
                deferred.DoErrbacks(new DeferredError<T>(fail.Exception));
                return fail;
            });
            
            // First loop: skips the prefix that is already mapped. A segment stops the walk when
            // it is missing, or when it is a folder with no children yet, because those children
            // still need loading. Example: with only the root \UID known, \UID\A\B stops at UID,
            // since the root has no children.
            while (squeue.Count > 0)
            {
                string check = squeue.Peek();
                if (!string.IsNullOrEmpty(check))
                {
                    string path2 = (rebuilt.EnsureEndsWith("\\") + check);
                    TreeItem<PathMap> item;
                    if (!_mappingTree.TryGet(path2, out item) || (item.Item.IsFolder && item.Children.Count <= 0))
                    {
                        break;
                    }
                    squeue.Dequeue();
                    rebuilt = path2;
                }
            }

            // Second loop: queues one CallbackPathItem per remaining segment, including the last.
            // In the example, \UID, \UID\A and \UID\A\B are fetched in that order, and each fetch
            // adds the next segment to the tree that the following step's Get needs.
            while (squeue.Count > 0)
            {
                string item = squeue.Dequeue();
                if (!string.IsNullOrEmpty(item))
                {
                    rebuilt = rebuilt.EnsureEndsWith("\\") + item;
                    // Each iteration gets its own copy, so each callback sees its own path rather
                    // than the final value of rebuilt.
                    var rebuilt1 = rebuilt;
                    d.AddCallback(success => CallbackPathItem(rebuilt1), null);
                }
            }
            return d;
        }

        /// <summary>
        /// Fetches metadata for one mapped entry, preferring the cache: its children for a folder,
        /// only the item itself for a file. The path must already be in the tree; the step before
        /// this one adds it.
        /// </summary>
        private Deferred<ResourceSet> CallbackPathItem(string path)
        {
            MetadataResultUpdater result = new MetadataResultUpdater(_mappingTree, path);
            PathMap thisItem = _mappingTree.Get(path).Item;
            Deferred<ResourceSet> d = Provider.GetFolderMetaData(new FolderMetaDataRequest(thisItem.Resource, FolderMetaDataRequest.CacheUsageOptions.Prefer, thisItem.IsFolder ? FolderMetaDataRequest.DepthTypes.Children : FolderMetaDataRequest.DepthTypes.Zero, false, "", !thisItem.IsFolder));
            // Merges the results under this entry.
            d.AddCallback(result.OnFolderRequestSuccess, null);
            return d;
        }

        /// <summary>
        /// Tree payload for a provider resource, named by its display name.
        /// </summary>
        private static PathMap GetNewTreeItemFromResource(Resource resource)
        {
            return new PathMap { NamePart = resource.DisplayName, Resource = resource.Uri, Type = resource.MetaDataType };
        }

        // Will receive translated paths. Needs to understand that
        public Deferred<ResourceSet> GetFolderMetaData(FolderMetaDataRequest request)
        {
            // Flagged requests go straight through, and their results are not merged into the
            // tree.
            if (request.NoPathMappingNeeded)
                return Provider.GetFolderMetaData(request);
            return EnsureResourcePath(request.Path, (path) =>
            {
                TreeItem<PathMap> adcResource = _mappingTree.Get(request.Path);
                // The new request keeps the caller's cache, depth, folder-resolving and
                // background-load options but points at the resource.
                FolderMetaDataRequest folderMetaDataRequest = new FolderMetaDataRequest(adcResource.Item.Resource, request.CacheUsage, request.Depth, false, "", request.SkipFolderResolving, request.UseBackgroundLoad);
                Deferred<ResourceSet> d = Provider.GetFolderMetaData(folderMetaDataRequest);
                // Merging under request.Path gives each returned resource a display path.
                MetadataResultUpdater result = new MetadataResultUpdater(_mappingTree, request.Path);
                d.AddCallback(result.OnFolderRequestSuccess, null);
                return d;
            });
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

        public Deferred<CalDavEventsByDateResponse> GetCalendarEventsByDate(CalDavEventsByDateRequest request)
        {
            return Provider.GetCalendarEventsByDate(request);
        }

        public Deferred<CalDavEventsDeltaResponse> GetCalendarEventsDelta(CalDavEventsDeltaRequest request)
        {
            return Provider.GetCalendarEventsDelta(request);
        }

        /// <summary>
        /// Merges one metadata response into the tree under a given path and returns resources
        /// whose Path is their tree key. The path must be in the tree when the response arrives, or
        /// Get throws.
        /// </summary>
        private class MetadataResultUpdater
        {
            private Tree<PathMap> _tree;
            private string _item;

            internal MetadataResultUpdater(Tree<PathMap> tree, string item)
            {
                _tree = tree;
                _item = item;
            }

            internal DeferredResult<ResourceSet> OnFolderRequestSuccess(DeferredResult<ResourceSet> success)
            {
                // Path is set on the results of Clone. The new set holds only those results and
                // Expires.
                ResourceSet newset = new ResourceSet {Expires = success.Data.Expires};
                List<Resource> resources = new List<Resource>();
                TreeItem<PathMap> tparent = _tree.Get(_item);
                foreach (var resource in success.Data.Resources)
                {
                    Resource res = resource.Clone();
                    resources.Add(res);
                    // The queried entry itself can come back among its own results.
                    if (resource.Uri == tparent.Item.Resource)
                    {
                        // One of our children is actually ourself. Update display name if necessary
                        if (resource.DisplayName != tparent.Name && tparent.Parent != null)
                        {
                            PathMap model = GetNewTreeItemFromResource(resource);
                            TreeItem<PathMap> newTparent = _tree.Add(tparent.Parent, model);
                            res.Path = _tree.GetFullName(newTparent);
                            tparent = newTparent;
                        }
                        res.Path = _tree.GetFullName(tparent);
                        continue;
                    }
                    // Other resources are matched to existing children by display name.
                    TreeItem<PathMap> exists = tparent.Children.FirstOrDefault(ch => ch.Item.NamePart == resource.DisplayName);
                    if (exists != null)
                    {
                        // Same name but a different URI: a new entry is added, and Add replaces
                        // the same-named child both in the parent's list and in the key map.
                        if (exists.Item.Resource != resource.Uri)
                        {
                            // Moved the name to another item. This should really become an overwrite,
                            // but we don't have enough to model that yet
                            PathMap model = GetNewTreeItemFromResource(resource);
                            TreeItem<PathMap> newTparent = _tree.Add(tparent, model);                            
                            res.Path = _tree.GetFullName(newTparent);
                        }
                        else
                        {
                            // name in place
                            exists.Item.NamePart = resource.DisplayName;
                            res.Path = _tree.GetFullName(exists);
                        }
                        continue;
                    }
                    // Names not yet present become new children.
                    PathMap childModel = GetNewTreeItemFromResource(resource);
                    TreeItem<PathMap> child = _tree.Add(tparent, childModel);
                    res.Path = _tree.GetFullName(child);
                }
                newset.Resources = resources.ToArray();
                return new DeferredResult<ResourceSet>(newset);
            }
        }
        
        /// <summary>
        /// Tree payload: one display-name segment, the provider resource it stands for, and its
        /// metadata type.
        /// </summary>
        internal class PathMap : TreeItem
        {
            public string NamePart { get; set; }
            public string Resource { get; set; }
            public MetaDataTypes Type { get; set; }

            public override string ToString() 
            {
                return NamePart;
            }

            /// <summary>
            /// Type is a flag set; any value that has the Folder bit counts as a folder.
            /// </summary>
            public bool IsFolder
            {
                get { return (Type & MetaDataTypes.Folder) == MetaDataTypes.Folder; }
            }

            /// <summary>
            /// Appends the segment with the separator in front unless NamePart already starts with
            /// it. Joined root first, segments form keys such as \UID\Docs.
            /// </summary>
            public void GetName(StringBuilder builder, string seperator = "\\")
            {
                builder.Append(NamePart.EnsureStartsWith(seperator));
            }
        }

        /// <summary>
        /// Concurrent tree structure.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        internal class Tree<T> where T : TreeItem
        {
            /// <summary>
            /// Every entry is keyed by its full display path, so lookups never walk the tree.
            /// </summary>
            private readonly ConcurrentDictionary<string, TreeItem<T>> _treeItems = new ConcurrentDictionary<string, TreeItem<T>>();
            /// <summary>
            /// Separator used to build every key. The default backslash matches the paths the
            /// mapper builds.
            /// </summary>
            public Tree(string seperator = "\\")
            {
                SegmentSeperator = seperator;
            }

            /// <summary>
            /// The tree has a single root; AddRoot replaces any previous one.
            /// </summary>
            public TreeItem<T> Root { get; private set; }

            public bool TryGet(string name, out TreeItem<T> item)
            {
                return _treeItems.TryGetValue(name, out item); 
            }

            /// <summary>
            /// A missing name throws ServiceRequestException with 404; TryGet is the form that does
            /// not throw.
            /// </summary>
            public TreeItem<T> Get(string name)
            {
                TreeItem<T> outit;
                if (_treeItems.TryGetValue(name, out outit))
                {
                    return outit;
                }

                throw new ServiceRequestException(404, string.Format("Could not resolve in tree. Name: {0}", name));
            }

            /// <summary>
            /// The root has no parent, so its key is just its name with a leading separator.
            /// </summary>
            public TreeItem<T> AddRoot(T item)
            {
                Root = new TreeItem<T>(item, null);
                Root.Index = GetFullName(Root);
                _treeItems[Root.Index] = Root;
                return Root;
            }

            /// <summary>
            /// A child with the same name replaces the old one in the parent's list, and the key
            /// map then points at the new child.
            /// </summary>
            public TreeItem<T> Add(TreeItem<T> parent, T item)
            {
                if (parent == null) throw new ArgumentNullException("parent");
                TreeItem<T> child = new TreeItem<T>(item, parent);
                child.Index = GetFullName(child);
                TreeItem<T> exists = parent.Children.Find(i => i.Name == child.Name);
                if (exists != null)
                {
                    // We have a child with the same name, but different head
                    parent.Children.Remove(exists);
                }
                parent.Children.Add(child);
                _treeItems[child.Index] = child;
                return child;
            }

            /// <summary>
            /// Throws the 404 from Get when the path is unknown.
            /// </summary>
            public bool Remove(string item)
            {
                return Remove(Get(item));
            }
            
            /// <summary>
            /// Removes descendants first, then detaches the item from its parent and drops its key;
            /// Index is cleared afterwards. Always returns true.
            /// </summary>
            public bool Remove(TreeItem<T> item)
            {
                // Just walk the tree and remove (recursively removing children)
                List<TreeItem<T>> children = new List<TreeItem<T>>(item.Children);
                foreach (var child in children)
                {
                    Remove(child);
                }
                if (item.Parent != null)
                {
                    item.Parent.Children.Remove(item);
                }
                TreeItem<T> outit;
                _treeItems.TryRemove(item.Index, out outit);
                item.Index = null;
                return true;
            }

            /// <summary>
            /// Adds only children not already present and re-parents them. Existing children stay,
            /// and the key map is not changed.
            /// </summary>
            public bool ReplaceChildren(TreeItem<T> parent, List<TreeItem<T>> children)
            {
                List<TreeItem<T>> copy = new List<TreeItem<T>>(parent.Children);
                foreach (var child in children)
                {
                    if (!copy.Contains(child))
                    {
                        parent.Children.Add(child);
                        child.Parent = parent;
                    }
                }
                return true;
            }

            public bool ReplaceChildren(string parent, List<TreeItem<T>> children)
            {
                var item = Get(parent);
                return ReplaceChildren(item, children);
            }

            public string SegmentSeperator { get; set; }
            /// <summary>
            /// Full key of an entry, built from the root down with the tree's separator.
            /// </summary>
            public string GetFullName(TreeItem<T> item)
            {
                StringBuilder builder = new StringBuilder();
                return item.GetFullPath(builder, SegmentSeperator).ToString();
            }

        }

        internal interface TreeItem
        {
            void GetName(StringBuilder builder, string seperator = "\\");
        }

        /// <summary>
        /// Node wrapper holding the payload, the parent link, the child list and the entry's key in
        /// the tree map.
        /// </summary>
        internal class TreeItem<T> where T : TreeItem
        {
            public T Item { get; private set; }
            public TreeItem<T> Parent { get; internal set; }
            public List<TreeItem<T>> Children { get; private set; }
            /// <summary>
            /// Key under which the tree stores the entry; null after removal.
            /// </summary>
            public string Index { get; internal set; }
            public string Name
            {
                // Name is the payload's ToString, which for PathMap is NamePart.
                get { return Item.ToString(); }
            }

            /// <summary>
            /// Culture-sensitive comparison of names, usable as a Comparison for sorting.
            /// </summary>
            public static int Comparer(TreeItem<T> a, TreeItem<T> b)
            {
                return String.Compare(a.Name, b.Name);
            }

            /// <summary>
            /// Recurses to the root first, so segments are appended root first.
            /// </summary>
            public StringBuilder GetFullPath(StringBuilder builder, string seperator = "\\")
            {
                if (this.Parent != null)
                {
                    Parent.GetFullPath(builder, seperator);
                }
                this.Item.GetName(builder, seperator);
                return builder;
            }

            public TreeItem(T item, TreeItem<T> parent)
            {
                Item = item;
                Parent = parent;
                Children = new List<TreeItem<T>>();
            }
        }
    }
}
