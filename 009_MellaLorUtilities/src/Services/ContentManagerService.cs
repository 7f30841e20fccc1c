using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Xml;
using jabber.protocol.client;
using MellaLor.Utilities.ElvoLix;
using MellaLor.Utilities.ElvoLix.Calendar;
using MellaLor.Utilities.ElvoLix.Contacts;
using MellaLor.Utilities.ElvoLix.FeaturesArea;
using MellaLor.Utilities.ElvoLix.Files;
using MellaLor.Utilities.ElvoLix.Notifications;
using MellaLor.Utilities.ElvoLix.ResourceMapping;
using MellaLor.Utilities.ElvoLix.Resources;
using MellaLor.Utilities.ElvoLix.Signon;
using MellaLor.Utilities.ElvoLix.TimeAndBilling;
using MellaLor.Utilities.Extensions;
using MellaLor.Utilities.Helpers;
using MellaLor.Utilities.Jabber;
using MellaLor.Utilities.Jabber.Messages;

namespace MellaLor.Utilities.Services
{
    /// <summary>
    /// The client side of the bus: opens its own ElvoLixChannel, sends every request as an IQ payload
    /// to the room member that advertises the authority of the request's namespace (the agent), and
    /// turns the agent's notification messages into the events of IContentManagerService. A process
    /// that advertises uidisplay#authority (the tray) also gets the agent's UI requests as events.
    /// Events are raised in order on a worker, never on the channel's reading thread, so handlers may
    /// call back into the service.
    /// </summary>
    public class ContentManagerService : IContentManagerService
    {
        public const string FilesNamespace = "http://cyvavio.com/wsf/files";
        public const string ContactsNamespace = "http://cyvavio.com/wsf/contacts";
        public const string CalDavNamespace = "http://cyvavio.com/wsf/caldav";
        public const string TimeDavNamespace = "http://cyvavio.com/wsf/timedav";
        public const string SyncInfoNamespace = "http://cyvavio.com/wsf/syncinfo";
        public const string NotificationNamespace = "http://cyvavio.com/wsf/notification";
        public const string UIDisplayNamespace = "http://cyvavio.com/wsf/uidisplay";

        /// <summary>Milliseconds a file request (downloads included) may take.</summary>
        private const int FilesTimeout = 300000;

        private static int _instances;

        private readonly ElvoLixChannel _channel;
        private readonly FeatureConfigurationMethod _features;
        private readonly FilesHandler _filesHandler;
        private readonly ContactsHandler _contactsHandler;
        private readonly ServiceHandler _filesService;
        private readonly ServiceHandler _calDavHandler;
        private readonly ServiceHandler _timeDavHandler;
        private readonly ServiceHandler _syncInfoHandler;
        private readonly ServiceHandler _notificationHandler;
        private readonly ServiceHandler _uiDisplayHandler;

        private readonly ManualResetEvent _signOnStateKnown = new ManualResetEvent(false);
        private readonly object _dispatchLock = new object();
        private Task _dispatchTail = Task.FromResult(0);

        private readonly object _cacheLock = new object();
        private List<ResourceMapper> _folderMappers;
        private List<ResourceMapper> _contactMappers;
        private List<ResourceMapper> _calDavMappers;
        private List<ResourceMapper> _timeAndBillingMappers;
        private ContactsCustomizationResponse _contactsCustomization;
        private readonly ConcurrentDictionary<PaProductFamily, ProviderMetadata> _providerMetadata = new ConcurrentDictionary<PaProductFamily, ProviderMetadata>();

        private volatile ConnectionStatus _connectionStatus = ConnectionStatus.NotAttempted;
        private volatile bool _userHasSignedOff;
        private volatile string _userProfile = string.Empty;
        private Timer _reconnectTimer;

        public ContentManagerService(string user, string pwd, string packetPrefix)
            : this(user, pwd, packetPrefix, null)
        {
        }

        /// <param name="features">The authorities this process serves (e.g. uidisplay#authority); advertised once the
        /// channel is configured. May be null.</param>
        public ContentManagerService(string user, string pwd, string packetPrefix, FeatureConfigurationMethod features)
        {
            _features = features;

            // The resource is the room nick as well: it names the process, so several services on
            // one desktop do not collide.
            string resource = string.Format("{0}{1}-{2}", (packetPrefix ?? string.Empty).TrimEnd('_'),
                                            Process.GetCurrentProcess().Id, Interlocked.Increment(ref _instances));
            _channel = new ElvoLixChannel(user, pwd, packetPrefix, resource);

            _filesHandler = new FilesHandler(_channel) { Timeout = FilesTimeout };
            _contactsHandler = new ContactsHandler(_channel);
            _filesService = new ServiceHandler(_channel, FilesNamespace);
            _calDavHandler = new ServiceHandler(_channel, CalDavNamespace);
            _timeDavHandler = new ServiceHandler(_channel, TimeDavNamespace);
            _syncInfoHandler = new ServiceHandler(_channel, SyncInfoNamespace);
            _notificationHandler = new ServiceHandler(_channel, NotificationNamespace);
            _uiDisplayHandler = new ServiceHandler(_channel, UIDisplayNamespace) { IQRequestHandler = OnUIDisplayQuery };

            _notificationHandler.OnHandlerAvailable += NotificationAuthorityAvailable;
            _notificationHandler.OnHandlerUnavailable += NotificationAuthorityLost;

            _channel.Configured += ChannelOnConfigured;
            _channel.Messaging += ChannelOnMessaging;
            _channel.Disconnected += ChannelOnDisconnected;

            _channel.StartConnectingToChannel();
        }

        #region Events

        public event ConnectionChangeEventHandler ConnectionChanged;
        public event UpdateRequiredEventHandler UpdateRequired;
        public event SpeedbumpNotifyEventHandler SpeedbumpNotification;
        public event UploadStatusChangeEventHandler UploadStatusChanged;
        public event UploadCompletedEventHandler UploadCompleted;
        public event CalendarDataChangedEventHandler CalendarDataChanged;
        public event OnShowWebPageHandler OnShowWebPage;
        public event OnMultiSignonDataHandler OnMultiSignonData;
        public event OnTransferTokensHandler OnTransferTokens;
        public event NotificationProgressHandler OnProgressNotification;
        public event NotificationMessageAlertHandler OnNotificationMessage;
        public event Action OnSessionCreated;

        #endregion

        #region State

        public ConnectionStatus ConnectionStatus
        {
            get { return _connectionStatus; }
        }

        /// <summary>
        /// True when the channel is up, the agent is present and it is connected to the service.
        /// </summary>
        public bool IsConnected
        {
            get { return _channel.IsConnected && _notificationHandler.AuthorityAvailable && _connectionStatus == ConnectionStatus.Connected; }
        }

        public bool UserHasSignedOff
        {
            get { return _userHasSignedOff; }
        }

        public string UserProfile
        {
            get { return _userProfile; }
        }

        public bool EnsureChannelConnected(int millisecondsTimeout, bool waitNotificationsHandler = false)
        {
            var watch = Stopwatch.StartNew();
            _channel.StartConnectingToChannel();

            if (!_channel.EnsureChannelConnected(Math.Max(1, (millisecondsTimeout + 999) / 1000)))
            {
                return false;
            }

            if (!waitNotificationsHandler)
            {
                return true;
            }

            // The agent's state arrives after its authority is found; wait for both in the time left.
            int left = (int)Math.Max(0, millisecondsTimeout - watch.ElapsedMilliseconds);
            if (!_notificationHandler.WaitForAuthority(left))
            {
                return false;
            }

            left = (int)Math.Max(0, millisecondsTimeout - watch.ElapsedMilliseconds);
            _signOnStateKnown.WaitOne(left);
            return true;
        }

        public PracticeSuiteConnectionException GetConnectionException()
        {
            string message;
            if (!_channel.IsConnected)
            {
                message = "The connection to the desktop service is not available.";
            }
            else if (!_notificationHandler.AuthorityAvailable)
            {
                message = "The desktop agent is not running.";
            }
            else if (_userHasSignedOff)
            {
                message = "The user has signed off.";
            }
            else
            {
                message = string.Format("Not connected to the service ({0}).", _connectionStatus);
            }

            return new PracticeSuiteConnectionException(message);
        }

        #endregion

        #region Files

        public Stream GetFileContentsStream(string fullPath)
        {
            string extension = Path.GetExtension(fullPath ?? string.Empty);
            string tempPath = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + extension);

            _filesHandler.DownloadFileFromServer(new FileDownloadRequest { Source = ResourcePathOf(fullPath), Destination = tempPath });

            // The stream deletes the temporary file when it is closed.
            return new StreamTempFileReader(tempPath);
        }

        public void GetFileFromServer(FileDownloadRequest request)
        {
            request.Source = request.NoPathMappingNeeded ? request.Source : ResourcePathOf(request.Source);
            _filesHandler.DownloadFileFromServer(request);
        }

        /// <summary>
        /// Hands the requests to the agent's upload queue. When the agent refuses them and
        /// deleteSourceOnPreValidateFailure is set, the source files (temporary copies) are deleted.
        /// </summary>
        public void SendFiles(List<FileMoveRequest> moveRequests, bool deleteSourceOnPreValidateFailure)
        {
            try
            {
                moveRequests.Where(r => r != null && !r.NoPathMappinNeeded).ToList().ForEach(r => r.Destination = ResourcePathOf(r.Destination));
                // A copy or move inside the product's folder names its source by display path as well.
                moveRequests.Where(r => r != null && !r.NoPathMappinNeeded && (r.Action == FileAction.Copy || r.Action == FileAction.Move)).ToList().ForEach(r => r.Source = ResourcePathOf(r.Source));
                _filesHandler.SendFilesAndFolders(new FileOrFolderUploadRequest { MoveRequests = moveRequests });
            }
            catch (Exception)
            {
                if (deleteSourceOnPreValidateFailure && moveRequests != null)
                {
                    foreach (FileMoveRequest request in moveRequests.Where(r => r != null && File.Exists(r.Source)))
                    {
                        WindowsOSHelper.TryDeleteFileIfExists(request.Source);
                    }
                }

                throw;
            }
        }

        public FileDeleteResponse DeleteFiles(List<FilePaths> deleteRequests)
        {
            deleteRequests.ForEach(r => r.ResourcePath = ResourcePathOf(r.ResourcePath));
            return _filesHandler.DeleteFiles(deleteRequests);
        }

        public void CancelUpload(List<string> moveRequests)
        {
            _filesHandler.CancelFiles(new FileUploadCancelRequest { UIDList = moveRequests });
        }

        /// <summary>
        /// Reports a validation outcome of a request to this process's own upload listeners.
        /// </summary>
        public void SendValidationStatus(FileMoveRequest request, ProgressInformation.ProgressType status)
        {
            Dispatch(() =>
            {
                var handler = UploadStatusChanged;
                if (handler != null)
                {
                    handler(request.Source, request.Destination, status, request.Action, request.EmailMoveSource, request.EmailDestination);
                }
            });
        }

        public virtual FolderContentMetaData GetFolderContentMetaData(string resourcePath,
            FolderMetaDataRequest.CacheUsageOptions cacheUsage = FolderMetaDataRequest.CacheUsageOptions.UseCached,
            bool noPathMappingNeeded = false, string matterUrl = "", bool useBackgroundLoad = false)
        {
            // The agent lists nothing above its products: the root holds the products' folders, one per folder mapper.
            if (string.IsNullOrEmpty(resourcePath) && !noPathMappingNeeded)
                return new FolderContentMetaData { Folders = FolderResourceMappers.Select(m => new AdcFolder { Name = m.DisplayName, Type = MetaDataTypes.Folder, ResourceURI = m.UID }).ToList() };
            var request = new FolderMetaDataRequest(noPathMappingNeeded ? resourcePath : ResourcePathOf(resourcePath), cacheUsage, FolderMetaDataRequest.DepthTypes.Children,
                                                    noPathMappingNeeded, matterUrl ?? string.Empty, false, useBackgroundLoad);
            return _filesHandler.GetFolders(request).FirstOrDefault() ?? new FolderContentMetaData();
        }

        /// <summary>The agent takes resource paths (the collection's UID first): a display path ("/Product/Client") is mapped.</summary>
        private string ResourcePathOf(string path)
        {
            ResourceMapper mapper;
            return FolderResourceMappers.TryFindByDisplayPath(path, out mapper) ? mapper.ToResourcePath(path) : path;
        }

        public virtual ResourceTree GetFolderTree(string sPath, string matterId = null, string matterURL = null, string client = null)
        {
            return _filesHandler.GetFolderTree(new FolderTreeRequest { Path = ResourcePathOf(sPath), MatterId = matterId, MatterUrl = matterURL, Client = client });
        }

        /// <summary>
        /// The trees of all requests, keyed by matter id (by path when there is none). Stops taking
        /// requests when the token is cancelled and returns what was fetched so far.
        /// </summary>
        public virtual ConcurrentDictionary<string, ResourceTree> GetFolderTreeAsync(IList<FolderTreeRequest> requests, CancellationToken cancellationToken = default(CancellationToken))
        {
            var trees = new ConcurrentDictionary<string, ResourceTree>();
            try
            {
                Parallel.ForEach(requests, new ParallelOptions { CancellationToken = cancellationToken }, request =>
                {
                    ResourceTree tree = GetFolderTree(request.Path, request.MatterId, request.MatterUrl, request.Client);
                    trees.TryAdd(request.MatterId ?? request.Path ?? string.Empty, tree);
                });
            }
            catch (OperationCanceledException ex)
            {
                Context.Current.Logger.InfoFormat("GetFolderTreeAsync: {0}", ex.Message);
            }

            return trees;
        }

        public void DeleteOrphanedMonitoringFiles(List<string> sourceFilePaths)
        {
            List<ResourceMapper> mappers = FolderResourceMappers;
            var files = new List<FilePaths>();
            foreach (string localPath in sourceFilePaths ?? new List<string>())
            {
                string displayPath = CloudPath.HttpPath(localPath);
                ResourceMapper mapper;
                if (mappers.TryFindByDisplayPath(displayPath, out mapper))
                {
                    files.Add(new FilePaths(mapper.ToResourcePath(displayPath), localPath));
                }
            }

            if (files.Count > 0)
            {
                _filesHandler.DeleteOrphanedMonitoringFilesAsync(new DeleteOrphanedFilesRequest { Files = files });
            }
        }

        public bool RenameFile(FilePaths path, string newName, bool overwrite)
        {
            FileRenameResponse response = _filesHandler.RenameFile(new FileRenameRequest
            {
                SourceFile = path.ResourcePath,
                FileSystemPath = path.FileSystemPath,
                NewFileName = newName,
                Overwrite = overwrite
            });
            return response != null && response.IsSuccess;
        }

        public string GetTransferToken()
        {
            TransferTokenResponse response = _filesHandler.GetTranferToken();
            return response != null ? response.TransferToken : null;
        }

        public MatterList GetMatters(string resourcePath, bool includeClosedMatters, bool writableOnly)
        {
            return Matters(_filesService.Request<MattersRequest, MattersResponse>(new MattersRequest(resourcePath, includeClosedMatters, writableOnly)));
        }

        /// <summary>
        /// Makes a text usable as a file name: characters a file name cannot hold become '_'.
        /// </summary>
        public static string CleanFileName(string fileName)
        {
            if (string.IsNullOrEmpty(fileName))
            {
                return fileName;
            }

            char[] invalid = Path.GetInvalidFileNameChars().Union(new[] { '\\', '/', ':', '*', '?', '"', '<', '>', '|' }).ToArray();
            return new string(fileName.Select(c => invalid.Contains(c) || char.IsControl(c) ? '_' : c).ToArray());
        }

        #endregion

        #region Resource mappers

        public List<ResourceMapper> FolderResourceMappers
        {
            get { return Mappers(ref _folderMappers, () => _filesHandler.GetFolderResourceMappers(), false); }
        }

        public List<ResourceMapper> ContactResourceMappers
        {
            get { return Mappers(ref _contactMappers, () => _contactsHandler.GetContactResourceMappers(), false); }
        }

        public List<ResourceMapper> CalDavResourceMappers
        {
            get { return Mappers(ref _calDavMappers, CalDavMappersOf, false); }
        }

        /// <summary>
        /// The mappers the requests of this service need: a failed fetch is thrown.
        /// </summary>
        private List<ResourceMapper> RequiredCalDavMappers
        {
            get { return Mappers(ref _calDavMappers, CalDavMappersOf, true); }
        }

        private List<ResourceMapper> RequiredContactMappers
        {
            get { return Mappers(ref _contactMappers, () => _contactsHandler.GetContactResourceMappers(), true); }
        }

        private List<ResourceMapper> TimeAndBillingResourceMappers
        {
            get { return Mappers(ref _timeAndBillingMappers, () => RequestMappers(_timeDavHandler, ResourceMapper.Types.TimeAndBilling), true); }
        }

        private List<ResourceMapper> CalDavMappersOf()
        {
            return RequestMappers(_calDavHandler, ResourceMapper.Types.CalDav);
        }

        private static List<ResourceMapper> RequestMappers(ServiceHandler handler, ResourceMapper.Types type)
        {
            ResourceMappingResponse response = handler.Request<ResourceMappingRequest, ResourceMappingResponse>(new ResourceMappingRequest(type));
            return response != null && response.Mappers != null ? response.Mappers : new List<ResourceMapper>();
        }

        /// <summary>
        /// The cached mappers, fetched when there are none. They are dropped whenever the agent's
        /// connection changes. A failed fetch is tried again next time; it gives an empty list, or
        /// is thrown when rethrow is set.
        /// </summary>
        private List<ResourceMapper> Mappers(ref List<ResourceMapper> cache, Func<List<ResourceMapper>> fetch, bool rethrow)
        {
            List<ResourceMapper> mappers;
            lock (_cacheLock)
            {
                mappers = cache;
            }

            if (mappers != null)
            {
                return mappers;
            }

            try
            {
                mappers = fetch() ?? new List<ResourceMapper>();
            }
            catch (Exception ex)
            {
                Context.Current.Logger.Warn("Could not get the resource mappers.", ex);
                if (rethrow)
                {
                    throw;
                }

                return new List<ResourceMapper>();
            }

            lock (_cacheLock)
            {
                cache = mappers;
            }

            return mappers;
        }

        private void ClearCaches()
        {
            lock (_cacheLock)
            {
                _folderMappers = null;
                _contactMappers = null;
                _calDavMappers = null;
                _timeAndBillingMappers = null;
                _contactsCustomization = null;
            }

            _providerMetadata.Clear();
        }

        private static string ResourcePathOf(IEnumerable<ResourceMapper> mappers, PaProductFamily product)
        {
            ResourceMapper mapper = mappers.FirstOrDefault(m => m.ProductFamily == product);
            if (mapper == null)
            {
                throw new PracticeSuiteConnectionException(string.Format("No resource is available for {0}.", product));
            }

            return mapper.UID;
        }

        #endregion

        #region Contacts

        /// <summary>
        /// The contacts of the first contact collection changed after lastsynced (all of them when
        /// it is not a date), one file per vCard; dataroomTimestamp is the service's last change.
        /// </summary>
        public AdcFile[] GetContactsData(object lastsynced, ContactTypes type, out DateTime dataroomTimestamp)
        {
            dataroomTimestamp = DateTime.MinValue;

            ResourceMapper mapper = RequiredContactMappers.FirstOrDefault();
            if (mapper == null)
            {
                return new AdcFile[0];
            }

            var request = new ContactsGetRequest { Path = mapper.UID, ContactType = type, LastSyncedDateTime = ToDate(lastsynced) };

            IQ reply = Wait(callback => _contactsHandler.GetContacts(request, callback), _contactsHandler.Timeout);
            var contacts = reply.Query != null
                               ? reply.Query.ChildNodes.OfType<MellaLor.Utilities.Jabber.Messages.Contacts>().FirstOrDefault()
                               : null;
            if (contacts == null)
            {
                return new AdcFile[0];
            }

            if (contacts.LastSyncedDate.HasValue)
            {
                dataroomTimestamp = contacts.LastSyncedDate.Value;
            }

            return contacts.VCards.Select(vCard => new AdcFile { Data = vCard, Size = vCard.Length }).ToArray();
        }

        /// <summary>
        /// Uploads the contacts one by one; returns them as the agent processed them (ResponseData
        /// filled). An error answer is thrown.
        /// </summary>
        public List<ContactSendRequest> SendContactToServer(List<ContactSendRequest> sendRequests)
        {
            var processed = new List<ContactSendRequest>();
            foreach (ContactSendRequest request in sendRequests ?? new List<ContactSendRequest>())
            {
                ContactSendRequest single = request;
                // The agent takes the contacts collection's UID, then the card: the display path's folder (public or private) travels in the card.
                ResourceMapper mapper;
                if (ContactResourceMappers.TryFindByDisplayPath(single.Destination, out mapper))
                    single.Destination = mapper.UID.TrimEnd('\\') + "\\" + single.Destination.Substring(single.Destination.LastIndexOf('\\') + 1);
                IQ reply = Wait(callback => _contactsHandler.SendContacts(new List<ContactSendRequest> { single }, callback, callback), _contactsHandler.Timeout);
                var upload = reply.Query != null ? reply.Query.ChildNodes.OfType<ContactUpload>().FirstOrDefault() : null;
                processed.AddRange(upload != null ? upload.SendRequests : new List<ContactSendRequest> { single });
            }

            return processed;
        }

        public ContactDeleteResponse DeleteContacts(List<string> deleteRequests)
        {
            // As SendContactToServer: a display path becomes the contacts collection's UID, then the card.
            ResourceMapper mapper;
            return _contactsHandler.DeleteContacts(deleteRequests.Select(r => ContactResourceMappers.TryFindByDisplayPath(r, out mapper) ? mapper.UID.TrimEnd('\\') + "\\" + r.Substring(r.LastIndexOf('\\') + 1) : r).ToList());
        }

        public ContactsCustomizationResponse GetContactsCustomization()
        {
            lock (_cacheLock)
            {
                if (_contactsCustomization != null)
                {
                    return _contactsCustomization;
                }
            }

            ResourceMapper mapper = RequiredContactMappers.FirstOrDefault();
            ContactsCustomizationResponse response = _contactsHandler.GetContactsCustomization(mapper != null ? mapper.UID : string.Empty);

            lock (_cacheLock)
            {
                _contactsCustomization = response;
            }

            return response;
        }

        private static DateTime ToDate(object value)
        {
            if (value is DateTime)
            {
                return (DateTime)value;
            }

            DateTime date;
            var text = value as string;
            return text != null && DateTime.TryParse(text, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind, out date)
                       ? date
                       : default(DateTime);
        }

        /// <summary>
        /// Sends through an asynchronous handler call and waits for the answer; an error answer is
        /// thrown, no answer in time is a TimeoutException.
        /// </summary>
        private static IQ Wait(Action<QueryCallback> send, int timeout)
        {
            IQ reply = null;
            var answered = new ManualResetEvent(false);
            send((sender, response, state) =>
            {
                reply = response;
                answered.Set();
            });

            if (!answered.WaitOne(timeout))
            {
                throw new TimeoutException(string.Format("No answer from the contacts authority within {0} ms.", timeout));
            }

            if (reply == null)
            {
                throw new ServiceRequestException(500, "Empty answer.");
            }

            if (reply.Type == IQType.error)
            {
                throw ElvoLixHandler.ErrorFromReply(reply);
            }

            return reply;
        }

        #endregion

        #region Calendars

        public FileTypesList GetSupportedFileTypes(PaProductFamily product, string folderClientId)
        {
            var request = new FileTypesRequest { ResourcePath = ResourcePathOf(RequestMappers(_calDavHandler, ResourceMapper.Types.FileTypes), product), ClientId = folderClientId };
            FileTypesResponse response = _calDavHandler.Request<FileTypesRequest, FileTypesResponse>(request);
            return response != null && response.FileTypes != null ? response.FileTypes : new FileTypesList();
        }

        public MatterList GetRecentMatters(PaProductFamily product, int count)
        {
            var request = new RecentMattersRequest { ResourcePath = ResourcePathOf(RequestMappers(_calDavHandler, ResourceMapper.Types.Recents), product), Count = count };
            return Matters(_calDavHandler.Request<RecentMattersRequest, MattersResponse>(request));
        }

        public MatterList GetCalDavMatters(PaProductFamily product, bool includeClosedMatters, bool writableOnly, string folderClientId = null)
        {
            var request = new MattersRequest(ResourcePathOf(RequestMappers(_calDavHandler, ResourceMapper.Types.CalDavMatterNames), product), includeClosedMatters, writableOnly) { ClientId = folderClientId };
            return Matters(_calDavHandler.Request<MattersRequest, MattersResponse>(request));
        }

        /// <summary>
        /// As the other overload, answering through the callback (null when it failed).
        /// </summary>
        public void GetCalDavMatters(PaProductFamily product, bool includeClosedMatters, bool writableOnly, GetMattersCallback callback, string folderClientId = null)
        {
            Task.Run(() =>
            {
                MatterList matters = null;
                try
                {
                    matters = GetCalDavMatters(product, includeClosedMatters, writableOnly, folderClientId);
                }
                catch (Exception ex)
                {
                    Context.Current.Logger.Error("GetCalDavMatters failed.", ex);
                }

                if (callback != null)
                {
                    callback(matters);
                }
            });
        }

        public CategoriesDavList GetCategories(PaProductFamily product)
        {
            CategoriesDavResponse response = _calDavHandler.Request<CategoriesDavRequest, CategoriesDavResponse>(
                new CategoriesDavRequest(ResourcePathOf(RequestMappers(_calDavHandler, ResourceMapper.Types.Categories), product)));
            return response != null && response.Categories != null ? response.Categories : new CategoriesDavList();
        }

        /// <summary>
        /// With namedPipe the answer's ResponseString is the id of the pipe the agent serves the
        /// calendar on.
        /// </summary>
        public CalDavGetResponse GetCalendarItems(string resourcePath, bool namedPipe, string folderClientId, IEnumerable<string> identifiers)
        {
            return _calDavHandler.Request<CalDavGetRequest, CalDavGetResponse>(new CalDavGetRequest(resourcePath, namedPipe, identifiers) { ClientId = folderClientId });
        }

        /// <summary>
        /// As the other overload, answering through the callback (null when it failed).
        /// </summary>
        public void GetCalendarItems(string resourcePath, bool namedPipe, string folderClientId, IEnumerable<string> identifiers, CalendarDataCallback callback)
        {
            Task.Run(() =>
            {
                CalDavGetResponse response = null;
                try
                {
                    response = GetCalendarItems(resourcePath, namedPipe, folderClientId, identifiers);
                }
                catch (Exception ex)
                {
                    Context.Current.Logger.Error("GetCalendarItems failed.", ex);
                }

                if (callback != null)
                {
                    callback(response);
                }
            });
        }

        public IEnumerable<string> GetCalendarIemIdentifiers(string resourcePath, string folderClientId)
        {
            CalDavGetIdsResponse response = _calDavHandler.Request<CalDavGetIdsRequest, CalDavGetIdsResponse>(new CalDavGetIdsRequest { ClientId = folderClientId });
            return response != null ? response.Identifiers : null;
        }

        /// <summary>
        /// With namedPipe, calendar is the id of the pipe the agent reads the calendar from;
        /// otherwise it is the calendar text.
        /// </summary>
        public CalDavSendResponse SendCalDavItem(string resourcePath, string calendar, bool namedPipe, string folderClientId, string matterId = null)
        {
            var request = new CalDavSendRequest(resourcePath, calendar, namedPipe, matterId) { ClientId = folderClientId };
            return _calDavHandler.Request<CalDavSendRequest, CalDavSendResponse>(request);
        }

        public CalDavDeleteResponse DeleteCalDavItems(List<CalDavFilePaths> deleteRequests)
        {
            return _calDavHandler.Request<CalDavDeleteRequest, CalDavDeleteResponse>(new CalDavDeleteRequest { Requests = deleteRequests });
        }

        public CalDavDownloadAttachmentResponse DownloadCalendarAttachment(PaProductFamily productFamily, string url, bool namedPipe, string folderClientId)
        {
            var request = new CalDavDownloadAttachmentRequest
            {
                ResourcePath = ResourcePathOf(RequiredCalDavMappers, productFamily),
                ClientId = folderClientId,
                URL = url,
                NamedPipe = namedPipe
            };
            return _calDavHandler.Request<CalDavDownloadAttachmentRequest, CalDavDownloadAttachmentResponse>(request, FilesTimeout);
        }

        /// <summary>
        /// Asks the agent to drop its cached calendar data of the folder.
        /// </summary>
        public void SendCalendarRefreshCommand(string folderClientId)
        {
            if (!_channel.IsConnected)
            {
                return;
            }

            Message message = _channel.CreateNewMessage();
            CalendarDataChangedMessage.Attach(message, NotificationNamespace, folderClientId, null, CalendarDataAction.Reset);
            _channel.SendMessage(message);
        }

        private static MatterList Matters(MattersResponse response)
        {
            return response != null && response.Matters != null ? response.Matters : new MatterList();
        }

        #endregion

        #region Time and billing

        public ActivitiesGetResponse GetActivities()
        {
            ResourceMapper mapper = TimeAndBillingResourceMappers.FirstOrDefault();
            return _timeDavHandler.Request<ActivitiesGetRequest, ActivitiesGetResponse>(new ActivitiesGetRequest { Path = mapper != null ? mapper.UID : string.Empty });
        }

        public TimersGetResponse GetAllTimers()
        {
            ResourceMapper mapper = TimeAndBillingResourceMappers.FirstOrDefault();
            return _timeDavHandler.Request<TimersGetRequest, TimersGetResponse>(new TimersGetRequest { Path = mapper != null ? mapper.UID : string.Empty });
        }

        public PhaseTaskList GetTaskCodes(PaProductFamily product)
        {
            TaskCodesResponse response = _timeDavHandler.Request<TaskCodesRequest, TaskCodesResponse>(
                new TaskCodesRequest { ResourcePath = ResourcePathOf(TimeAndBillingResourceMappers, product) });
            return response != null && response.PhaseTasks != null ? response.PhaseTasks : new PhaseTaskList();
        }

        public RateGetResponse GetRate(string matter, string client, DateTime effectiveDate, PaProductFamily product)
        {
            return _timeDavHandler.Request<RateGetRequest, RateGetResponse>(new RateGetRequest
            {
                ResourcePath = ResourcePathOf(TimeAndBillingResourceMappers, product),
                MatterId = matter,
                ClientId = client,
                EffectiveDate = effectiveDate
            });
        }

        public DeleteTimerResponse DeleteTimer(string timerId, PaProductFamily product)
        {
            return _timeDavHandler.Request<DeleteTimerRequest, DeleteTimerResponse>(
                new DeleteTimerRequest { ResourcePath = ResourcePathOf(TimeAndBillingResourceMappers, product), TimerId = timerId });
        }

        public TimerData CreateNewTimer(PaProductFamily product)
        {
            CreateNewTimerResponse response = _timeDavHandler.Request<CreateNewTimerRequest, CreateNewTimerResponse>(
                new CreateNewTimerRequest(ResourcePathOf(TimeAndBillingResourceMappers, product)));
            return response != null ? response.Timer : null;
        }

        public List<TimerResultData> UpdateTimers(TimerDataList timerList, PaProductFamily product)
        {
            UpdateTimersResponse response = _timeDavHandler.Request<UpdateTimersRequest, UpdateTimersResponse>(
                new UpdateTimersRequest { ResourcePath = ResourcePathOf(TimeAndBillingResourceMappers, product), TimerList = timerList });
            return response != null && response.ResultList != null ? response.ResultList : new List<TimerResultData>();
        }

        #endregion

        #region Features

        public Features GetFeatureInfo(PaProductFamily productFamily, int secondsToWaitIfNoAuthority = 10)
        {
            WaitForAuthority(_syncInfoHandler, secondsToWaitIfNoAuthority);
            FeatureResponse response = _syncInfoHandler.Request<FeatureRequest, FeatureResponse>(new FeatureRequest { ProductFamily = productFamily });
            return response != null && response.FeatureInfo != null ? response.FeatureInfo : new Features();
        }

        public BaseFeature GetFeature(PaProductFamily productFamily, FeatureType type)
        {
            return GetFeatureInfo(productFamily).GetFeature(type);
        }

        /// <summary>
        /// Cached per product family until the agent's connection changes.
        /// </summary>
        public ProviderMetadata GetProviderMetadata(PaProductFamily productFamily, int secondsToWaitIfNoAuthority = 10)
        {
            ProviderMetadata metadata;
            if (_providerMetadata.TryGetValue(productFamily, out metadata))
            {
                return metadata;
            }

            WaitForAuthority(_syncInfoHandler, secondsToWaitIfNoAuthority);
            ProviderMetadataResponse response = _syncInfoHandler.Request<ProviderMetadataRequest, ProviderMetadataResponse>(
                new ProviderMetadataRequest { ProductFamily = productFamily });

            metadata = response != null ? response.ProviderMetadata : null;
            if (metadata != null)
            {
                _providerMetadata[productFamily] = metadata;
            }

            return metadata;
        }

        private static void WaitForAuthority(ElvoLixHandler handler, int seconds)
        {
            if (!handler.WaitForAuthority(Math.Max(0, seconds) * 1000))
            {
                throw new TimeoutException(string.Format("No {0} appeared within {1} seconds.", handler.Authority, seconds));
            }
        }

        #endregion

        #region Sign-on and connectivity

        public void SendSignOnCommand()
        {
            SendNotificationCommand(new SignOnRequest());
        }

        public void SendSignOffCommand()
        {
            SendNotificationCommand(new SignOffRequest());
        }

        public void SendConnectivityMessage(bool connectRequired)
        {
            SendNotificationCommand(connectRequired ? (object)new ConnectRequest() : new DisconnectRequest());
        }

        /// <summary>
        /// Tells the agent that this client found the service disconnected; nothing is answered.
        /// Without an agent there is nobody to tell, and nothing is sent.
        /// </summary>
        public void AnnounceDisconnectedState()
        {
            if (!_notificationHandler.AuthorityAvailable)
            {
                return;
            }

            _notificationHandler.Post(new DisconnectedStateNotification(), null);
        }

        /// <summary>
        /// Sends the command without waiting; the agent answers with its sign-on state once the
        /// command is done, and that answer updates this service.
        /// </summary>
        private void SendNotificationCommand(object command)
        {
            _notificationHandler.Post(command, (sender, response, state) =>
            {
                if (response == null || response.Type == IQType.error)
                {
                    Context.Current.Logger.WarnFormat("{0} was refused: {1}", command.GetType().Name, response != null ? response.OuterXml : "no answer");
                    return;
                }

                Dispatch(() => ApplySignOnState(Payload.Get<IsSignedOnResponse>(response)));
            });
        }

        private void NotificationAuthorityAvailable()
        {
            Dispatch(() =>
            {
                try
                {
                    ApplySignOnState(_notificationHandler.Request<IsSignedOnRequest, IsSignedOnResponse>(new IsSignedOnRequest()));
                }
                catch (Exception ex)
                {
                    Context.Current.Logger.Warn("Could not ask the agent for its sign-on state.", ex);
                }
            });
        }

        private void NotificationAuthorityLost()
        {
            Dispatch(() =>
            {
                _signOnStateKnown.Reset();
                ClearCaches();
                SetConnectionStatus(ConnectionStatus.Disconnected, false);
            });
        }

        /// <summary>Runs on the event worker.</summary>
        private void ApplySignOnState(IsSignedOnResponse state)
        {
            if (state == null)
            {
                return;
            }

            _userHasSignedOff = state.UserHasSignedOff;
            _userProfile = state.UserProfile ?? string.Empty;
            _signOnStateKnown.Set();
            SetConnectionStatus(state.IsSignedOn ? ConnectionStatus.Connected : ConnectionStatus.Disconnected, false);
        }

        /// <summary>Runs on the event worker.</summary>
        private void SetConnectionStatus(ConnectionStatus status, bool always)
        {
            ConnectionStatus previous = _connectionStatus;
            _connectionStatus = status;

            if (!always && previous == status)
            {
                return;
            }

            ClearCaches();
            var handler = ConnectionChanged;
            if (handler != null)
            {
                handler(status);
            }
        }

        #endregion

        #region Channel events

        private void ChannelOnConfigured(ElvoLixChannel channel)
        {
            if (_features == null)
            {
                return;
            }

            foreach (string feature in _features() ?? Enumerable.Empty<string>())
            {
                channel.AddFeature(feature);
            }
        }

        /// <summary>
        /// A lost connection to the bus is tried again after a while.
        /// </summary>
        private void ChannelOnDisconnected()
        {
            Dispatch(() => SetConnectionStatus(ConnectionStatus.Disconnected, false));

            Timer old = Interlocked.Exchange(ref _reconnectTimer, new Timer(state => _channel.StartConnectingToChannel(), null, 5000, Timeout.Infinite));
            if (old != null)
            {
                old.Dispose();
            }
        }

        /// <summary>
        /// Notification messages of the agent (broadcast to the room or sent to this member).
        /// </summary>
        private void ChannelOnMessaging(Message message)
        {
            foreach (XmlNode node in message.ChildNodes.Cast<XmlNode>().ToList())
            {
                var connection = node as ConnectionMessage;
                if (connection != null)
                {
                    ConnectionStatus status = connection.Status;
                    string profile = connection.ProfileName ?? string.Empty;
                    Dispatch(() =>
                    {
                        _userProfile = profile;
                        if (status == ConnectionStatus.Connected)
                        {
                            _userHasSignedOff = false;
                        }

                        SetConnectionStatus(status, true);
                    });
                    continue;
                }

                var update = node as UpdateMessage;
                if (update != null)
                {
                    string title = update.Title, description = update.StatusDescription, url = update.UpdateUrl;
                    Dispatch(() =>
                    {
                        var handler = UpdateRequired;
                        if (handler != null) handler(title, description, url);
                    });
                    continue;
                }

                var speedbump = node as SpeedbumpMessage;
                if (speedbump != null)
                {
                    string title = speedbump.Title, description = speedbump.StatusDescription, url = speedbump.UpdateUrl;
                    Dispatch(() =>
                    {
                        var handler = SpeedbumpNotification;
                        if (handler != null) handler(title, description, url);
                    });
                    continue;
                }

                if (node is SessionCreatedMessage)
                {
                    Dispatch(() =>
                    {
                        var handler = OnSessionCreated;
                        if (handler != null) handler();
                    });
                    continue;
                }

                var upload = node as UploadMessage;
                if (upload != null)
                {
                    string localPath = upload.LocalPath, webPath = upload.WebPath;
                    string emailMoveSource = upload.EmailMoveSource, emailDestination = upload.EmailDestination;
                    ProgressInformation.ProgressType status = upload.Status;
                    FileAction action = upload.Action;
                    Dispatch(() =>
                    {
                        var handler = UploadStatusChanged;
                        if (handler != null) handler(localPath, webPath, status, action, emailMoveSource, emailDestination);

                        var completed = UploadCompleted;
                        if (completed != null && IsFinal(status))
                        {
                            completed(ClientFolderOf(webPath));
                            // A moved file also left its source's folder.
                            if (action == FileAction.Move) completed(ClientFolderOf(localPath));
                        }
                    });
                    continue;
                }

                var calendar = node as CalendarDataChangedMessage;
                if (calendar != null)
                {
                    var change = new CalendarDataChange(calendar.FolderIdentifier, calendar.ItemIdentifiers, calendar.DataAction);
                    Dispatch(() =>
                    {
                        var handler = CalendarDataChanged;
                        if (handler != null) handler(change);
                    });
                }
            }
        }

        private static bool IsFinal(ProgressInformation.ProgressType status)
        {
            return status == ProgressInformation.ProgressType.Success
                   || status == ProgressInformation.ProgressType.Completed
                   || status == ProgressInformation.ProgressType.Finished;
        }

        /// <summary>
        /// The local (Explorer) path of the folder holding the uploaded item; the resource path's
        /// folder when no folder mapper matches.
        /// </summary>
        private string ClientFolderOf(string webPath)
        {
            string folder = Path.GetDirectoryName((webPath ?? string.Empty).Replace('/', '\\').Replace('\\', Path.DirectorySeparatorChar)) ?? string.Empty;
            folder = folder.Replace(Path.DirectorySeparatorChar, '\\');

            ResourceMapper mapper = FolderResourceMappers.FirstOrDefault(m => !string.IsNullOrEmpty(m.UID) && folder.StartsWith(m.UID, StringComparison.OrdinalIgnoreCase));
            return mapper != null ? mapper.ToClientPath(folder, NamespaceExtensions.Constants.RootPathBase).Replace('\\', Path.DirectorySeparatorChar) : folder;
        }

        #endregion

        #region UI display (this process as uidisplay authority)

        /// <summary>
        /// A UI request of the agent: raised as the matching event; the event's callback answers it.
        /// Runs on the channel's reading thread, so the events are raised elsewhere.
        /// </summary>
        private void OnUIDisplayQuery(ElvoLixChannel channel, IQ iq)
        {
            Type type = Payload.GetPayloadType(iq);

            if (type == typeof(UIDisplayWebPageRequest))
            {
                var request = Payload.Get<UIDisplayWebPageRequest>(iq);
                AskUser(iq, () => OnShowWebPage, handler => ((OnShowWebPageHandler)handler)(request.Url, request.Width, request.Height,
                    (results, canceled) => Answer(iq, new UIDisplayResponse { Data = results, Canceled = canceled })));
            }
            else if (type == typeof(MultiSignonRequest))
            {
                var request = Payload.Get<MultiSignonRequest>(iq);
                AskUser(iq, () => OnMultiSignonData, handler => ((OnMultiSignonDataHandler)handler)(request, (results, canceled) =>
                {
                    MultiSignonResponse response = results ?? new MultiSignonResponse();
                    response.Canceled = canceled;
                    if (response.Signons == null)
                    {
                        response.Signons = new SignonList();
                    }

                    Answer(iq, response);
                }));
            }
            else if (type == typeof(UIDisplayTransferTokensRequest))
            {
                var request = Payload.Get<UIDisplayTransferTokensRequest>(iq);
                AskUser(iq, () => OnTransferTokens, handler => ((OnTransferTokensHandler)handler)(request.ProductId, request.ViewProduct, request.ProductKey,
                    (results, canceled) => Answer(iq, new UIDisplayResponse { Data = results, Canceled = canceled })));
            }
            else if (type == typeof(UIDisplayProgressInfo))
            {
                var info = Payload.Get<UIDisplayProgressInfo>(iq);
                channel.RespondToQuery(iq.GetResponse(iq.OwnerDocument));
                Dispatch(() =>
                {
                    var handler = OnProgressNotification;
                    if (handler != null) handler(info.ProgressType, info.FileName, info.Uid, info.Message);
                });
            }
            else if (type == typeof(DisconnectedStateNotification))
            {
                channel.RespondToQuery(iq.GetResponse(iq.OwnerDocument));
                Dispatch(() =>
                {
                    var handler = OnNotificationMessage;
                    if (handler != null) handler("The desktop service is disconnected.", ProgressInformation.ProgressType.Messages);
                });
            }
            else
            {
                Refuse(iq, "feature-not-implemented");
            }
        }

        /// <summary>
        /// Raises the event on its own worker (the user may take long to answer); refuses the
        /// request when nobody listens or the listener fails.
        /// </summary>
        private void AskUser(IQ iq, Func<Delegate> handlerOf, Action<Delegate> raise)
        {
            Task.Run(() =>
            {
                Delegate handler = handlerOf();
                if (handler == null)
                {
                    Refuse(iq, "service-unavailable");
                    return;
                }

                try
                {
                    raise(handler);
                }
                catch (Exception ex)
                {
                    Context.Current.Logger.Error("The UI display request failed.", ex);
                    Refuse(iq, "internal-server-error");
                }
            });
        }

        private void Answer(IQ iq, object payload)
        {
            IQ response = iq.GetResponse(iq.OwnerDocument);
            Payload.Set(payload, response);
            _channel.RespondToQuery(response);
        }

        private void Refuse(IQ iq, string condition)
        {
            _channel.RespondToQuery(iq.GetErrorResponse(iq.OwnerDocument, condition));
        }

        #endregion

        /// <summary>
        /// Runs the action after the ones queued before it, off the caller's thread.
        /// </summary>
        private void Dispatch(Action action)
        {
            lock (_dispatchLock)
            {
                _dispatchTail = _dispatchTail.ContinueWith(previous =>
                {
                    try
                    {
                        action();
                    }
                    catch (Exception ex)
                    {
                        Context.Current.Logger.Error("A ContentManagerService event handler failed.", ex);
                    }
                }, TaskScheduler.Default);
            }
        }

        /// <summary>
        /// A handler for a namespace that has no handler class of its own.
        /// </summary>
        private sealed class ServiceHandler : ElvoLixHandler
        {
            public ServiceHandler(ElvoLixChannel channel, string nameSpace) : base(channel, nameSpace)
            {
            }

            public TResp Request<TReq, TResp>(TReq request)
            {
                return SendPayload<TReq, TResp>(request);
            }

            public TResp Request<TReq, TResp>(TReq request, int timeout)
            {
                return SendPayload<TReq, TResp>(request, timeout);
            }

            public void Post(object request, QueryCallback callback)
            {
                SendPayload(request, callback);
            }
        }
    }
}
