/*
 * Turns lists of file move requests into queued uploads in the background. One shared instance,
 * created on first use, listens for FolderTreeCreator's folder-created event. Each batch runs on a
 * thread-pool thread under one static lock: files become FileUploadItems in PersistentQueue, while
 * copied or uploaded directories go to FolderTreeCreator. When a folder is created, the handler
 * can first refresh the parent's metadata, then lists the local folder's subfolders and files and
 * queues each set as a new batch after a length precheck.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using MellaLor.Utilities;
using MellaLor.Utilities.Helpers;
using MellaLor.Utilities.ElvoLix.Files;
using CyvaVio.Desktop.Agent.InfoQuery;

namespace CyvaVio.Desktop.Agent.ADC.Files
{
    public class FileQueueLoader
    {
        /// <summary>
        /// Static, so batches from every pool thread are serialized, including the child batches
        /// that CreateChildren queues.
        /// </summary>
        private static readonly object _processLock = new object();

        // ReSharper disable once InconsistentNaming
        private static FileQueueLoader _QueueLoader;

        //This should not be used directly because there are sub items to the queue... use QueueFileUploads
        private FileQueueLoader()
        {
            FolderTreeCreator.FolderCreatedEvent += new FolderCreatedHandler(OnFolderCreated);
        }

        ~FileQueueLoader()
        {
            // A new delegate for the same instance and method compares equal, so this removes the
            // handler the constructor added.
            FolderTreeCreator.FolderCreatedEvent -= new FolderCreatedHandler(OnFolderCreated);
        }

        public static void Start()
        {
            if (_QueueLoader == null)
            {
                _QueueLoader = new FileQueueLoader();
            }
        }

        public static void QueueFileUploads(List<FileMoveRequest> moveRequests)
        {
            if (_QueueLoader == null)
            {
                _QueueLoader = new FileQueueLoader();
            }
            // The caller returns at once and the list is read later on a pool thread, so it should
            // not be changed after this call.
            ThreadPool.QueueUserWorkItem(_QueueLoader.InternalProcess, moveRequests);
        }

        /// <summary>
        /// Files are queued directly; a directory only leads to work when its action is Copy or
        /// Upload (a dropped local folder), and other directory actions are dropped.
        /// </summary>
        private void InternalProcess(object threadContext)
        {
            var moveRequests = (List<FileMoveRequest>)threadContext;

            // The whole batch is handled under the lock, so batches processed here never
            // interleave their entries in the queue.
            lock (_processLock)
            {
                moveRequests.ForEach(request =>
                {
                    if (request.Type != IOTypes.Directory)
                    {
                        var ufi = new FileUploadItem(request.Source,
                                                     request.Destination,
                                                     request.UnreadMsg,
                                                     request.CreationDate,
                                                     request.Action,
                                                     request.DuplicateAction,
                                                     request.KeepAnnotations,
                                                     request.UploadSnapshotAction,
                                                     request.UploadFailureDirectory,
                                                     null,  //This is not needed anymore, we are putting one create item in each tree...
                                                     request.EmailMoveSource,
                                                     request.EmailDestination,
                                                     request.NoPathMappinNeeded,
                                                     request.DestinationUrlPath,
                                                     request.SourceUrl,
                                                     request.NewFileName);
                        PersistentQueue.EnQueue(ufi);
                        // This return ends only the current lambda call; ForEach moves on to the
                        // next request.
                        return;
                    }

                    if (request.Action == FileAction.Copy || request.Action == FileAction.Upload)
                    {
                        var requests = new List<FileMoveRequest>{ request };
                        FolderTreeCreator.CreateFolderTree(requests);
                    }
                });
            }
        }

        /// <summary>
        /// Runs when FolderTreeCreator reports a created folder. With RefreshFolder set, children
        /// are queued only after the parent's single-level metadata request succeeds; on failure
        /// the error is returned and no children are queued.
        /// </summary>
        private void OnFolderCreated(FolderCreateItem item, IADCResourceProvider provider)
        {
            // refresh parent while doing MoveFileRequestCollection if there are sub-folders, so that we don't recreate the folder or value of file version being incorrect on upload
            if (item.RefreshFolder)
            {
                // Inside this branch RefreshFolder is always true, so the request always uses
                // DoNotCheckCache.
                var folderRequest = new FolderMetaDataRequest(item.ParentWebPath,
                     (item.RefreshFolder ? FolderMetaDataRequest.CacheUsageOptions.DoNotCheckCache : FolderMetaDataRequest.CacheUsageOptions.CacheOnly),
                    FolderMetaDataRequest.DepthTypes.SingleLevel);
                var processor = new FolderInfoRequestProcessor();
                var deferred = processor.Process(folderRequest, provider);

                deferred.AddCallback(success =>
                {
                    CreateChildren(item, provider);
                    return success;
                }, fail =>
                {
                    return fail;
                });
            }
            else
            {
                CreateChildren(item, provider);
            }

           
        }

        private void CreateChildren(FolderCreateItem item, IADCResourceProvider provider)
        {
            // Directories and files are listed separately so each list holds one type, which
            // CreateFileMoveRequestListFromFiles relies on.
            var folderEntries = Directory.GetDirectories(item.LocalPath);
            // Recurse into subdirectories of this directory. 
            var fileEntries = Directory.GetFiles(item.LocalPath);

            // These checks also keep empty arrays away from the builder, which reads the first
            // entry.
            if (folderEntries.Any())
            {
                ThreadPool.QueueUserWorkItem(InternalProcess, CreateFileMoveRequestListFromFiles(folderEntries, item, provider));
            }

            if (fileEntries.Any())
            {
                ThreadPool.QueueUserWorkItem(InternalProcess, CreateFileMoveRequestListFromFiles(fileEntries, item, provider));
            }
        }

        /// <summary>
        /// The first entry's type is used for every request, so callers pass only files or only
        /// directories, never an empty array. Destination is DestinationUrl, or WebPath when that
        /// is empty, plus a backslash and the entry name: WebPath "Docs" with entry "C:\In\a.txt"
        /// gives "Docs\a.txt". Refresh is set only on the last entry of a directory list, e.g. the
        /// third of three subfolders.
        /// </summary>
        private List<FileMoveRequest> CreateFileMoveRequestListFromFiles(string[] fileEntries, FolderCreateItem item, IADCResourceProvider provider)
        {
            var fileMoveRequestsToQueue = new List<FileMoveRequest>();
            var pathType = WindowsOSHelper.GetIOType(fileEntries[0]);
                //files and folders will be in the same list, need the paths of different types...

            for (var i = 0; i < fileEntries.Length; i++)
            {
                var file = Path.GetFileName(fileEntries[i]);
                var request = new FileMoveRequest
                {
                    Action = FileAction.CopyFile, // a local entry copied into the store
                    CreationDate = File.GetCreationTime(fileEntries[i]),
                    Destination =
                        (string.IsNullOrEmpty(item.DestinationUrl) ? item.WebPath : item.DestinationUrl) + "\\" + file, //File name to the end...
                    Source = fileEntries[i],
                    UploadSnapshotAction = UploadSnapshotAction.OverWrite,
                    UploadFailureDirectory = FolderLocations.FailedUploadFolder,
                    Type = pathType,
                    Refresh = pathType == IOTypes.Directory && i == (fileEntries.Length - 1)  //Refresh at the end of each folder
                };

                // Entries that fail the length precheck are left out of the returned list.
                if (RunPrecheck(request, provider))
                {
                    fileMoveRequestsToQueue.Add(request);
                }
            }
            return fileMoveRequestsToQueue;
        }

        /// <summary>
        /// Builds a validation request from the move request's fields and returns only the outcome
        /// of its length check.
        /// </summary>
        private bool RunPrecheck(FileMoveRequest request, IADCResourceProvider provider)
        {
            var precheckProcessor = new ValidateUploadProcessor(new UploadValidationRequest(request.Source,
                                                     request.Destination,
                                                     request.DuplicateAction,
                                                     request.KeepAnnotations,
                                                     false,
                                                     request.Action,
                                                     request.EmailDestination != null,
                                                     request.NoPathMappinNeeded,
                                                     request.DestinationUrlPath,
                                                     request.SourceUrl,
                                                     request.NewFileName),
                                                    provider);

            return precheckProcessor.HandlePrevalidationLengthCheck(request);
        }
    }
}
