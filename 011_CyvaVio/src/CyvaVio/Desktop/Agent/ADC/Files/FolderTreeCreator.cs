using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlTypes;
using System.Linq;
using System.Linq.Expressions;
using System.Threading;
using log4net;
using MellaLor.JabberAgentService.ADC;
using MellaLor.Utilities.Helpers;
using MellaLor.Utilities.Jabber.Messages;
using MellaLor.Utilities.ElvoLix.Files;
using CyvaVio.Desktop.Agent.Providers;
using Deferred = MellaLor.Utilities.Deferred<bool>;


namespace CyvaVio.Desktop.Agent.ADC.Files
{
    /// <summary>
    /// Class that handles doing the work of the persistent queue.
    /// </summary>
    /// <remarks>This is a singleton on purpose.  We only want one of these at any given time.</remarks>
    internal class FolderTreeCreator
    {
        #region Static instance.

        private static readonly object _processLock = new object();
        private bool _running = false;
        private PaDatabase _db;
        private AutoResetEvent _event;
        private Thread _worker;
        private CentralSignon _centralSignon = null;
        private ILog _logger = null;
        private System.Threading.SemaphoreSlim _sem;

        #endregion

        #region Private Static methods

        /// <summary>
        /// Single shared instance. The first Start creates it, and later Starts reuse it along with
        /// its database context.
        /// </summary>
        static FolderTreeCreator _currentCreator = null;
       
        private FolderTreeCreator()
        {
            _db = new PaDatabase();
        }

        /// <summary>
        /// Starts the persistent queue.
        /// </summary>
        /// <param name="centralSignon">CentralSignon object.</param>
        /// <param name="logger">ILog object to use for logging.</param>
        public static void Start(CentralSignon centralSignon, ILog logger)
        {
            if (_currentCreator == null)
                _currentCreator = new FolderTreeCreator();

            // A second Start while a worker exists is rejected.
            if (_currentCreator._worker != null)
                throw new Exception ("The Folder Persistent Queue has already been started");
            if (centralSignon == null) throw new ArgumentNullException("centralSignon");
            _currentCreator._sem = new System.Threading.SemaphoreSlim(1);
            // _logger must be set before the startup cleanup, whose catch logs through it.
            _currentCreator._centralSignon = centralSignon;
            _currentCreator._logger = logger;

            // Do any cleanup necessary in the persistent queue as a result of whatever happened since the server last shut down.
            _currentCreator.DoWorkOnPersistentItems();

            // Start the Thread
            _currentCreator._event = new AutoResetEvent(false);
            // _event and _running must be ready before the thread starts, since DoWork loops on
            // _running and waits on _event.
            _currentCreator._running = true;
            _currentCreator._worker = new Thread(_currentCreator.DoWork) {Name = "Folder Queuing Agent", IsBackground = true};
            _currentCreator._worker.Start();
        }

        /// <summary>
        /// Stops the processing of the persistent queue.
        /// </summary>
        public static void Stop()
        {
            if (_currentCreator == null)
                return;

            // Setting the event lets the worker leave its wait at once and see _running false,
            // rather than after the 3 second timeout.
            _currentCreator._running = false;
            if (_currentCreator._event != null)
                _currentCreator._event.Set();
            _currentCreator._centralSignon = null;
            if (_currentCreator._sem != null)
            {
                _currentCreator._sem.Dispose();
                _currentCreator._sem = null;
            }
            // Clearing _worker is what allows Start to be called again on the same instance.
            _currentCreator._worker = null;
        }

        /// <summary>
        /// Give FolderMoveRequests to the TreeCreator
        /// </summary>
        /// <param name="moveRequests"></param>
        public static void CreateFolderTree(List<FileMoveRequest> moveRequests)
        {
            if (_currentCreator == null)
                throw new Exception("FolderTreeCreator has not been started.");

            // Monitor locks are reentrant, so EnQueue can take _processLock again while this
            // thread already holds it.
            lock (_processLock)
            {
                moveRequests.ForEach(request =>
                {
                    // Requests of any other type are ignored.
                    if (request.Type == IOTypes.Folder)
                    {
                        var folderToCreate = new FolderCreateItem(request.CreationDate,
                            MellaLor.Utilities.ElvoLix.Files.FolderOption.UploadDirectory,
                            request.FolderCreatedDuringValidation,
                            request.DuplicateAction.TranslateDupFileToDupFolderOption(),
                            request.Refresh,
                            request.Source, request.Destination, request.SourceUrl,
                            request.DestinationUrlPath, request.NewFileName);
                        // A folder already created during validation needs no queued job. It is
                        // only reported as created, with RefreshFolder set, and is never stored in
                        // the database.
                        if (request.FolderCreatedDuringValidation)
                        {
                            folderToCreate.RefreshFolder = true;
                            // raiseEventOnFailure is false because an Error status would go
                            // through RaiseUploadStatusChanged and release a permit the worker
                            // never took. The semaphore has no maximum here, so its count would
                            // rise above one and let two items run at once.
                            var currentProvider = _currentCreator.GetProvider(folderToCreate, raiseEventOnFailure: false);
                            if (currentProvider == null)
                                return;
                            _currentCreator.RaiseFolderCreated(folderToCreate, currentProvider);
                        }
                        else
                        {
                            _currentCreator.EnQueue(folderToCreate);
                        }
                    }
                });
            }
        }

        #endregion


        #region Private Instance methods

        private Deferred CreateFolder(FolderCreateItem item, IADCResourceProvider provider)
        {
            var deferredFinalResult = new Deferred();

            var deferred = provider.CreateFolder(item);

            // The final deferred is completed and FolderCreated is raised before
            // RaiseUploadStatusChanged returns the permit and deletes the row.
            deferred.AddCallback((success) =>
            {
                _logger.InfoFormat("Upload Successful, localPath: {0}", item.LocalPath);
                item.ProgressType = ProgressInformation.ProgressType.Finished;
                deferredFinalResult.DoCallbacks(true);
                RaiseFolderCreated(item, provider);
                RaiseUploadStatusChanged(item);
                return success;
            },
            (failure) =>
            {
                _logger.ErrorFormat("Upload Failed, localPath: {0}", item.LocalPath);
                // Uses the inner exception's message when there is one, otherwise the outer one.
                var message = (failure.Exception.InnerException != null)
                    ? failure.Exception.InnerException.Message
                    : failure.Exception.Message;
                MoveToErrorStatusAndRaiseEvent(item, message);
                deferredFinalResult.DoCallbacks(false);
                return failure;
            });

            return deferredFinalResult;
        }


        /// <summary>
        /// Do whatever work is relevant for the persistent queue at startup.
        /// </summary>
        /// <remarks>
        /// We don't want the persistent queue to ever be in a state where we are uploading something.  The only time we would
        /// be in an upload state is if the Agent service terminated while something was being uploaded.  This might happen if
        /// the computer results, or the agent service is stopped by a user.  To avoid this, we check for all items listed as
        /// creating, failed or folder in the persistent queue and remove them.
        /// </remarks>
        private void DoWorkOnPersistentItems()
        {
            try
            {
                var items = _db.FolderQueue.AsEnumerable<FolderQueueItem>();
                foreach (var item in items)
                {
                    // Rows in these states can only be left from an earlier run, so they are
                    // dropped. Any other state throws, which ends the cleanup.
                    switch (item.ProgressStatusType)
                    {
                        case ProgressInformation.ProgressType.Folder:
                        case ProgressInformation.ProgressType.Error:
                        case ProgressInformation.ProgressType.Creating:
                            _db.FolderQueue.Remove(item);
                            continue;
                        case ProgressInformation.ProgressType.AvailableToUpload:
                            // Still queued: left for the worker.
                            continue;
                        default:
                            throw new Exception(string.Format("unknown progress type in FolderTreeCreator {0}",
                                item.ProgressStatusType));
                    }
                }
                // All removals are committed by this one call, so an exception part way through
                // leaves every row in place.
                _db.SaveChanges();
            }
            catch (Exception ex)
            {
                _logger.Error("Folder Queue Failed to do startup cleanup.", ex);
            }

        }

     
        /// <summary>
        /// Does all of the work of this thread.
        /// </summary>
        private void DoWork()
        {
            // The event and semaphore of this run are held locally, so that a later Start does not
            // hand this worker the next run's objects.
            AutoResetEvent ev = _event;
            SemaphoreSlim sem = _sem;
            while (_running && _worker == Thread.CurrentThread)
            {
                try
                {
                    // Continue to Dequeue items as long as there is something to call
                    FolderCreateItem item = null;
                    while ((item = DeQueue()) != null)
                    {
                        // Only one item is in flight at a time. This permit is not returned when
                        // ProcessItem returns. It is returned when the item reaches Finished or
                        // Error in RaiseUploadStatusChanged, which after a successful call happens
                        // later in the provider's callback. The worker blocks here until then.
                        sem.Wait();
                        try
                        {
                            ProcessItem(item);
                        }
                        catch (Exception ex0)
                        {
                            // ProcessItem threw before the item reached a terminal state, so the
                            // permit taken above is returned here. Otherwise the next Wait would
                            // block for good.
                            sem.Release();
                            _logger.Error("Unhandled error in ProcessItem in Agent Upload thread.", ex0);
                        }
                    }
                    // The 3 second timeout makes the loop recheck the queue and _running even when
                    // no Set arrives, for example for rows held back behind a path in progress.
                    ev.WaitOne(3000);
                }
                catch (Exception ex)
                {
                    _logger.Error("Unhandled error in Agent Upload thread.", ex);
                }
            }
            // The worker disposes its own event, after Stop has cleared _running or a later Start has
            // replaced this worker.
            ev.Dispose();
            Interlocked.CompareExchange(ref _event, null, ev);
        }

        /// <summary>
        /// Processes a folder create item by calling into the appropriate cloud storage service.
        /// </summary>
        /// <param name="item">Item from the queue to process.</param>
        private void ProcessItem(FolderCreateItem item)
        {
            var provider = GetProvider(item);
            // When no provider matches, GetProvider has already put the item in Error, returning
            // the permit and deleting the row.
            if (provider == null) return;
            var deferredFinalResult = new Deferred();
            try
            {
                var deferredProvider = CreateFolder(item, provider);

                deferredProvider.AddCallback((result) =>
                {
                    deferredFinalResult.DoCallbacks(result);
                    return result;

                }, null);

            }
            catch (Exception)
            {
                // A synchronous throw from the provider call still puts the item in Error, which
                // returns the permit and deletes the row.
                MoveToErrorStatusAndRaiseEvent(item,
                    MellaLor.Utilities.Context.ResourceManager.GetResourceTranslation("DAV.Agent.PersistentQueue.ProcessItem.ExceptionGeneral"));
            }
        }

        /// <summary>
        /// Enqueues an item to the upload queue.
        /// </summary>
        /// <param name="item">Folder item to enqueue.</param>
        public void EnQueue(FolderCreateItem item)
        {
            if (_currentCreator == null)
                throw new Exception("FolderTreeCreator not initialized");
            if (item == null)
                return;

            lock (_processLock)
            {
                try
                {
                    var folderQueueItem = new FolderQueueItem
                    {
                        Guid = item.Uid,
                        QueuedTime = DateTime.Now,
                        CreationDate = item.CreationDate < (DateTime)SqlDateTime.MinValue 
                            ? (DateTime?)null 
                            : item.CreationDate,
                        FolderActionType = item.FolderOption,
                        DuplicateActionType = item.DuplicateFolderOption,
                        ProgressStatusType = ProgressInformation.ProgressType.AvailableToUpload,
                        RefreshFolder = item.RefreshFolder,
                        FailCount = 0,
                        LocalPath = item.LocalPath,
                        WebPath = item.WebPath,
                        SourceUrl = item.SourceUrl,
                        DestinationUrl = item.DestinationUrl,
                        NewFolderName = item.NewFolderName
                    };

                    _currentCreator._db.FolderQueue.Add(folderQueueItem);
                    _currentCreator._db.SaveChanges();
                }
                catch (System.Data.Entity.Infrastructure.DbUpdateException ex)
                {
                    _logger.Error("EnQueue exception.", ex);
                    return;
                }

                // Wakes the worker at once instead of leaving it to wait out its 3 second timeout.
                _currentCreator._event.Set();
                _logger.InfoFormat("Added item to database for folder creation, localPath: {0}", item.LocalPath);
            }

            // AvailableToUpload is not a terminal state, so this report neither releases the
            // worker's permit nor deletes the row.
            item.ProgressType = ProgressInformation.ProgressType.AvailableToUpload;
            _currentCreator.RaiseUploadStatusChanged(item);
        }

        /// <summary>
        /// Dequeues an item from the upload queue.
        /// </summary>
        /// <returns>Item with the lowest time value, and without any currently active uploads (meaning same spanwebpath). Null if an item cannot be dequeued.</returns>
        private FolderCreateItem DeQueue()
        {
            FolderCreateItem item = null;

            FolderQueueItem queueItem;

            try
            {
                lock (_processLock)
                {
                    // A row whose WebPath matches one already being created is held back, compared
                    // without case, so two jobs never target the same path at once.
                    var pathsOfUploadsInProgress = _db.FolderQueue
                        .Where(r => (int)r.ProgressStatus == (int)ProgressInformation.ProgressType.Creating)
                        .Select(uf => uf.WebPath.ToLower())
                        .ToList();

                    // Among rows still AvailableToUpload, the one with the lowest Counter is taken
                    // first.
                    queueItem =
                        _db.FolderQueue.OrderBy(r => r.Counter).FirstOrDefault(
                            r =>
                                ((int)r.ProgressStatus == (int)ProgressInformation.ProgressType.AvailableToUpload) &&
                                !pathsOfUploadsInProgress.Contains(r.WebPath.ToLower()));

                    if (queueItem != null)
                    {
                        // The row is marked Creating and saved before returning. This keeps the
                        // next DeQueue from handing out the same row and makes its path hold back
                        // others.
                        queueItem.ProgressStatusType = ProgressInformation.ProgressType.Creating;
                        _db.SaveChanges();
                        item = new FolderCreateItem(queueItem);
                        RaiseUploadStatusChanged(item);
                        _logger.InfoFormat("Item DeQueued for folder create call, localPath: {0}", item.LocalPath);
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.Error("Exception Dequeueing folder item.", ex);
            }

            return item;
        }

        /// <summary>
        /// Removes an item from the upload queue.
        /// </summary>
        /// <param name="item"></param>
        private void DeleteItemFromQueue(FolderCreateItem item)
        {
            FolderQueueItem queueItem;
            try
            {
                lock (_processLock)
                {
                    // Rows are matched by Guid, which EnQueue fills from item.Uid.
                    queueItem = _db.FolderQueue.FirstOrDefault(r => r.Guid == item.Uid);

                    if (queueItem != null)
                    {
                        _db.FolderQueue.Remove(queueItem);
                        _db.SaveChanges();
                        _logger.InfoFormat("Item deleted from folderQueue database for Uid: {0} Result: {1}, LocalPath: {2}", item.Uid, item.ProgressType, item.LocalPath);
                    }
                    else
                    {
                        _logger.ErrorFormat("Folder Queue couldn't delete record for Uid: {0} LocalPath: {1}", item.Uid, item.LocalPath);
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.Error("Unable to delete item from queue.", ex);
            }
        }

        /// <summary>
        /// Get the provider for the specified item.
        /// </summary>
        /// <param name="item"></param>
        /// <returns></returns>
        private IADCResourceProvider GetProvider(FolderCreateItem item, bool raiseEventOnFailure = true)
        {
            // SingleOrDefault gives null when no provider claims the path and throws when more
            // than one does.
            IADCResourceProvider provider = _centralSignon.Providers
                .SingleOrDefault(prov => prov.WillProvideResource(item.WebPath));
            if (provider == null)
            {
                if (raiseEventOnFailure)
                {
                    MoveToErrorStatusAndRaiseEvent(item,
                    MellaLor.Utilities.Context.ResourceManager.GetResourceTranslation("DAV.Agent.PersistentQueue.ProcessItem.ExceptionProvider") + item.LocalPath);
                }
            }
            return provider;
        }


        /// <summary>
        /// Moves an item to the error status, raises the progress changed event, and writes a warning to the log.
        /// </summary>
        /// <param name="item">Item to move.</param>
        /// <param name="errorMessage">Error message to write to the log.</param>
        private void MoveToErrorStatusAndRaiseEvent(FolderCreateItem item, string errorMessage)
        {
            item.ProgressType = ProgressInformation.ProgressType.Error;
            item.ErrorMessage = errorMessage;
            _logger.Warn(errorMessage);
            RaiseUploadStatusChanged(item);
        }

        #endregion

        #region Events.

        /// <summary>
        /// an EVENT fired whenever a upload occurs.
        /// </summary>
        public static event FolderUploadProgressHandler FolderCreationStatusChanged;

        /// <summary>
        /// an EVENT fired whenever a folder is physically created.
        /// </summary>
        public static event FolderCreatedHandler FolderCreatedEvent;

        /// <summary>
        /// Raises the progress changed event.
        /// </summary>
        /// <param name="item">Item to pass to the event.</param>
        private void RaiseUploadStatusChanged(FolderCreateItem item)
        {
            if (item.ProgressType == ProgressInformation.ProgressType.Finished ||
                item.ProgressType == ProgressInformation.ProgressType.Error)
            {
                // Each item ends in Finished or Error once. That is what returns the worker's
                // permit, wakes the worker for the next item and removes the row from the
                // database.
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
                DeleteItemFromQueue(item);
            }

            // Handlers run on the thread that raised the status: the caller of EnQueue, the
            // worker, or the provider's callback.
            if (FolderCreationStatusChanged != null)
            {
                FolderCreationStatusChanged(item);
            }
        }

        /// <summary>
        /// Raises the folder created event.
        /// </summary>
        /// <param name="item">Item to pass to the event.</param>
        private void RaiseFolderCreated(FolderCreateItem item, IADCResourceProvider provider)
        {
            if (FolderCreatedEvent != null)
            {
                FolderCreatedEvent(item, provider);
            }
        }

        #endregion
    }
}
