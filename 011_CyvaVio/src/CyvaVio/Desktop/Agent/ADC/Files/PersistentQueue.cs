/*
 * Keeps a database-backed queue of file upload, move and copy jobs and runs them on one background
 * thread, with at most three jobs between start and finish at a time. Start clears what a previous
 * run left behind, then starts the worker. EnQueue snapshots the file, writes a Queued row and
 * wakes the worker. DeQueue turns the lowest-Counter eligible row into InProgress, and ProcessItem
 * validates it and hands it to a provider. The provider's callbacks end in
 * RaiseUploadStatusChanged, which returns the worker permit, wakes the worker, deletes the row on
 * Success or Error and notifies listeners.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data.Entity;
using System.Data.Entity.Infrastructure;
using System.Data.SqlTypes;
using System.IO;
using System.Linq;
using System.Threading;
using MellaLor.Utilities;
using MellaLor.Utilities.Helpers;
using MellaLor.Utilities.Jabber.Messages;
using MellaLor.Utilities.NamespaceExtensions;
using MellaLor.Utilities.ElvoLix.Files;
using MellaLor.Utilities.Registry;
using MellaLor.Utilities.Services;
using MellaLor.Utilities.UI;
using CyvaVio.Desktop.Agent.Providers;

namespace CyvaVio.Desktop.Agent.ADC.Files
{
    /// <summary>
    /// This is a file uploading queue.
    /// </summary>
    internal class PersistentQueue
    {
        /// <summary>
        /// Written by Stop on the caller's thread and read by the worker loop; volatile makes the
        /// worker see the change without taking a lock.
        /// </summary>
        private volatile bool _running;
        /// <summary>
        /// Set by EnQueue, RemoveItemsFromQueue, Stop and finished items, so the worker rescans the
        /// database before its 3-second wait runs out.
        /// </summary>
        private AutoResetEvent _event;
        /// <summary>
        /// The worker loop runs only while this field refers to its own thread; Stop nulls it, and
        /// Start refuses to run while it is set.
        /// </summary>
        private Thread _worker;
        /// <summary>
        /// Static lock taken around the shared context by enqueue, dequeue, delete, cancel, lookup
        /// and the disconnect update, since these run on the caller's thread, the worker and
        /// provider callbacks.
        /// </summary>
        private static readonly object _lock = new object();
        private CentralSignon _centralSignon;
        private log4net.ILog _logger;
        /// <summary>
        /// Created once with the instance and reused across every Stop and Start, because
        /// _currentQueue is only ever assigned, never cleared.
        /// </summary>
        private PaDatabase _db;
		/// <summary>
		/// Three permits: the worker takes one per dequeued item, and it comes back only when that
		/// item reaches Success or Error, so a fourth item waits.
		/// </summary>
		private SemaphoreSlim _sem;
        
        /// <summary>
        /// Process-wide instance; Start creates it on first use and Stop keeps it.
        /// </summary>
        private static PersistentQueue _currentQueue;

        private PersistentQueue()
        {
            _db = new PaDatabase();
        }

        /// <summary>
        /// The instance is created before the checks, so a call with a null centralSignon still
        /// leaves _currentQueue set, and EnQueue then warns about a missing connection instead of
        /// throwing. After Stop has nulled _worker, a new Start builds a fresh semaphore, event and
        /// thread.
        /// </summary>
        public static void Start(CentralSignon centralSignon, log4net.ILog logger)
        {
            if (_currentQueue == null)
            {
                _currentQueue = new PersistentQueue();
            }

            if (_currentQueue._worker != null)
            {
                throw new Exception("The Persistent Queue has already been started");
            }

            if (centralSignon == null)
            {
                throw new ArgumentNullException("centralSignon");
            }

            _currentQueue._sem = new SemaphoreSlim(3);
            _currentQueue._centralSignon = centralSignon;
            _currentQueue._logger = logger;

            // Startup cleanup runs synchronously on the caller's thread, before this run's event
            // and worker are created, so the worker cannot dequeue while it runs.
            _currentQueue.DoWorkOnPersistentItems();
            _currentQueue._event = new AutoResetEvent(false);
            // Set before the thread starts so that its first loop check passes.
            _currentQueue._running = true;
            _currentQueue._worker = new Thread(_currentQueue.DoWork)
            {
                Name = "Upload Queuing Agent",
                IsBackground = true
            };
            _currentQueue._worker.Start();
        }

        /// <summary>
        /// Only signals the worker and does not wait for it. Jobs whose provider callbacks are
        /// still pending later find _sem null and so return no permit.
        /// </summary>
        public static void Stop()
        {
            if (_currentQueue == null)
            {
                return;
            }
            _currentQueue._running = false;
            if (_currentQueue._event != null)
            {
                _currentQueue._event.Set();
            }
            _currentQueue._centralSignon = null;
			if (_currentQueue._sem != null)
            {
                _currentQueue._sem.Dispose();
                _currentQueue._sem = null;
            }
            // Clearing _worker also ends a worker that is between checks, since its loop compares
            // this field with its own thread.
            _currentQueue._worker = null;
        }

        /// <summary>
        /// This checks the PA queue with the database at cosi start-up to refresh items that may have previously died during upload.
        /// </summary>
        private void DoWorkOnPersistentItems()
        {
            try
            {

                IEnumerable<UploadFileInfo> files = _db.UploadFiles.AsEnumerable();

                // Rows left by the last run are sorted by saved state: Cancelled and Error rows
                // are dropped, InProgress rows were cut off mid-job and go to CleanUp, and Queued
                // rows stay to be dequeued.
                foreach (UploadFileInfo record in files)
                {
                    switch (record.ProgressType)
                    {
                        case ProgressInformation.ProgressType.Cancelled:
                        case ProgressInformation.ProgressType.Error:
                            _db.UploadFiles.Remove(record);
                            break;
                        case ProgressInformation.ProgressType.InProgress:
                            // CleanUp saves the context itself, so removals staged earlier in this
                            // loop are written at that point too.
                            CleanUp(record);
                            break;
                        case ProgressInformation.ProgressType.Queued:
                            break;
                        // Any other state, Success included, throws out of the loop to the catch
                        // below, which logs it; later rows keep their state and the SaveChanges
                        // below does not run.
                        default:
                            throw new Exception(string.Format("unknown progress type {0}",
                                record.ProgressType));
                    }
				}
                _db.SaveChanges();
            }
            catch (Exception ex)
            {
				_logger.Error("Persistent Queue Failed to do startup cleanup.", ex);
                
            }
        }

        private void DoWork()
        {
            // The event and semaphore of this run are held locally, so that a later Start does not
            // hand this worker the next run's objects.
            AutoResetEvent ev = _event;
            SemaphoreSlim sem = _sem;
            // Two exits: Stop clears _running, or a later Start installs a different thread in
            // _worker.
            while (_running && _worker == Thread.CurrentThread)
            {
                try
                {
                    FileUploadItem item;
					// Drains every eligible row before waiting; DeQueue returns null when
					// disconnected or when no Queued row has a free web path.
					while ((item = DeQueue()) != null)
                    {
                        // Blocks once three items hold permits. The dequeued row is already
                        // InProgress in the database while this waits.
                        sem.Wait();

                        // This just gives some time for the user to cancel immediate file uploads.
                        // Only for immediate file uploads.
                        Thread.Sleep(1000);

                        try
                        {
                            // The permit stays taken after ProcessItem returns; it is handed back
                            // only when the item is moved to Success or Error.
                            ProcessItem(item);
                        }
                        catch (Exception ex)
                        {
                            // Reached only if an exception escapes ProcessItem's own handler; the
                            // permit is given back here because no Success or Error status will
                            // return it.
                            sem.Release();
                            _logger.Error("Unhandled error in ProcessItem in Agent Upload thread.", ex);
                        }
                    }
                    // Waits up to 3 seconds or until signalled, then polls again; the timeout also
                    // lets a returning connection be noticed without any signal from this class.
                    ev.WaitOne(3000);
                }
                catch (Exception ex)
                {
                    _logger.Error("Unhandled error in Agent Upload thread.", ex);
                }
            }

            // Reached after Stop clears _running and signals the event, or once a later Start has
            // replaced this worker.
            ev.Dispose();
            // Clears _event only if it still holds this run's event, so a newer run's event is
            // left alone.
            Interlocked.CompareExchange(ref _event, null, ev);
        }
	
    
        
        /// <summary>
        /// Handles a row left InProgress by an earlier run: its snapshot goes to the failed-upload
        /// folder and the row is deleted even if that move fails.
        /// </summary>
        private void CleanUp( UploadFileInfo record)
        {

            try
            {
                try
                {
                    string fileName = Path.GetFileName(record.LocalPath);
                    // The timestamp is appended after the full file name, extension included, in
                    // year-day-month and 12-hour hour-minute form; a missing snapshot or a name
                    // clash makes Move throw, and that is ignored.
                    File.Move(record.UploadTempFilePath, Path.Combine(FolderLocations.FailedUploadFolder, fileName + string.Format("{0:yyyy-dd-MM hh-mm}", DateTime.Now)));
                }
                catch (Exception)
                {
                }
                _db.UploadFiles.Remove(record);
                _db.SaveChanges();
               
            }
            catch (Exception ex)
            {
                _logger.Error("CleanUp Failed.", ex);
            }
            
        }

        /// <summary>
        /// Callers must have called Start and must pass a non-null item. Without a connection the
        /// item is only logged: it is not stored and no status event is raised.
        /// </summary>
        public static void EnQueue(FileUploadItem item)
        {
            if (_currentQueue == null)
            {
                throw new Exception("PersistentQueue not initialized");
            }

            if (item == null)
            {
                throw new ArgumentNullException("item");
            }

            if (_currentQueue._centralSignon == null || !_currentQueue._centralSignon.IsConnected)
            {
                _currentQueue._logger.WarnFormat(
                    "Cannot add an item for upload because CentralSignon is not connected, localPath: {0}", item.LocalPath);
                return;
            }

            // File work happens before the lock is taken. If the snapshot fails the item is still
            // queued, and ProcessItem later finds no temp file and fails it.
            TakeUploadableSnapshot(item);

            lock (_lock)
            {
              
                try
                {
                    // An older Queued upload to the same web path is dropped as if it had
                    // succeeded, so only the newest snapshot is sent. DeleteItemFromQueue locks
                    // again inside this lock, which C# allows on the same thread.
                    DoFakeFileUploadForDuplicateAheadInQ(item);
                    item.ProgressType = ProgressInformation.ProgressType.Queued;
                    DbSet<UploadFileInfo> uploads = _currentQueue._db.UploadFiles;
                    // CreationDate values below SqlDateTime.MinValue, such as an unset DateTime,
                    // are stored as null because SQL datetime cannot hold them.
                    uploads.Add(new UploadFileInfo
                    {
                        Guid = item.Uid,
                        LocalPath = item.LocalPath,
                        WebPath = item.WebPath,
                        UnreadMsg = item.UnreadMsg,
                        EndPointPath = item.EndpointPath,
                        EmailMoveSource = item.EmailMoveSource,
                        EmailDestination = item.EmailDestination,
                        NoMappingNeeded = item.NoPathMappingNeeded,
                        DestinationUrlPath = item.DestinationUrlPath,
                        SourceURL = item.SourceURL,
                        ActionType = item.FileAction,
                        NewFileName =  item.NewFileName,
                        OverwriteAction = item.DuplicateFileAction,
                        ProgressType = item.ProgressType,
                        CreationDate = item.CreationDate < (DateTime)SqlDateTime.MinValue ? (DateTime?) null : item.CreationDate,
                        UploadFailureDirectory = item.UploadFailureDirectory,
                        UploadSnapshotAction = item.UploadSnapshotAction,
                        UploadTempFilePath = item.UploadTempFilePath,
                        QueuedTime = DateTime.Now,
                        KeepAnnotationsStatus = item.KeepAnnotations
                    });
                    
                    _currentQueue._db.SaveChanges();
                }
                catch (Exception ex)
                {
                    // A failed insert leaves the item in Error. It never took a worker permit, so
                    // listeners are only notified below.
                    item.ErrorMessage = ex is DbUpdateException ? "EnQueue exception." : "Unexpected EnQueue exception." ;
                    item.ProgressType = ProgressInformation.ProgressType.Error;
                    _currentQueue._logger.Error(item.ErrorMessage, ex);
                    
                }
                // Wakes the worker even when the insert failed; the info log below is also written
                // in both cases.
                _currentQueue._event.Set();
                _currentQueue._logger.InfoFormat("Added item to database for upload, localPath: {0}", item.LocalPath);
            }
     

            // Raised outside the lock with Queued, or with Error if the insert failed.
            FileUploadStatusChanged(item);
        }

        private static void DoFakeFileUploadForDuplicateAheadInQ(FileUploadItem item)
        {
            DbSet<UploadFileInfo> uploads = _currentQueue._db.UploadFiles;
            // Matches only upload rows that are still waiting; a row already InProgress for the
            // path keeps running, and DeQueue holds the new row back behind it. The filter runs in
            // the database, so the path comparison follows its rules.
            List<UploadFileInfo> uploadFilesWithDuplicateWebpath = uploads.Where(i => i.Action == (int) FileAction.Upload
                                                                                      &&
                                                                                      i.Status ==
                                                                                      (int)
                                                                                      ProgressInformation.ProgressType
                                                                                          .Queued
                                                                                      &&
                                                                                      i.WebPath == item.WebPath).ToList();

            uploadFilesWithDuplicateWebpath.ForEach(fileInfo =>
            {
                DoFakeFileUploadOfDuplicate(fileInfo);
            });
        }

        /// <summary>
        /// The older row's snapshot is deleted (a failed delete is ignored), its row is removed,
        /// and listeners are told it succeeded.
        /// </summary>
        private static void DoFakeFileUploadOfDuplicate(UploadFileInfo item)
        {
            Exception exceptionIfFileDeleteFail;
            WindowsOSHelper.TryDeleteFile(item.UploadTempFilePath, out exceptionIfFileDeleteFail);

            item.ProgressType = ProgressInformation.ProgressType.Success;
            // A queued item never took a worker permit, so only its row is removed.
            var uploadItem = new FileUploadItem(item);
            _currentQueue.DeleteItemFromQueue(uploadItem);
            FileUploadStatusChanged(uploadItem);
        }

        private static void TakeUploadableSnapshot(FileUploadItem item)
        {
            // to prevent concurrency problems, only concern with upload
            try
            {
                if (item.FileAction == FileAction.Upload)
                {
                    string extension = Path.GetExtension(item.LocalPath) ?? "";
                    string fileName = string.Format("{0}{1}", item.Uid, extension);
                    item.UploadTempFilePath = Path.Combine(FolderLocations.TempUploadFolder(), fileName);
                    if (item.UploadSnapshotAction == UploadSnapshotAction.Move)
                    {
                        File.Move(item.LocalPath, item.UploadTempFilePath);
                    }
                    else
                    {
                        File.Copy(item.LocalPath, item.UploadTempFilePath);
                    }
                }
            }
            catch (Exception ex)
            {
                _currentQueue._logger.Error("Can't take uploadable snapshot.", ex);
            }
        }

        /// <summary>
        /// Listeners get every status change: Queued or Error from EnQueue, Success for dropped
        /// duplicates, Cancelled, InProgress, and the final Success or Error.
        /// </summary>
        public static event FileUploadProgressHandler FileUploadStatusChanged;
        /// <summary>
        /// Terminal statuses return the worker permit, wake the worker so rows held back by this
        /// web path can go, and delete the row; InProgress and Cancelled only notify. _sem and
        /// _event are read once into locals because Stop can null them from another thread.
        /// </summary>
        private void RaiseUploadStatusChanged(FileUploadItem uploadItem)
        {
            if (uploadItem.ProgressType == ProgressInformation.ProgressType.Success ||
                uploadItem.ProgressType == ProgressInformation.ProgressType.Error)
            {
                SemaphoreSlim sem = _sem;
                if (sem != null)
                {
                    sem.Release();
                }
                AutoResetEvent ev = _event;
                if (ev != null)
                {
                    ev.Set();
                }
                // The row is deleted before listeners hear the final status, so a
                // GetItemsByWebPath call made from a listener no longer sees it.
                DeleteItemFromQueue(uploadItem);
            }
            FileUploadStatusChanged(uploadItem);
        }

        /// <summary>
        /// Looks the row up by Guid under the lock. A missing row is logged as an error and any
        /// exception is logged, so callers never see a failure.
        /// </summary>
        private void DeleteItemFromQueue(FileUploadItem item)
        {
            try
            {

                lock (_lock)
                {
                    UploadFileInfo result = _db.UploadFiles.FirstOrDefault(r=>r.Guid == item.Uid);
                    if (result != null)
                    {

                        _db.UploadFiles.Remove(result);
                        _db.SaveChanges();
                        _logger.InfoFormat("Item deleted from database for Uid: {0} Result: {1}, LocalPath: {2}", item.Uid,
                            item.ProgressType, item.LocalPath);
                    }
                    else
                    {
                        _logger.ErrorFormat("Persistent Queue couldn't delete record for Uid: {0}, LocalPath: {1}",
                            item.Uid, item.LocalPath);
                    }
              }
            }
            catch (Exception ex)
            {
                _logger.Error("Unable to delete item from persistent queue.", ex);
            }

        }

        private FileUploadItem DeQueue()
        {
            FileUploadItem item = null;
            // Returns null without touching the database while disconnected.
            if (_centralSignon == null || !_centralSignon.IsConnected)
            {
                return item;
            }

            try
            {
                lock (_lock)
                {

                    // Web paths with a job running right now. A Queued row for any of them is
                    // skipped, so a second job for a path waits until the first leaves InProgress.
                    var pathsOfUploadsInProgress = _db.UploadFiles.Where(r => r.Status == (int)ProgressInformation.ProgressType.InProgress).Select(uf => uf.WebPath).ToList(); 
                    
                    // Queued rows are loaded in Counter order, and the first whose WebPath matches
                    // no running path, ignoring case, wins. Example: queued /a (Counter 5) and /b
                    // (Counter 6) with /A running give /b, and /a waits until the /A row is
                    // deleted.
                    UploadFileInfo record = _db.UploadFiles.Where(r => r.Status == (int)ProgressInformation.ProgressType.Queued).OrderBy(r=>r.Counter).ToList().FirstOrDefault(r=>!pathsOfUploadsInProgress.Any(uploadPathInProgress=>uploadPathInProgress.Equals(r.WebPath,StringComparison.InvariantCultureIgnoreCase)));
                    if (record != null)
                    {
                            // InProgress is saved before the lock is released, so the next DeQueue
                            // call cannot hand out the same row.
                            record.ProgressType = ProgressInformation.ProgressType.InProgress;
                            _db.SaveChanges();

							 item = new FileUploadItem(record);
                            _logger.InfoFormat("Item DeQueued for upload, localPath: {0}", item.LocalPath);
                        
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.Error("Exception Dequeueing.", ex);
            }
            return item;
        }

        /// <summary>
        /// Cancels only rows that are still Queued; rows already InProgress or not found are left
        /// alone. The caller's list is edited in place and returned holding the uids that were not
        /// cancelled. Example: [a, b] with only a queued returns the same list object as [b].
        /// </summary>
        public static List<string> RemoveItemsFromQueue(List<string> uidList)
        {
            if (_currentQueue == null)
            {
                throw new Exception("Persistent Queue not initialized");
            }

            // Iterating a copy lets uidList shrink inside the loop without breaking the
            // enumeration.
            var uidListCopy = new List<string>(uidList);
            var itemsToRaiseEvent = new List<FileUploadItem>();

            lock (_lock)
            {
                foreach (var uid in uidListCopy)
                {
                    var result = _currentQueue._db.UploadFiles.FirstOrDefault(r => r.Guid == uid);
                    if (result != null && result.ProgressType == ProgressInformation.ProgressType.Queued)
                    {
                        _currentQueue._db.UploadFiles.Remove(result);
                        _currentQueue._db.SaveChanges();
                        _currentQueue._logger.InfoFormat("Upload Item Cancelled, localPath: {0}", result.LocalPath);

                        WindowsOSHelper.TryDeleteFileIfExists(result.UploadTempFilePath);

                        uidList.Remove(uid);

                        var uploadItem = new FileUploadItem(result);
                        itemsToRaiseEvent.Add(uploadItem);
                        uploadItem.ProgressType = ProgressInformation.ProgressType.Cancelled;
                    }
                }
            }

            foreach (var itemToRaise in itemsToRaiseEvent)
            {
                // Raised after the lock is released. Cancelled is not terminal in
                // RaiseUploadStatusChanged, so no permit is returned and no delete is tried; these
                // rows never held a permit and are already gone.
                _currentQueue.RaiseUploadStatusChanged(itemToRaise);
            }

            _currentQueue._event.Set();

            return uidList;
        }

        /// <summary>
        /// Runs on the worker thread while holding a permit. Each failure path here ends in
        /// MoveToErrorStatusAndRaiseEvent, which returns the permit; the success path ends in a
        /// provider callback that sets Success.
        /// </summary>
        private void ProcessItem(FileUploadItem item)
        {
            try
            {
                _logger.InfoFormat("Before FileUpload:: LocalPath: {0} EndpointPath: {1}", item.LocalPath,
                    item.EndpointPath);

                // double check that the queued item still exists in an upload state
                if (item.FileAction == FileAction.Upload)
                {
                    // The snapshot is missing if TakeUploadableSnapshot failed or the file was
                    // removed while the item was queued.
                    var fileInfo = new FileInfo(item.UploadTempFilePath);
                    if (!fileInfo.Exists)
                    {
                        MoveToErrorStatusAndRaiseEvent(item, Context.ResourceManager.GetResourceTranslation("DAV.Agent.PersistentQueue.ProcessItem.ExceptionGeneral"));
                        return;
                    }
                }

                // SingleOrDefault throws if two or more providers claim WebDestination, and the
                // catch below then fails the item with the general message.
                var provider = _centralSignon != null? _centralSignon.Providers.SingleOrDefault(
                    prov => prov.WillProvideResource(item.WebDestination)):null;
                if (provider == null)
                {
                    // Without a provider, the message says either that no provider handles this
                    // destination (when connected) or that there is no connection (when not).
                    var errorMessage = Context.ResourceManager.GetResourceTranslation(_centralSignon.IsConnected ? "DAV.Agent.PersistentQueue.ProcessItem.ExceptionProvider" : "DAV.Agent.ADCUploadFile.StartUpload.ExceptionConnectivity");
                    MoveToErrorStatusAndRaiseEvent(item, errorMessage);
                    return;
                }
                // EndpointPath is reset to WebPath before the job is sent, replacing the value
                // stored at enqueue time.
                item.EndpointPath = item.WebPath;
                var validator = new ValidateUploadProcessor(new UploadValidationRequest(item.LocalPath, item.WebPath,
                    item.DuplicateFileAction, item.KeepAnnotations, false, item.FileAction, item.EmailDestination != null,
                    item.NoPathMappingNeeded, item.DestinationUrlPath, item.SourceURL, item.NewFileName), provider);

                Deferred<ValidationResult> validationResult = validator.Process();
                // Three outcomes: a clean validation continues the job, a reported validation
                // failure goes to the FileValidationFailure overload, and a failed request goes to
                // the Exception overload.
                validationResult.AddCallback(
                    success =>
                    {
                        if (!success.Data.Response.ThereWasAValidationError)
                        {
                            FileValidationContinuesWithFileUpload(provider, item);
                        }
                        else
                        {
                            FileValidationContinuesWithErrorProcessing(item, success.Data.Response.ValidateFailure);
                        }
                        return success;
                    },
                    failureResult =>
                    {
                        FileValidationContinuesWithErrorProcessing(item, failureResult.Exception);
                        return failureResult;
                    }
                    );
            }
            catch (Exception ex)
            {
                _logger.Error(ex);
                MoveToErrorStatusAndRaiseEvent(item, Context.ResourceManager.GetResourceTranslation("DAV.Agent.PersistentQueue.ProcessItem.ExceptionGeneral"));
            }
        }

        /// <summary>
        /// Failure paths end here. It records a FailedUpload history entry for LocalPath, and
        /// RaiseUploadStatusChanged then returns the permit, deletes the row and notifies
        /// listeners.
        /// </summary>
        private void MoveToErrorStatusAndRaiseEvent(FileUploadItem item, string errorMessage)
        {
            item.ProgressType = ProgressInformation.ProgressType.Error;
            FileHistory.SaveFileEvent(item.LocalPath, DateTime.Now, FileHistoryType.FailedUpload);
            item.ErrorMessage = errorMessage;
            _logger.Error(errorMessage);

            RaiseUploadStatusChanged(item);
        }

        private void FileValidationContinuesWithFileUpload(IADCResourceProvider provider, FileUploadItem item)
        {
            // Listeners see InProgress first; this status keeps both the permit and the row.
            item.ProgressType = ProgressInformation.ProgressType.InProgress;
            RaiseUploadStatusChanged(item);
            switch (item.FileAction)
            {
                case FileAction.Upload:
                    UploadFile(item, provider);
                    break;
                case FileAction.Move:
                    MoveFile(item, provider);
                    break;
                case FileAction.Copy:
                    CopyFile(item, provider);
                    break;
                default:
                    throw new InvalidEnumArgumentException(string.Format("unknown file action type:{0}", item.FileAction));
            }
        }

        /// <summary>
        /// Move and Copy send LocalPath itself, because no snapshot was taken for them. On failure
        /// the inner exception's message is preferred, and while disconnected a connectivity
        /// message replaces it.
        /// </summary>
        private void MoveFile(FileUploadItem item, IADCResourceProvider provider)
        {
            _logger.InfoFormat("MoveFile: {0}", item.LocalPath);
            provider.MoveFile(item.LocalPath, item.EndpointPath, item.DuplicateFileAction, item.KeepAnnotations, item.NoPathMappingNeeded, item.DestinationUrlPath, item.SourceURL, item.NewFileName
                ).AddCallback(success =>
                {
                    item.ProgressType = ProgressInformation.ProgressType.Success;
                    RaiseUploadStatusChanged(item);
                    return success;
                },
                    failure =>
                    {
                        string message = failure.Exception.InnerException != null ? failure.Exception.InnerException.Message : failure.Exception.Message;
                        message = _centralSignon.IsConnected ? message : Context.ResourceManager.GetResourceTranslation("DAV.Agent.ADCFileMove.ProcessMoveResponse.ExceptionConnectivity");
                        MoveToErrorStatusAndRaiseEvent(item, message);
                        return failure;
                    });
        }

        /// <summary>
        /// Same shape as MoveFile, but with the copy connectivity message.
        /// </summary>
        private void CopyFile(FileUploadItem item, IADCResourceProvider provider)
        {
                _logger.InfoFormat("CopyFile: {0}", item.LocalPath);
                provider.CopyFile(item.LocalPath, item.EndpointPath, item.DuplicateFileAction, item.KeepAnnotations, item.NoPathMappingNeeded, item.DestinationUrlPath, item.SourceURL, item.NewFileName
                    ).AddCallback(success =>
                    {
                        item.ProgressType = ProgressInformation.ProgressType.Success;
                        RaiseUploadStatusChanged(item);
                        return success;
                    },
                    failure =>
                    {
                        string message = failure.Exception.InnerException != null ? failure.Exception.InnerException.Message : failure.Exception.Message;
                        message = _centralSignon.IsConnected ? message : Context.ResourceManager.GetResourceTranslation("DAV.Agent.ProcessCopyResponse.ExceptionConnectivity");                 
                        MoveToErrorStatusAndRaiseEvent(item, message);
                        return failure;
                    });
        }

        private void UploadFile(FileUploadItem item, IADCResourceProvider provider)
        {
            // The snapshot's last write time is sent along with the item's CreationDate.
            DateTime tempFileLastWriteDate = WindowsOSHelper.GetFileLastWriteTime(item.UploadTempFilePath);
            Deferred<bool> request = provider.UploadFile(item.LocalPath, item.UploadTempFilePath, item.EndpointPath,
                item.UnreadMsg, item.CreationDate, tempFileLastWriteDate,
                item.DuplicateFileAction, item.NoPathMappingNeeded, item.DestinationUrlPath);

            request.AddCallback(
                success =>
                {
                    _logger.InfoFormat("Upload Successful, localPath: {0}",
                        item.LocalPath);
                    try
                    {
                        var tempfile = new FileInfo(item.UploadTempFilePath);
                        // FileInfo.Delete throws on a read-only file, so the flag is cleared
                        // first; a failed delete is logged, but the upload still counts as
                        // Success.
                        tempfile.IsReadOnly = false;
                        tempfile.Delete();
                    }
                    catch (Exception ex)
                    {
                        _logger.Error("Upload Failure.", ex);
                    }

                    item.ProgressType = ProgressInformation.ProgressType.Success;
                    RaiseUploadStatusChanged(item);
                    return success;
                },
                failure =>
                {
                       _logger.ErrorFormat("Upload Failed, localPath: {0}",
                        item.LocalPath);

                       // keep this copy of the snapshot
                       RestoreFileAfterUploadFailure(item, forceDeleteOriginal: false);

                       // The snapshot is restored before the error status is raised, so the file
                       // is back in place when listeners hear of the failure.
                       string message = failure.Exception.InnerException != null ? failure.Exception.InnerException.Message : failure.Exception.Message;
                       message = _centralSignon.IsConnected ? message : Context.ResourceManager.GetResourceTranslation("DAV.Agent.ADCUploadFile.StartUpload.ExceptionConnectivity");
                       MoveToErrorStatusAndRaiseEvent(item, message);

                       return failure;
                });

            
        }

        /// <summary>
        /// Turns a validation failure into a user message and decides whether the local original
        /// may be deleted.
        /// </summary>
        private void FileValidationContinuesWithErrorProcessing(FileUploadItem item, FileValidationFailure ex)
        {
            var configuredProducts = PaProducts.GetInstalledProducts();

            // A file counts as being in a configured folder when LocalPath starts with
            // RootPathBase joined to an installed product's display name; this StartsWith is
            // case-sensitive.
            var fileIsInConfiguredFolder = configuredProducts.Any(prod =>
                item.LocalPath.StartsWith(Path.Combine(MellaLor.Utilities.NamespaceExtensions.Constants.RootPathBase, prod.Value.LocalDisplayName)));

            bool deleteOriginal;

            string errorMessage;

            // Each named reason deletes the original exactly when the file is in a configured
            // folder.
            switch (ex.ValidationFailureCode)
            {
                case FileValidationFailure.ValidationFailureReason.StubCorrupt:
                    deleteOriginal = fileIsInConfiguredFolder;
                    errorMessage = UserMessages.StubFileCorruptError();
                    break;

                case FileValidationFailure.ValidationFailureReason.StubVersion:
                    deleteOriginal = fileIsInConfiguredFolder;
                    errorMessage = UserMessages.FileVersionError();
                    break;
                // Nexis abstract
                case FileValidationFailure.ValidationFailureReason.NexisAbstract:
                case FileValidationFailure.ValidationFailureReason.InvalidPrimaryKey:
                    deleteOriginal = fileIsInConfiguredFolder;
                    errorMessage = ex.Message;
                    break;
                case FileValidationFailure.ValidationFailureReason.FolderReadOnly:
                    deleteOriginal = fileIsInConfiguredFolder;
                    errorMessage = UserMessages.FileInReadonlyFolder();
                    break;

                case FileValidationFailure.ValidationFailureReason.FileTooLarge:
                    deleteOriginal = fileIsInConfiguredFolder;
                    errorMessage = ex.Message;
                    break;

                case FileValidationFailure.ValidationFailureReason.UserOrCaseRestriction:
                    deleteOriginal = fileIsInConfiguredFolder;
                    errorMessage = UserMessages.PermissionError(FileAction.Upload, true);
                    break;

                case FileValidationFailure.ValidationFailureReason.InsufficientStorage:
                    deleteOriginal = fileIsInConfiguredFolder;
                    errorMessage = Context.ResourceManager.GetResourceTranslation(
                        "DAV.Utilities.FileValidation.GetValidationFailure.ReasonStorage");
                    break;

                case FileValidationFailure.ValidationFailureReason.InvalidPath:
                    deleteOriginal = fileIsInConfiguredFolder;
                    errorMessage = Context.ResourceManager.GetResourceTranslation(
                        "DAV.Utilities.FileValidation.GetValidationFailure.ReasonInvalidChars");
                    break;

                case FileValidationFailure.ValidationFailureReason.MaxPathLength:
                    deleteOriginal = fileIsInConfiguredFolder;
                    errorMessage = Context.ResourceManager.GetResourceTranslation(
                        "DAV.Utilities.FileValidation.GetValidationFailure.ReasonTooLong");
                    break;

                case FileValidationFailure.ValidationFailureReason.ZeroLength:
                    deleteOriginal = fileIsInConfiguredFolder;
                    errorMessage = Context.ResourceManager.GetResourceTranslation(
                        "DAV.Utilities.FileValidation.GetValidationFailure.ReasonZeroLength");
                    break;
                case FileValidationFailure.ValidationFailureReason.WorkspaceNotFound:
                    deleteOriginal = fileIsInConfiguredFolder;
                    errorMessage = Context.ResourceManager.GetResourceTranslation(
                        "DAV.Utilities.FileValidation.GetValidationFailure.PathNotFound");
                    break;


                default:
                    // Unlisted reasons also need a 4xx HTTP status: in a configured folder, 404
                    // deletes the original and 500 keeps it.
                    deleteOriginal = fileIsInConfiguredFolder && (ex.HttpStatusCode >= 400 && ex.HttpStatusCode < 500);
                    errorMessage = UserMessages.FailedValidation();
                    break;
            }
            _logger.InfoFormat("FileValidationFailure:: FailureCode: {0}, {1}", ex.ValidationFailureCode, ex.Message);
            // For a Move snapshot, a true flag deletes the only copy; for a Copy snapshot, the
            // copy is kept in the failure folder and the original is deleted.
            RestoreFileAfterUploadFailure(item, forceDeleteOriginal: deleteOriginal);
            MoveToErrorStatusAndRaiseEvent(item, errorMessage);
        }

        /// <summary>
        /// A Retry connectivity failure from the web service resets the connection before the item
        /// is failed; the message prefers the inner exception.
        /// </summary>
        private void FileValidationContinuesWithErrorProcessing(FileUploadItem item, Exception ex)
        {
            var message = ex.InnerException != null ? ex.InnerException.Message : ex.Message;

            var webserviceFailure = ex.InnerException as WebServiceCallException;
            if (webserviceFailure != null)
            {
                if (webserviceFailure.Response.ConnectivityFailure == ConnectivityFailure.Retry)
                {
                    _centralSignon.ResetConnection();
                }
            }

            
            MoveToErrorStatusAndRaiseEvent(item, message);
        }
        /// <summary>
        /// Returns null before Start. Otherwise it returns every row for the path in any status,
        /// compared in lower case so /Docs/A and /docs/a both match.
        /// </summary>
        public static List<FileUploadItem> GetItemsByWebPath(string webPath)
        {
            if (_currentQueue == null)
            {
                return null;
            }
            List<UploadFileInfo> records; 
            lock (_lock)
            {
                records = _currentQueue._db.UploadFiles.Where(x=>x.WebPath.ToLower() == webPath.ToLower()).ToList();
            }
            if (records != null)
            {
                return records.ConvertAll(input => new FileUploadItem(input));
            }

            // return a empty list, suggesting that file upload status is unknown 
            return new List<FileUploadItem>();
        }

        /// <summary>
        /// Move the upload snapshot into the upload failure directory, or back to the original path if the original was moved.
        /// </summary>
        /// <param name="forceDeleteOriginal">Overrides everything else and causes the local file to be deleted. Use this e.g. when validation error means you can't possibly try again</param>
        private void RestoreFileAfterUploadFailure(FileUploadItem item, bool forceDeleteOriginal)
        {
            try
            {
                // With a Move snapshot the temp file is the only copy. It goes back to LocalPath,
                // unless forceDeleteOriginal is set, in which case it is deleted.
                if (item.UploadSnapshotAction == UploadSnapshotAction.Move)
                {
                    if (forceDeleteOriginal)
                    {
                        File.Delete(item.UploadTempFilePath);
                    }
                    else
                    {
                        // File.Move throws if a file already exists at LocalPath; the catch logs
                        // it, and the snapshot stays in the temp folder.
                        File.Move(item.UploadTempFilePath, item.LocalPath);
                    }
                }
                else
                {
                    string extension = Path.GetExtension(item.LocalPath) ?? "";
                    string originalFileWithoutExtension = Path.GetFileNameWithoutExtension(item.LocalPath);
                    // Day comes before month, with a 24-hour clock and underscores, so the name
                    // stays valid on Windows.
                    string failedUploadTimeStamp = string.Format("{0:yyyy-dd-MM HH_mm_ss}", DateTime.Now);
                    string failedFileName = string.Format("{0} FAILED UPLOAD {1}{2}",
                        originalFileWithoutExtension, failedUploadTimeStamp, extension);
                    string failedFilePath = Path.Combine(item.UploadFailureDirectory, failedFileName);
                    // Suffixes from (1) upward are tried until a free name is found. Example:
                    // plan.docx becomes "plan FAILED UPLOAD <stamp>.docx", or "plan FAILED UPLOAD
                    // <stamp> (1).docx" if that name is taken.
                    for (int seq = 1; seq < int.MaxValue; seq++)
                    {
                        if (!File.Exists(failedFilePath))
                        {
                            break;
                        }
                        failedFileName = string.Format("{0} FAILED UPLOAD {1} ({2}){3}",
                            originalFileWithoutExtension, failedUploadTimeStamp, seq, extension);
                        failedFilePath = Path.Combine(item.UploadFailureDirectory, failedFileName);
                    }
                    // Set before the move is tried, so it is filled even if the move then fails.
                    item.FailedFilePath = failedFilePath;
                    File.Move(item.UploadTempFilePath, item.FailedFilePath);

                    if (forceDeleteOriginal)
                    {
                        Exception exceptionIfFileDeleteFail;
                        // Deleting the original is best-effort; its failure is ignored.
                        WindowsOSHelper.TryDeleteFile(item.LocalPath, out exceptionIfFileDeleteFail);
                    }
                }
            }
            catch (Exception ex)
            {
                string errorMessage = string.Format("Failure Restoring File after Upload Failure. TempPath: {0}, OriginalPath: {1}",
                    item.UploadTempFilePath, item.LocalPath);
                _logger.Error(errorMessage, ex);
            }
        }

        
        /// <summary>
        /// Marks every InProgress row as Error without notifying listeners or returning permits.
        /// Such rows no longer block their web path in DeQueue and are dropped at the next Start; a
        /// callback that still finishes for one deletes it by Guid as usual.
        /// </summary>
        public static void UpdateItemsStatusOnDisconnect()
        {
            if (_currentQueue == null)
            {
                return;
            }

            try
            {
                lock (_lock)
                {
                    var recordsInProgress =
                        _currentQueue._db.UploadFiles.Where(r => r.Status == (int) ProgressInformation.ProgressType.InProgress).AsEnumerable();

                    foreach (UploadFileInfo record in recordsInProgress)
                    {
                        record.Status = (int) ProgressInformation.ProgressType.Error;
                    }
                    _currentQueue._db.SaveChanges();
                }
            }
            catch (Exception e)
            {
                _currentQueue._logger.Error("Update file items status in DB on disconnect failed.", e);
            }

        }
    }
}
