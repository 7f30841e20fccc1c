/*
 * Keeps a local folder in step with a remote WebDAV store. Start looks up the WebDAV collections
 * and picks the first installed resource mapper. It then points a FileSystemWatcher at the mapped
 * folder and starts a 2-second delete timer. Start must finish before RunSyncTask or any upload,
 * because FolderPath and the mapper are only set there. Watcher events and the one-off full scan
 * push paths into an upload queue, which a single background task drains: it runs EvaluateFile on
 * each path and either sends the file to the persistent upload queue or moves it to the delete
 * queue, which the timer empties with retries. Stop cancels both tasks, halts the timer and can
 * rebuild the folder.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using MellaLor.Utilities;
using MellaLor.Utilities.Extensions;
using MellaLor.Utilities.Helpers;
using MellaLor.Utilities.NamespaceExtensions;
using MellaLor.Utilities.ElvoLix.Files;
using MellaLor.Utilities.Services;
using MellaLor.Win32;
using CyvaVio.Desktop.Agent.ADC;
using MellaLor.Utilities.ElvoLix.ResourceMapping;
using CyvaVio.Desktop.Agent.ADC.Collections;
using CyvaVio.Desktop.Agent.ADC.Files;

namespace CyvaVio.Desktop.Agent.Monitoring
{
    public class FileSystemMonitor
    {
        private const int _filesCleanupTime = 1;
        private readonly ADC.IADCResourceProvider _provider;
        private ResourceMapper _mapper;
        private readonly FileSystemWatcher _watcher;
        /// <summary>
        /// Paths waiting for evaluation, keyed by full path; filled by watcher events, the full
        /// scan and retries, and drained only by ProcessQueue through TryGetItem.
        /// </summary>
        private readonly UniqueConcurrentQueue<string, UploadItem> _queue;
        /// <summary>
        /// Files judged deletable, keyed by full path; drained by ProcessDeleteList on the timer,
        /// and DeleteFile puts back items whose delete failed.
        /// </summary>
        private readonly UniqueConcurrentQueue<string, DeleteItem> _deleteList;
        /// <summary>
        /// Milliseconds: the delete timer's period, and also how long a failed delete waits before
        /// its next attempt.
        /// </summary>
        private const int _deleteInterval = 2000;
        /// <summary>
        /// Seconds added to AddedTime when ProcessQueue schedules a delete.
        /// </summary>
        private const int _maxWaitBeforeDelete = 10;
        private const int _maxAttempts = 3;
        /// <summary>
        /// Set once by RunSyncTask and never cleared, so the full scan runs at most once per
        /// instance.
        /// </summary>
        private Task _syncTask;
        private Task _queueTask;
        private readonly CancellationTokenSource _cancelSource;
        /// <summary>
        /// Guards creation of _queueTask so that watcher events arriving together start at most one
        /// drain task.
        /// </summary>
        private readonly object _queueTaskLock;
        /// <summary>
        /// Created disabled; Start enables it once the watcher is running, and Stop disables it
        /// again.
        /// </summary>
        private Timer _deleteTimer;
        /// <summary>
        /// Timer callback that empties the delete queue in order. An item that has already failed
        /// blocks the queue until 2000 ms after its last attempt. For example, if it was retried at
        /// 10:00:00.000, a tick at 10:00:01.500 sees 500 ms left and stops. Items with no failures
        /// are deleted as soon as they are seen. A failed delete re-enqueues itself with a fresh
        /// AddedTime, so once it reaches the head the loop stops instead of spinning.
        /// </summary>
        private void ProcessDeleteList(object state)
        {
            DeleteItem item;
            while (_deleteList.TryPeek(out item))
            {
                if (item.FailedAttempts > 0)
                {
                    var idleTime = item.AddedTime.AddMilliseconds(_deleteInterval).Subtract(DateTime.Now);
                    if (idleTime.TotalMilliseconds > 0)
                        break;
                }
                DeleteItem deleteItem;
                if (_deleteList.TryDequeue(out deleteItem))
                    DeleteFile(item);
            }
        }

        private readonly object _tryGetLock = new object();

        /// <summary>
        /// Snapshot of a file's state taken by EvaluateFile, plus the action it chose; early
        /// returns fill only a few fields, leaving history, times and size at their defaults.
        /// </summary>
        internal class EvaluationResult
        {
            public bool FileExists { get; set; }

            public FileHistory LastHistoryEvent { get; set; }

            public FileHistory LastPersistedEvent { get; set; }

            public bool IsHiddenOrSystem { get; set; }

            public bool IsStubFile { get; set; }

            public DateTime LastFileWriteTime { get; set; }

            public EvaluationAction FileAction { get; set; }

            public long FileSize { get; set; }

            /// <summary>
            /// Values are 0 to 3 in declared order; DeleteFile tests them with bit masks, so these
            /// numbers matter.
            /// </summary>
            public enum EvaluationAction
            {
                NoAction,
                Upload,
                Delete,
                MarkedForUpload,
            }
        }

        [ExcludeFromCodeCoverage]
        public FileSystemMonitor(ADC.IADCResourceProvider provider)
        {
            _provider = provider;
            _cancelSource = new CancellationTokenSource();
            _queue = new UniqueConcurrentQueue<string, UploadItem>();
            _queueTaskLock = new object();
            _deleteList = new UniqueConcurrentQueue<string, DeleteItem>();
            // Only file-name and time changes are watched, across all subfolders; no Deleted
            // handler is attached, so removals raise nothing here.
            _watcher = new FileSystemWatcher
            {
                IncludeSubdirectories = true,
                NotifyFilter = NotifyFilters.FileName | NotifyFilters.LastWrite | NotifyFilters.LastAccess | NotifyFilters.CreationTime,
            };
            _watcher.Changed += WatcherOnChanged;
            _watcher.Created += WatcherOnCreated;
            _watcher.Renamed += WatcherOnRenamed;
            _deleteTimer = new Timer(ProcessDeleteList, null, Timeout.Infinite, Timeout.Infinite);
        }

        [ExcludeFromCodeCoverage]
        public string FolderPath
        {
            // Empty until Start's callback sets the watcher path.
            get { return _watcher != null ? _watcher.Path : string.Empty; }
        }

        public bool IsRunning
        { 
            get 
            {                 
                // True only from a successful Start callback until Stop.
                return _watcher.EnableRaisingEvents;
            } 
        }
        
        [ExcludeFromCodeCoverage]
        public Deferred<bool> Start()
        {
            var retval = new Deferred<bool>();
            Deferred<ADC.ADCCollection[]> dmac;
            try
            {
                dmac = _provider.GetCollections(ADC.ADCCollection.ADCCollectionType.WebDAV);
                string mapName = "";
                dmac.AddCallback((result) =>
                {
                    try
                    {
                        _mapper = CollectionInfoRetriever.GetInstalledMappers(result.Data.ToList()).First();
                        
                        mapName = result.Data[0].DisplayName;
                        // The watched folder is RootPathBase joined with the first mapper's
                        // LocalDisplayName.
                        var newFolderPath = Path.Combine(MellaLor.Utilities.NamespaceExtensions.Constants.RootPathBase, _mapper.LocalDisplayName);
                        FolderINI.CreateNSEDirectoryIfNotExists(newFolderPath, MetaDataTypes.Recent); //The Folder.INI doesn't exist on a fresh install
                        Context.Current.Logger.InfoFormat("FSM FolderPath: {0}.", newFolderPath);
                        _watcher.Path = newFolderPath;
                        _watcher.EnableRaisingEvents = true;
                        // Due time and period are both 2000 ms, so the delete queue is first
                        // drained two seconds after monitoring starts.
                        _deleteTimer.Change(_deleteInterval, _deleteInterval);
                        retval.DoCallbacks(true);
                        return result;
                    }
                    catch (Exception innerEx)
                    {
                        Context.Current.Logger.Error(string.Format("Failed to start monitoring for provider: {0}", mapName), innerEx);
                        retval.DoCallbacks(false);
                        return result;
                    }
                    
                }, (error) =>
                {
                    Context.Current.Logger.Error(string.Format("Failed getting WebDav Collection for provider:{0}", mapName), error.Exception);
                    retval.DoErrbacks(error.Exception);
                    return error;
                });
                
                return retval;
            }
            catch (Exception ex)
            {
                retval.DoErrbacks(ex);
                return retval;
            }
        }

        /// <summary>
        /// Starts the one-time full scan on a long-running task that shares the monitor's
        /// cancellation token; later calls return at once. Pending uploads are reset in FileHistory
        /// before the scan begins.
        /// </summary>
        public void RunSyncTask()
        {
            if (_syncTask != null)
                return;
            FileHistory.ResetPendingUploads();
            var token = _cancelSource.Token;
            _syncTask = Task.Factory.StartNew(SyncFileSystem, token, token, TaskCreationOptions.LongRunning, TaskScheduler.Default);
        }

        private void SyncFileSystem(object token)
        {
            var cancelToken = (CancellationToken)token;
            // Every file under FolderPath is listed up front, so files created during the scan are
            // left to the watcher; cancellation is checked only between files.
            string[] files = Directory.GetFiles(FolderPath, "*.*", SearchOption.AllDirectories);
            foreach (string file in files)
            {
                if (cancelToken.IsCancellationRequested)
                    return;
                EvaluationResult evaluation = EvaluateFile(file);
                // EvaluateFile returns NoAction for these unless a stub has changed, which is queued
                // below; without this skip the others would each be looked up remotely.
                if ((evaluation.IsStubFile || evaluation.IsHiddenOrSystem) && evaluation.FileAction == EvaluationResult.EvaluationAction.NoAction)
                    continue;
                // Anything with a local action goes through the same queue as watcher events
                // instead of being handled here.
                if (evaluation.FileAction != EvaluationResult.EvaluationAction.NoAction)
                {
                    Context.Current.Logger.InfoFormat("SyncFileSystem file: {0}, FileAction: {1}", file, evaluation.FileAction);
                    CacheEvent(file);
                }
                else
                {
                    // A file with no local action has its remote copy checked; a lookup that
                    // throws leaves mf null, and the file is skipped.
                    AdcFile mf = null;
                    try
                    {
                        string resourcePath = GetResourcePath(file);
                        mf = InfoQuery.FolderInfoRequestProcessor.GetFileMetadata(resourcePath, _provider);
                    }
                    // ReSharper disable EmptyGeneralCatchClause
                    catch (Exception)
                    // ReSharper restore EmptyGeneralCatchClause
                    { }
                    // A remote copy newer than the local write time is downloaded over the local
                    // file; for example, remote 10:05 against local 10:00 downloads, while equal
                    // times do nothing.
                    if (mf != null && mf.LastModifiedTime > evaluation.LastFileWriteTime)
                    {
                        
                        FileDownloadRequest fileDownloadRequest = new FileDownloadRequest
                        {
                            Destination = file,
                            URL = mf.ResourceRawURI,
                            NoPathMappingNeeded = true
                        };

                        _provider.DownloadFile(fileDownloadRequest, mf);
                    }
                }
            }
        }

        /// <summary>
        /// Watcher callbacks only log and queue the path; all evaluation happens later in
        /// ProcessQueue.
        /// </summary>
        [ExcludeFromCodeCoverage]
        private void WatcherOnRenamed(object sender, RenamedEventArgs renamedEventArgs)
        {
            Context.Current.Logger.InfoFormat("File: {0} renamed.", renamedEventArgs.FullPath);
            CacheEvent(renamedEventArgs.FullPath);
        }
        [ExcludeFromCodeCoverage]
        private void WatcherOnCreated(object sender, FileSystemEventArgs fileSystemEventArgs)
        {
            Context.Current.Logger.InfoFormat("File: {0} created.", fileSystemEventArgs.FullPath);
            CacheEvent(fileSystemEventArgs.FullPath);
        }
        [ExcludeFromCodeCoverage]
        private void WatcherOnChanged(object sender, FileSystemEventArgs fileSystemEventArgs)
        {
            Context.Current.Logger.InfoFormat("File: {0} changed.", fileSystemEventArgs.FullPath);
            CacheEvent(fileSystemEventArgs.FullPath);
        }
        /// <summary>
        /// Gate used before queueing and re-queueing. It returns false when the path, taken as a
        /// file or folder by its IO type, does not exist, when it is a temp file, or when any check
        /// throws. It returns true otherwise, including for IO types that are neither file nor
        /// folder.
        /// </summary>
        public bool CheckFileForProceed(string fullPath)
        {
            try
            {
                var ioType = WindowsOSHelper.GetIOType(fullPath);
                if ((ioType == IOTypes.IOFile && !WindowsOSHelper.FileExists(fullPath)) ||
                    (ioType == IOTypes.IOFolder && !WindowsOSHelper.FolderExists(fullPath)))
                {
                    Context.Current.Logger.WarnFormat("{0}: doesn't exist. Didn't add to cache.", fullPath);
                    return false;
                }
                else if (WindowsOSHelper.IsTempFile(fullPath))
                {
                    Context.Current.Logger.DebugFormat("Should not proceed with temp file: {0}", fullPath);
                    return false;
                }
            }
            catch (Exception ex)
            {
                Context.Current.Logger.WarnFormat("Exception occurred during check file: '{0}' for proceed: {1}", fullPath, ex.Message);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Queues the path stamped with the current time and makes sure a drain task is running;
        /// rejected paths are only logged by CheckFileForProceed.
        /// </summary>
        private void CacheEvent(string fullPath)
        {
            if (CheckFileForProceed(fullPath))
            {
                Context.Current.Logger.InfoFormat("CacheEvent start fullPath: {0}.", fullPath);
                _queue.Enqueue(fullPath, new UploadItem
                {
                    AddedTime = DateTime.Now, 
                    FullPath = fullPath
                });
                StartQueueTask();
            }
        }

        [ExcludeFromCodeCoverage]
        private void StartQueueTask()
        {
            if (_queueTask != null && !_queueTask.IsCompleted)
            {
                Context.Current.Logger.InfoFormat("Queue running queue count: {0}.", _queue.Count);
                return;
            }
            lock (_queueTaskLock)
            {
                if (_queueTask != null && !_queueTask.IsCompleted)
                {
                    Context.Current.Logger.InfoFormat("Queue running2 queue count: {0}.", _queue.Count);
                    return;
                }
                Context.Current.Logger.InfoFormat("Starting queue queue count: {0}.", _queue.Count);
                var cancelToken = _cancelSource.Token;
                _queueTask = Task.Factory.StartNew(ProcessQueue, cancelToken, cancelToken);
            }
        }

        /// <summary>
        /// Loops until TryGetItem returns null, which happens when the queue is empty or
        /// cancellation is requested; the next CacheEvent then starts a new task. NoAction items
        /// are dropped.
        /// </summary>
        private void ProcessQueue(object token)
        {
            var cancelToken = (CancellationToken)token;
            UploadItem item;
            while ((item = TryGetItem(cancelToken)) != null)
            {
                try
                {
                    var evaluation = EvaluateFile(item.FullPath);                   
                    switch(evaluation.FileAction)
                    {
                        case EvaluationResult.EvaluationAction.Delete:                        
                            // Deletes are handed to the timer-driven list with ReplaceWithStub set
                            // and AddedTime set ten seconds ahead.
                            _deleteList.Enqueue(item.FullPath, new DeleteItem
                            {
                                AddedTime = DateTime.Now.AddSeconds(_maxWaitBeforeDelete),
                                FullPath = item.FullPath,
                                ReplaceWithStub = true
                            });
                            break;
                        case EvaluationResult.EvaluationAction.Upload:
                        case EvaluationResult.EvaluationAction.MarkedForUpload:
                            SendFile(item);
                            break;
                    }
                }
                catch (Exception ex)
                {
                    // On failure the item goes back into the queue with a new AddedTime, so it
                    // waits another five seconds; a path that no longer exists or is a temp file
                    // is dropped instead.
                    if(CheckFileForProceed(item.FullPath))
                    {
                        item.AddedTime = DateTime.Now;
                        _queue.Enqueue(item.FullPath, item);
                    }

                    Context.Current.Logger.ErrorFormat("FileSystemMonitor.ProcessQueue for file: {0}, exception: {1}", item.FullPath, ex);
                }
            }
        }

        /// <summary>
        /// Waits on the head item until five seconds after its AddedTime, at most three minutes,
        /// then dequeues. For example, if the head was added at 12:00:00 and it is now 12:00:02, it
        /// waits 3 s. The wait uses the token's handle, so Stop wakes it at once and null is
        /// returned. The lock is held throughout the wait.
        /// </summary>
        UploadItem TryGetItem(CancellationToken token)
        {
            lock (_tryGetLock) // ensure that the item we are trying to get is always the first in the queue.
            {
                UploadItem retval = null;
                UploadItem item;
                if (_queue.TryPeek(out item))
                {
                    var deviation = item.AddedTime.AddSeconds(5).Subtract(DateTime.Now);
                    if (deviation.TotalMilliseconds > 0)
                    {
                        if (deviation.TotalMinutes > 3)
                            deviation = TimeSpan.FromMinutes(3);
                        token.WaitHandle.WaitOne(deviation);
                    }
                }
                if (!token.IsCancellationRequested)
                {
                    _queue.TryDequeue(out retval);
                }
                return retval;
            }
        }

        /// <summary>
        /// Writes a MarkedForUpload history event before queueing the upload, so while that is the
        /// last event EvaluateFile reports MarkedForUpload and DeleteFile leaves the file alone.
        /// </summary>
        private void SendFile(UploadItem item)
        {
            var filePath = item.FullPath;
            string resourcePath = GetResourcePath(filePath);
            FileHistory.SaveFileEvent(filePath, DateTime.Now, FileHistoryType.MarkedForUpload);
            PersistentQueue.EnQueue(new FileUploadItem(filePath, resourcePath, item.UnreadMsg,WindowsOSHelper.GetFileCreationTime(filePath), FileAction.UploadFile, DuplicacteFileOption.None, KeepAnnotationsType.Unspecified, UploadSnapshotAction.KeepFileAfterSnapshot, FolderLocations.FailedUploadFolder, null, string.Empty, string.Empty));
        }

        /// <summary>
        /// Converts the local path to its HTTP form, then lets the mapper translate it; a null from
        /// the mapper keeps the HTTP form. Needs _mapper, which Start sets.
        /// </summary>
        private string GetResourcePath(string filePath)
        {
            var retval = CloudPath.HttpPath(filePath);
            retval = _mapper.ToResourcePath(retval) ?? retval;                      
            return retval;
        }

        /// <summary>
        /// Checks run in a fixed order and the first match decides: missing, folder metadata,
        /// hidden or system or .tmp, stub, pending upload, changed since the last persisted sync,
        /// and finally a stale copy to delete.
        /// </summary>
        internal EvaluationResult EvaluateFile(string filePath)
        {
            bool fileExists = WindowsOSHelper.FileExists(filePath);
            if (!fileExists)
                return new EvaluationResult { FileAction = EvaluationResult.EvaluationAction.NoAction, FileExists = fileExists };
            if (FolderINI.IsFolderMetadataFile(filePath))
                return new EvaluationResult { FileAction = EvaluationResult.EvaluationAction.NoAction, FileExists = fileExists, IsHiddenOrSystem = true };

            string extension = Path.GetExtension(filePath);
            bool isHiddenOrSystem = ((WindowsOSHelper.GetFileAttributes(filePath) & (FileAttributes.Hidden | FileAttributes.System)) > 0) ||
                                    (extension != null && extension.Equals(".tmp", StringComparison.InvariantCultureIgnoreCase));
            if (isHiddenOrSystem)
                return new EvaluationResult { FileAction = EvaluationResult.EvaluationAction.NoAction, FileExists = fileExists, IsHiddenOrSystem = true };
            
            var retval = new EvaluationResult
            {
                FileExists = fileExists,
                IsHiddenOrSystem = isHiddenOrSystem,
                IsStubFile = filePath.IsStubFile(),
                LastHistoryEvent = FileHistory.GetLastEvent(filePath),
                LastFileWriteTime = WindowsOSHelper.GetFileLastWriteTime(filePath),
                LastPersistedEvent = FileHistory.GetLastEventWithLastModifed(filePath),
                FileSize = fileExists ? WindowsOSHelper.GetFileSize(filePath) : -1,
            };

            // A stub is uploaded only when HasChanged reports a change; its history is not
            // consulted.
            if (retval.IsStubFile)
            {
                if (filePath.HasChanged())
                    retval.FileAction = EvaluationResult.EvaluationAction.Upload;
                else
                    retval.FileAction = EvaluationResult.EvaluationAction.NoAction;
                return retval;
            }
            // A pending upload wins over every later rule, so a file marked for upload is never
            // judged deletable.
            if(retval.LastHistoryEvent != null && retval.LastHistoryEvent.Type == FileHistoryType.MarkedForUpload)
            {
                retval.FileAction = EvaluationResult.EvaluationAction.MarkedForUpload;
                return retval;
            }
            // Compares the write time, with sub-milliseconds stripped, against the last persisted
            // remote modified time; any difference, or no persisted event at all, counts as a
            // local change. Empty files and files whose last event is Downloading are not
            // uploaded, so a download in progress is not sent back.
            if (retval.LastPersistedEvent == null || retval.LastFileWriteTime.StripPastMs() != retval.LastPersistedEvent.ADCLastModified)
            {
                if (retval.FileSize > 0 && (retval.LastHistoryEvent == null || retval.LastHistoryEvent.Type != FileHistoryType.Downloading))
                    retval.FileAction = EvaluationResult.EvaluationAction.Upload;
                else
                    retval.FileAction = EvaluationResult.EvaluationAction.NoAction;
                return retval;
            }
            // Both the write time and the last persisted event must be at least a full day before
            // today's midnight, and the write must come before that event. For example, with today
            // the 10th, a write on the 7th and an event at noon on the 8th qualify. An event at
            // noon on the 9th is only 12 hours before midnight, so the file is kept.
            if (!retval.IsStubFile && (DateTime.Today.Subtract(retval.LastFileWriteTime).TotalDays >= 1 && DateTime.Today.Subtract(retval.LastPersistedEvent.Time).TotalDays >= 1) && retval.LastFileWriteTime < retval.LastPersistedEvent.Time)
            {   //The file is more than 1 day old, was placed on the FS when we know it should be stubbed and it has no pending events
                retval.FileAction = EvaluationResult.EvaluationAction.Delete;
                return retval;
            }            
            retval.FileAction = EvaluationResult.EvaluationAction.NoAction;
            return retval;
        }

        [ExcludeFromCodeCoverage]
        public void Stop(bool isCleanupRequired)
        {
            _watcher.EnableRaisingEvents = false;
            try
            {
                _cancelSource.Cancel(false);
                var tasks = new[] {_syncTask, _queueTask}.Where(task => task != null);
                var runningTasks = tasks.ToArray();
                if (runningTasks.Length > 0)
                    Task.WaitAll(runningTasks, TimeSpan.FromSeconds(15));
            }
            catch { }
            finally
            {
                _deleteTimer.Change(Timeout.Infinite, Timeout.Infinite);
            }

            // Cleanup deletes the whole watched folder recursively and recreates it as an NSE
            // folder, with a GUID chosen by the provider's product family.
            if (isCleanupRequired)
            {
                string _PAProfixID = "669B98C1-856B-4825-877E-8AAA005B4D9A";
                string _CSProfixID = "EB9113A1-603E-419B-9018-D89D5A3C0D02";
                
                bool recursive = true;
                WindowsOSHelper.TryDeleteFolderIfExists(this.FolderPath, recursive);
                var productFamilyID = _provider.ProductFamily == PaProductFamily.PracticeAdvisor ? _PAProfixID : _CSProfixID;
                WindowsOSHelper.CreateNSEFolder(FolderPath, new Guid(productFamilyID));
            }
        }

        /// <summary>
        /// Folders go straight to NSE directory removal. For files, the action is re-evaluated at
        /// delete time, with NoAction=0, Upload=1, Delete=2 and MarkedForUpload=3. The first mask
        /// matches only MarkedForUpload (3&amp;3), so pending uploads are kept. The second matches
        /// Upload (1&amp;1), so changed files are queued for upload instead. Delete and NoAction
        /// (2&amp;1=0, 0&amp;1=0) fall through to removal.
        /// </summary>
        private void DeleteFile(DeleteItem item)
        {
            var filePath = item.FullPath;
            if(WindowsOSHelper.FolderExists(filePath))
            {
                FolderINI.TryDeleteNSEDirectory(filePath);
                return;
            }
            var evaluation = EvaluateFile(filePath);
            if ((evaluation.FileAction & EvaluationResult.EvaluationAction.MarkedForUpload) == EvaluationResult.EvaluationAction.MarkedForUpload)
                return;
            if((evaluation.FileAction & EvaluationResult.EvaluationAction.Upload) == EvaluationResult.EvaluationAction.Upload)
            {
                // Upload !!! Do not remove file.
                if(CheckFileForProceed(filePath))
                {
                    SendFile(new UploadItem
                    {
                        AddedTime = DateTime.Now,
                        FullPath = filePath,
                        FailedAttempts = evaluation.LastHistoryEvent != null && evaluation.LastHistoryEvent.Type == FileHistoryType.FailedUpload ? 1 : 0
                    });
                }
                return;
            }
            // Only an existing, non-hidden file is removed; its history goes with it, so a later
            // file at that path has no persisted event and counts as changed.
            if (evaluation.FileExists && !evaluation.IsHiddenOrSystem)
            {
                // Remove.
                DateTime cTime, aTime, wTime;
                Kernel32.GetFileTimes(filePath, out cTime, out aTime, out wTime);

                if (Kernel32.TryDelete(filePath))
                {
                    DeleteHistory(filePath);

                    if (item.ReplaceWithStub && File.Exists(filePath))
                        File.Delete(filePath);
                }
                else
                {
                    // The timer retries a failed delete: FailedAttempts makes ProcessDeleteList
                    // wait 2000 ms from this new AddedTime.
                    item.FailedAttempts++;
                    item.AddedTime = DateTime.Now;
                    _deleteList.Enqueue(item.FullPath, item);
                }
            }
            else if (WindowsOSHelper.FolderExists(filePath))
            {
                try
                {                    
                    WindowsOSHelper.DeleteFolder(filePath, true);
                }
                catch (Exception)
                {
                }
            }
        }

        // allow this method to be visible during testing
        [ExcludeFromCodeCoverage]
        internal void DeleteHistory(string filePath)
        {
            // Removes every monitored-file row whose path matches case-insensitively, then commits
            // once.
            using (var db = new PaDatabase())
            {
                var stales = db.MonitoredFiles.Where(x => x.FilePath.Equals(filePath, StringComparison.InvariantCultureIgnoreCase)).ToList();
                stales.ForEach(history => db.MonitoredFiles.Remove(history));
                db.SaveChanges();
            }
        }
        private static object LockObject = new object();

        /// <summary>
        /// delete file. Do not delete folder if not empty!
        /// </summary>
        /// <param name="filePath"></param>
        [ExcludeFromCodeCoverage]
        public void DeleteOrphanedFile(string filePath)
        {
            // Only paths under the watched folder, compared case-insensitively as a prefix, are
            // deleted; any other path is ignored.
            if (filePath.StartsWith(FolderPath, StringComparison.CurrentCultureIgnoreCase))
            {
                RecursiveDelete(filePath);
            }
        }

        /// <summary>
        /// Deletes children depth-first, then the path itself, each through DeleteFile without stub
        /// replacement. Files that still need uploading are sent instead of removed, and a folder
        /// ends up in TryDeleteNSEDirectory.
        /// </summary>
        private void RecursiveDelete(string filePath)
        {
            if (WindowsOSHelper.FolderExists(filePath))
            {
                string[] filesInFolder = WindowsOSHelper.GetFileSystemEntries(filePath);
                foreach (string file in filesInFolder)
                {
                    RecursiveDelete(file);
                }
            }
            DeleteFile(new DeleteItem
                {
                    FullPath = filePath,
                    AddedTime = DateTime.Now,
                    ReplaceWithStub = false
                });
        }
    }

    /// <summary>
    /// Entry in the delete queue; AddedTime and FailedAttempts together decide when
    /// ProcessDeleteList may retry it.
    /// </summary>
    public class DeleteItem
    {
        public DateTime AddedTime { get; set; }
        public string FullPath { get; set; }
        public int FailedAttempts { get; set; }

        public bool ReplaceWithStub { get; set; }
    }

    /// <summary>
    /// Entry in the upload queue; TryGetItem holds it until five seconds after AddedTime, and
    /// SendFile passes UnreadMsg on to the persistent upload.
    /// </summary>
    public class UploadItem
    {
        public DateTime AddedTime { get; set; }
        public string FullPath { get; set; }
        public int FailedAttempts { get; set; }
        public string UnreadMsg { get; set; }
    }
}
