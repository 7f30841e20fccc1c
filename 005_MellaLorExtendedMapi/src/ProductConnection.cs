using System;
using System.Collections.Generic;
using System.ComponentModel.Design;
using System.Diagnostics;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using MellaLor.ExtendedMapi.Business.Folders;
using MellaLor.ExtendedMapi.Helpers;
using MellaLor.Utilities;
using MellaLor.Utilities.ElvoLix.Notifications;
using MellaLor.Utilities.ElvoLix.Resources;
using MellaLor.Utilities.Services;
using log4net;
using logger = MellaLor.Utilities.Context;

namespace MellaLor.ExtendedMapi
{
    [ComVisible(true)]
    public partial class ProductConnection : IProductConnectionEx
    {
        /// <summary>
        /// Minimum delay before a reconnect announces new calendar folders; the folder build time
        /// counts toward it, so a build that took 400 ms sleeps only 1100 ms more.
        /// </summary>
        private const int _waitTimeInMs = 1500;
        private static readonly Guid MappingSignature = Guid.Parse("1E7BA6C6-3726-4434-BCC7-08FCE9FF7FD0");

        #region Private Members

        /// <summary>
        /// Static and set by every constructor call, so all entry IDs built by the static helpers
        /// use the most recently constructed connection's UID.
        /// </summary>
        public static byte[] _mapiUID;
        private static byte[] _storeRecordKey;
        private static byte[] _storeEntryID;
        private static byte[] _MDBProviderID;
        private static ulong _storeSupportMask;

        public static NotificationSink notificationSink;
        private static ContentManager _contentManager;

        public AttachmentCache AttachCache { get; set; }

        // resources
        public static ResourceStrings _resourceStrings;

        // connection status
        public static bool _isCurrentlyConnected = false;
        private ConnectionStatus _connectionStatus;

        // this syncs all memory accesses to the folders
        private readonly ReaderWriterLockSlim _locker = new ReaderWriterLockSlim(LockRecursionPolicy.SupportsRecursion);

        /// <summary>
        /// Flat list of every folder in the store, used for entry-ID lookup; calendar folders are
        /// added and removed at runtime, so all access goes through _locker.
        /// </summary>
        private readonly List<MessageStoreFolder> _folders;
        private readonly IPMRootFolder _ipmRootFolder;

        private readonly PaProductFamily _productFamily;

        // these are the folders
        private readonly byte[] ipmRootEntryId;
        private readonly byte[] receiveFolderEntryId;

        private readonly byte[] rootEntryId;
        private readonly byte[] searchEntryId;
        private readonly byte[] trashEntryId;
        private readonly byte[] freebusyEntryId;
        private readonly byte[] reminderEntryId;

        #endregion

        #region Public Members

        public static ILog Logger;

        #endregion

        // constructors -- define the base top level folders you want
        public ProductConnection(string productName, byte[] mapiUID, byte[] storeEntryID, byte[] recordKey, byte[] MDBProviderID, ulong storeSupportMask)
        {
            SetupLogging();
            Logger.Info("YAAAAY PRODUCTCONNECTION");

            // Must be assigned before the special folder entry IDs below are built, because
            // FolderTypeToEntryId reads this static field.
            _mapiUID = mapiUID;

            // Initialize the pre-defined special folders containing events
            rootEntryId = FolderTypeToEntryId(SpecialFolderType.Root);
            ipmRootEntryId = FolderTypeToEntryId(SpecialFolderType.IpmRoot);
            receiveFolderEntryId = FolderTypeToEntryId(SpecialFolderType.Receive);
            searchEntryId = FolderTypeToEntryId(SpecialFolderType.Search);
            trashEntryId = FolderTypeToEntryId(SpecialFolderType.Trash);
            freebusyEntryId = FolderTypeToEntryId(SpecialFolderType.FreeBusy);
            reminderEntryId = FolderTypeToEntryId(SpecialFolderType.Reminder);

            // Throws if productName does not match a PaProductFamily member (case is ignored), so
            // construction fails on an unknown product name.
            _productFamily = (PaProductFamily) Enum.Parse(typeof (PaProductFamily), productName, true);

            _storeRecordKey = recordKey;
            _storeEntryID = storeEntryID;
            _MDBProviderID = MDBProviderID;
            _storeSupportMask = storeSupportMask;

            notificationSink = new NotificationSink();

            _resourceStrings = new ResourceStrings();
            _resourceStrings.GetResources();

            Properties = new PersistentNamedPropertyManager();
            // Appended to every item and attachment property array returned to the client.
            CommonItemProperties = new List<Property>
                               {
                                   Properties.Find(PropertyIDs.PR_STORE_SUPPORT_MASK).Clone(_storeSupportMask),
                                   Properties.Find(PropertyIDs.PR_STORE_RECORD_KEY).Clone(_storeRecordKey),
                                   Properties.Find(PropertyIDs.PR_STORE_ENTRYID).Clone(_storeEntryID)
                               };
            // Appended to every row of hierarchy and contents tables; attachment and recurrence
            // tables pass null instead.
            CommonTableProperties = new List<Property>
                                {
                                    Properties.Find(PropertyIDs.PR_MDB_PROVIDER).Clone(_MDBProviderID),
                                    Properties.Find(PropertyIDs.PR_STORE_RECORD_KEY).Clone(_storeRecordKey),
                                    Properties.Find(PropertyIDs.PR_STORE_ENTRYID).Clone(_storeEntryID),
                                    Properties.Find(PropertyIDs.PR_STORE_SUPPORT_MASK).Clone(_storeSupportMask),
                                    Properties.Find(PropertyIDs.PR_MAPPING_SIGNATURE).Clone(MappingSignature.ToByteArray())
                                };


            // now create some base folders
            var reminderFolder = new ReminderFolder(SpecialFolderType.Search, Properties, reminderEntryId,
                                                    GetFolderCaches, null);
            // Kept in a field because calendar folders are attached to and detached from this
            // folder as the connection changes.
            var ipmRoot = _ipmRootFolder = new IPMRootFolder(SpecialFolderType.Root, Properties, ipmRootEntryId, null);
            var recieveFolder = new RecieveFolder(SpecialFolderType.Root, Properties, receiveFolderEntryId, null);
            var searchFolder = new SearchFolder(SpecialFolderType.Root, Properties, searchEntryId,
                                                new List<MessageStoreFolder> {reminderFolder});
            var trash = new TrashFolder(SpecialFolderType.Root, Properties, trashEntryId, null);
            var freebusy = new FreeBusyFolder(SpecialFolderType.FreeBusy, Properties, freebusyEntryId, null);
            var root = new RootFolder(Properties, rootEntryId,
                                      new List<MessageStoreFolder>
                                          {ipmRoot, recieveFolder, searchFolder, trash, freebusy});

            // Only the fixed special folders are present at startup; calendar folders are added
            // once the content manager reports a connection.
            _folders = new List<MessageStoreFolder>
                           {root, trash, searchFolder, recieveFolder, ipmRoot, reminderFolder, freebusy};

            _contentManager = new ContentManager(_productFamily);
            // Subscribed last so the folder list and lock already exist when the first status
            // change arrives.
            _contentManager.OnConnectionChanged += OnConnectionChange;

            Logger.Info("YAAAAY SUCCESSFUL PRODUCTCONNECTION");
        }

        /// <summary>
        /// On connect, rebuilds calendar folders on a background task and returns at once; on
        /// disconnect, removes them synchronously. Both paths end with a hierarchy-table
        /// notification on the IPM root.
        /// </summary>
        internal void OnConnectionStatusChanged(bool isConnected, bool delay = false)
        {
            if (isConnected)   // came online
            {
                Task.Factory.StartNew((() =>
                    {
                        Stopwatch watch = Stopwatch.StartNew();  // keep track of how long this takes so events are in-sync between users
                        var newFolders = CreateCalendarFolders();
                        watch.Stop();
                        int elapsedMs = (int)watch.ElapsedMilliseconds;
                        if (delay && (elapsedMs < _waitTimeInMs))   // give some time for the clients before we send out notifications (ie. fieldwork updates, etc)
                            Thread.Sleep(_waitTimeInMs - elapsedMs);

                        // Checked after the sleep so a disconnect that happened meanwhile does not
                        // bring stale folders back.
                        if (_isCurrentlyConnected == false)   // connection status might have changed while we were sleeping / waiting
                            return;

                        _locker.EnterWriteLock();
                        var mutableFolders = _folders;
                        foreach (var newFolder in newFolders)
                        {
                            // A calendar folder with the same entry ID is replaced rather than
                            // duplicated, so repeated connect events leave one folder per
                            // calendar.
                            MessageStoreFolder existingFolder = mutableFolders.Find(f => (f.GetFolderType() == SpecialFolderType.Calendar) && CompareEntryIds(f.GetID(), newFolder.GetID()));
                            if (existingFolder != null)
                            {
                                _folders.Remove(existingFolder);
                                _ipmRootFolder.RemoveChild(existingFolder);
                            }

                            _folders.Add(newFolder);
                            _ipmRootFolder.AddChild(newFolder);
                        }
                        _locker.ExitWriteLock();

                        // Sent after releasing the write lock, so a client that reacts by reading
                        // the hierarchy does not block on it.
                        notificationSink.ItemChanged(_ipmRootFolder.EntryId, NotificationType.TableModified, TableNotificationType.HeirarchyTable);
                    }));
                return;
            }

            // else, went offline (note that we should not refer to the _contentManager at all since it might already be disposed!)
            _locker.EnterWriteLock();
            var foldersToDelete = _folders.Where(f => f.GetFolderType() == SpecialFolderType.Calendar).ToList();
            foreach (var folder in foldersToDelete)
            {
                _folders.Remove(folder);
                _ipmRootFolder.RemoveChild(folder);
            }
            _locker.ExitWriteLock();

            notificationSink.ItemChanged(_ipmRootFolder.EntryId, NotificationType.TableModified, TableNotificationType.HeirarchyTable);
        }

        /// <summary>
        /// Byte-wise equality with one exception: an empty ID is treated as the root folder's ID
        /// when the other ID is not empty, so two empty IDs compare equal.
        /// </summary>
        public bool CompareEntryIds(byte[] entryId1, byte[] entryId2)
        {
            // substitute the root entry ID if one of the entryIDs is empty
            if ((entryId1.Length == 0) && (entryId2.Length != 0))
                entryId1 = rootEntryId;
            else if ((entryId2.Length == 0) && (entryId1.Length != 0))
                entryId2 = rootEntryId;

            // Null checks come after the Length reads above, so a null argument throws there
            // instead of returning false.
            if ((entryId1 == null) || (entryId2 == null))
                return false;

            // slow compare of all bytes
            if (entryId1.Length != entryId2.Length)
                return false;
            for (int i = 0; i < entryId1.Length; i++)
            {
                if (entryId1[i] != entryId2[i])
                    return false;
            }

            return true;
        }

        public INamedPropertyManager GetPropertyManager()
        {
            return Properties;
        }

        #region IProductConnectionEx Members

        public MessageStoreFolder GetFolderByEntryId(int iType, byte[] entryId)
        {
            _locker.EnterReadLock();
            // The first folder whose IsMine accepts the ID wins, so list order matters when
            // folders overlap.
            MessageStoreFolder folder = _folders.FirstOrDefault(x => x.IsMine(iType, entryId));
            _locker.ExitReadLock();
            return folder;
        }

        /// <summary>
        /// Returns the properties of the item in question --
        /// </summary>
        /// <param name="entryId">One of the Entry IDs we returned from our CreateEntryID routine.</param>
        /// <returns>The properties list to pass back.</returns>
        public object[,] GetItemProperties(byte[] entryId)
        {
            int iEntryIDType = EntryIdHelper.GetIdType(entryId);

            Logger.DebugFormat("GetItemProperties. EntryIdType: {0}.", iEntryIDType);

            MessageStoreFolder folder = GetFolderByEntryId(iEntryIDType, entryId);
            if (folder == null)
            {
                // A type-33 ID that matches no folder while connected is treated as a lost
                // calendar folder; toggling the status drops and rebuilds the calendar folders on
                // a background task, and the call still returns null.
                if ((iEntryIDType == (int)SpecialFolderType.Calendar) && _isCurrentlyConnected)
                {
                    Logger.Error("The calendar folder cannot be found.");
                    OnConnectionStatusChanged(false, true);
                    OnConnectionStatusChanged(true, true);
                    Thread.Sleep(100);
                    Logger.Info("An attempt has been made to reconstruct calendar folder.");
                }

                return null;
            }

            Property[] properties = folder.GetItemProperties(entryId);
            if (properties == null)
                ErrorHandling.ThrowComException(ErrorHandling.Errors.NullProperties);
            // Throws a COM error if the folder returns null properties; the null is never passed
            // on to the client.
            return properties.ToMAPIPropertyArray(CommonItemProperties);  // translate the properties to Outlook/MAPI compatible formats
        }

        /// <summary>
        /// Returns the table of heirarchy items to be displayed in the UI --
        /// </summary>
        /// <param name="entryId">One of the Entry IDs we returned from our CreateEntryID routine.</param>
        /// <returns>The table of heirarchy items to be displayed.</returns>
        public object[,,] GetItemHeirarchyTable(byte[] entryId)
        {
            int iEntryIDType = EntryIdHelper.GetIdType(entryId);

            Logger.DebugFormat("GetItemHeirarchyTable. EntryIdType: {0}.", iEntryIDType);

            MessageStoreFolder folder = GetFolderByEntryId(iEntryIDType, entryId);
            if (folder == null)
                return (null);

            var tables = folder.GetItemHeirarchyTable(entryId);
            return tables.ToMAPIPropertyTable(CommonTableProperties);  // translate the table to Outlook/MAPI compatible formats
        }

        /// <summary>
        /// Returns the table of content items we store in this folder.
        /// </summary>
        /// <param name="entryId">One of the Entry IDs we returned from our CreateEntryID routine.</param>
        /// <returns>The table of content items to be displayed.</returns>
        public object[,,] GetItemContentsTable(byte[] entryId)
        {
            int iEntryIDType = EntryIdHelper.GetIdType(entryId);

            Logger.DebugFormat("GetItemContentsTable. EntryIdType: {0}", iEntryIDType);

            MessageStoreFolder folder = GetFolderByEntryId(iEntryIDType, entryId);
            if (folder == null)
                return (null);

            var tables = folder.GetItemContentTableData(entryId);
            return tables.ToMAPIPropertyTable(CommonTableProperties);  // translate the table to Outlook/MAPI compatible formats
        }

        /// <summary>
        /// Returns the item attachment table for the given item
        /// </summary>
        /// <param name="entryId">One of the Entry IDs we returned from our CreateEntryID routine.</param>
        /// <param name="attachIndex">The attachment index passed on to the folder.</param>
        /// <returns>The table of attachments.</returns>
        public object[,,] GetItemAttachmentTable(byte[] entryId, uint attachIndex)
        {
            int iEntryIDType = EntryIdHelper.GetIdType(entryId);

            MessageStoreFolder folder = GetFolderByEntryId(iEntryIDType, entryId);
            if (folder == null)
                return (null);

            var tables = folder.GetItemAttachmentTableData(entryId, attachIndex);
            return tables.ToMAPIPropertyTable(null);  // translate the table to Outlook/MAPI compatible formats
        }

        public ISpecialFolder GetSpecialFolderID(SpecialFolderType type)
        {
            _locker.EnterReadLock();
            ISpecialFolder specialFolder = _folders.FirstOrDefault(x => x.GetFolderType() == type);
            _locker.ExitReadLock();
            return specialFolder;
        }

        public ISpecialFolder[] GetAllSpecialFolderIDs()
        {
            _locker.EnterReadLock();
            // Every folder except Root, including calendar folders currently attached.
            ISpecialFolder[] specialFolders = _folders.Where(f => f.GetFolderType() != SpecialFolderType.Root).ToArray();
            _locker.ExitReadLock();
            return specialFolders;
        }

        public static byte[] FolderTypeToEntryId(SpecialFolderType? s)
        {
            return EntryIdHelper.BuildEntryId(_mapiUID, s, null, false, 1);
        }

        public static byte[] FolderTypeAndIdToEntryId(SpecialFolderType? s, byte[] folderClientId)
        {
            return EntryIdHelper.BuildEntryId_V2(_mapiUID, s, null, folderClientId, false);
        }

        public List<MessageStoreFolder> CreateCalendarFolders()
        {
            Logger.Info("Beginning of CreateCalendarFolders.");
            var list = new List<MessageStoreFolder>();
            try
            {
                // Any failure is logged and an empty list is returned, so a connect with no
                // reachable provider simply adds no calendar folders.
                List<FolderProps> calendarFolders = _contentManager.GetProviderMetadata().Calendar.Folders;
                // A new attachment cache replaces the old one on each rebuild and is shared by
                // every calendar folder built in this pass.
                AttachCache = new AttachmentCache();
                foreach (var folderProps in calendarFolders)
                {
                    // The folder's client ID is carried as UTF-8 bytes inside the entry ID, so the
                    // same provider folder ID always yields the same entry ID, which is what the
                    // replace logic on reconnect relies on.
                    byte[] folderClientId = Encoding.UTF8.GetBytes(folderProps.ID);
                    byte[] folderEntryId = EntryIdHelper.BuildEntryId_V2(_mapiUID, SpecialFolderType.Calendar, null,
                                                                         folderClientId, false);
                    var newFolder = new CalendarFolder(SpecialFolderType.IpmRoot, folderEntryId, Properties, AttachCache, _contentManager, folderProps);
                    list.Add(newFolder);
                }
                Logger.InfoFormat("Retrieved {0} calendar folders.", list.Count());
            }
            catch (Exception ex)
            {
                Logger.Error("Error trying to create calendar folders.", ex);
            }
            return list;
        }

        public static byte[] GetStoreRecordKey()
        {
            return _storeRecordKey;
        }

        public static byte[] GetMDBProviderID()
        {
            return _MDBProviderID;
        }

        public static ulong GetStoreSupportMask()
        {
            return _storeSupportMask;
        }

        #endregion

        private void OnConnectionChange(ConnectionStatus connectionStatus)
        {
            // Repeated reports of the same status are ignored, so folders are not rebuilt twice
            // for one connect.
            if (_connectionStatus == connectionStatus)
            {
                return;
            }

            _connectionStatus = connectionStatus;
            // Set before handling the change, because the background rebuild checks this flag
            // after sleeping.
            _isCurrentlyConnected = (connectionStatus == ConnectionStatus.Connected);
            OnConnectionStatusChanged(_isCurrentlyConnected);
        }

        #region Properties

        public PersistentNamedPropertyManager Properties { get; private set; }

        private List<Property> CommonItemProperties { get; set; }

        private List<Property> CommonTableProperties { get; set; }

        #endregion
    }
}
