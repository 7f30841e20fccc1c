using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using MellaLor.Utilities.ElvoLix.Calendar;
using MellaLor.Utilities.ElvoLix.Contacts;
using MellaLor.Utilities.ElvoLix.FeaturesArea;
using MellaLor.Utilities.ElvoLix.Files;
using MellaLor.Utilities.ElvoLix.Notifications;
using MellaLor.Utilities.ElvoLix.ResourceMapping;
using MellaLor.Utilities.ElvoLix.Resources;
using MellaLor.Utilities.ElvoLix.TimeAndBilling;
using MellaLor.Utilities.Jabber.Messages;
using MellaLor.Utilities.NamespaceExtensions;
using MellaLor.Utilities.Services;

namespace MellaLor.ExplorerIntegration.Tests
{
    /// <summary>
    /// The agent as the Explorer integration sees it, for tests: the product's files kept in a folder on
    /// disk (level 1 clients, level 2 matters that take files, deeper sub folders). Listing, download,
    /// upload (answered later with UploadCompleted, as the agent does), delete and the folder tree; it
    /// records the requests it got. The other members are not used by the Explorer jobs.
    /// </summary>
    public class FakeContentManagerService : IContentManagerService
    {
        private readonly string _serverRoot;
        private readonly string _productFolder;

        public FakeContentManagerService(string serverRoot, string productFolder)
        {
            _serverRoot = serverRoot;
            _productFolder = productFolder;
            Connected = true;
        }

        public bool Connected { get; set; }
        public List<FileMoveRequest> Sent { get; } = new List<FileMoveRequest>();
        public List<FilePaths> Deleted { get; } = new List<FilePaths>();
        public List<FileDownloadRequest> Downloads { get; } = new List<FileDownloadRequest>();

        /// <summary>The server folder of a path as the code sends it ("/Product/Client/Matter", "Product\Client").</summary>
        public string ServerPath(string path)
        {
            var parts = path.Split(new[] { '/', '\\' }, StringSplitOptions.RemoveEmptyEntries).ToList();
            if (parts.Count > 0 && parts[0] == _productFolder)
            {
                parts.RemoveAt(0);
            }

            return Path.Combine(new[] { _serverRoot }.Concat(parts).ToArray());
        }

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

        public ConnectionStatus ConnectionStatus
        {
            get { return Connected ? ConnectionStatus.Connected : ConnectionStatus.NotConnected; }
        }

        public bool IsConnected
        {
            get { return Connected; }
        }

        public bool UserHasSignedOff
        {
            get { return false; }
        }

        public string UserProfile
        {
            get { return "tester"; }
        }

        public List<ResourceMapper> FolderResourceMappers { get; } = new List<ResourceMapper>();
        public List<ResourceMapper> ContactResourceMappers { get; } = new List<ResourceMapper>();
        public List<ResourceMapper> CalDavResourceMappers { get; } = new List<ResourceMapper>();

        public bool EnsureChannelConnected(int millisecondsTimeout, bool waitNotificationsHandler = false)
        {
            return Connected;
        }

        public FolderContentMetaData GetFolderContentMetaData(string resourcePath, FolderMetaDataRequest.CacheUsageOptions cacheUsage = FolderMetaDataRequest.CacheUsageOptions.UseCached,
                                                              bool noPathMappingNeeded = false, string matterUrl = "", bool useBackgroundLoad = false)
        {
            var folder = ServerPath(resourcePath);
            var level = resourcePath.Split(new[] { '/', '\\' }, StringSplitOptions.RemoveEmptyEntries).Length;
            var content = new FolderContentMetaData { ResourcePath = resourcePath };
            foreach (var directory in Directory.GetDirectories(folder).OrderBy(d => d))
            {
                var info = new DirectoryInfo(directory);
                content.Folders.Add(new AdcFolder
                {
                    Name = info.Name,
                    Type = level == 1 ? MetaDataTypes.Client : level == 2 ? MetaDataTypes.Matter : MetaDataTypes.Subfolder,
                    CreateTime = info.CreationTime,
                    LastModifiedTime = info.LastWriteTime,
                    IsConnected = true
                });
            }

            foreach (var file in Directory.GetFiles(folder).OrderBy(f => f))
            {
                var info = new FileInfo(file);
                content.Files.Add(new AdcFile
                {
                    Name = info.Name,
                    Type = MetaDataTypes.StdFile,
                    Size = info.Length,
                    CreateTime = info.CreationTime,
                    LastModifiedTime = info.LastWriteTime
                });
            }

            return content;
        }

        public Stream GetFileContentsStream(string fullPath)
        {
            return new MemoryStream(File.ReadAllBytes(ServerPath(fullPath)));
        }

        public void GetFileFromServer(FileDownloadRequest request)
        {
            Downloads.Add(request);
            Directory.CreateDirectory(Path.GetDirectoryName(request.Destination));
            File.Copy(ServerPath(request.Source), request.Destination, true);
        }

        /// <summary>Stores each file under its destination; once all are stored, tells of each folder as the agent does.</summary>
        public void SendFiles(List<FileMoveRequest> moveRequests, bool deleteSourceOnPreValidateFailure)
        {
            Sent.AddRange(moveRequests);
            var requests = moveRequests.ToList();
            Task.Run(() =>
            {
                Thread.Sleep(200);
                foreach (var request in requests)
                {
                    File.Copy(request.Source, ServerPath(request.Destination), true);
                }

                var handler = UploadCompleted;
                foreach (var folder in requests.Select(r => Path.GetDirectoryName(r.Destination.Replace('\\', '/'))).Distinct())
                {
                    if (handler != null)
                    {
                        handler(Path.Combine(Constants.RootPathBase, folder));
                    }
                }
            });
        }

        public FileDeleteResponse DeleteFiles(List<FilePaths> deleteRequests)
        {
            Deleted.AddRange(deleteRequests);
            foreach (var request in deleteRequests)
            {
                File.Delete(ServerPath(request.ResourcePath));
            }

            return null;
        }

        /// <summary>The product's folders under the root named rootName, for the folder picker.</summary>
        public ResourceTree GetFolderTree(string sPath, string matterId = null, string matterURL = null, string client = null)
        {
            var resources = new List<Resource> { Folder(sPath, "/", string.Empty) };
            foreach (var directory in Directory.GetDirectories(_serverRoot, "*", SearchOption.AllDirectories))
            {
                var relative = directory.Substring(_serverRoot.Length).Replace('\\', '/');
                var parent = relative.Substring(0, relative.LastIndexOf('/'));
                resources.Add(Folder(Path.GetFileName(directory), relative, parent.Length == 0 ? "/" : parent));
            }

            return new ResourceTree { Resources = resources.ToArray() };
        }

        private static Resource Folder(string name, string uri, string parentUri)
        {
            return new Resource { DisplayName = name, Uri = uri, ParentUri = parentUri, IsCollection = true, Type = "Folder", Properties = new PropertyBag() };
        }

        public void AnnounceDisconnectedState()
        {
        }

        public void DeleteOrphanedMonitoringFiles(List<string> sourceFilePaths)
        {
        }

        public PracticeSuiteConnectionException GetConnectionException()
        {
            return new PracticeSuiteConnectionException("The agent is not connected.");
        }

        public string GetTransferToken()
        {
            return "token";
        }

        #region Not used by the Explorer jobs

        public ContactDeleteResponse DeleteContacts(List<string> deleteRequests) { throw new NotSupportedException(); }
        public void CancelUpload(List<string> moveRequests) { throw new NotSupportedException(); }
        public void SendValidationStatus(FileMoveRequest request, ProgressInformation.ProgressType status) { throw new NotSupportedException(); }
        public ActivitiesGetResponse GetActivities() { throw new NotSupportedException(); }
        public TimersGetResponse GetAllTimers() { throw new NotSupportedException(); }
        public AdcFile[] GetContactsData(object lastsynced, ContactTypes type, out DateTime dataroomTimestamp) { throw new NotSupportedException(); }
        public List<ContactSendRequest> SendContactToServer(List<ContactSendRequest> sendRequests) { throw new NotSupportedException(); }
        public FileTypesList GetSupportedFileTypes(PaProductFamily product, string folderClientId) { throw new NotSupportedException(); }
        public MatterList GetMatters(string resourcePath, bool includeClosedMatters, bool writableOnly) { throw new NotSupportedException(); }
        public MatterList GetRecentMatters(PaProductFamily product, int count) { throw new NotSupportedException(); }
        public MatterList GetCalDavMatters(PaProductFamily product, bool includeClosedMatters, bool writableOnly, string folderClientId = null) { throw new NotSupportedException(); }
        public void GetCalDavMatters(PaProductFamily product, bool includeClosedMatters, bool writableOnly, GetMattersCallback callback, string folderClientId = null) { throw new NotSupportedException(); }
        public CategoriesDavList GetCategories(PaProductFamily product) { throw new NotSupportedException(); }
        public ConcurrentDictionary<string, ResourceTree> GetFolderTreeAsync(IList<FolderTreeRequest> requests, CancellationToken cancellationToken = default(CancellationToken)) { throw new NotSupportedException(); }
        public CalDavGetResponse GetCalendarItems(string resourcePath, bool namedPipe, string folderClientId, IEnumerable<string> identifiers) { throw new NotSupportedException(); }
        public ContactsCustomizationResponse GetContactsCustomization() { throw new NotSupportedException(); }
        public CalDavSendResponse SendCalDavItem(string resourcePath, string icsFilePath, bool namedPipe, string folderClientId, string matterId = null) { throw new NotSupportedException(); }
        public CalDavDeleteResponse DeleteCalDavItems(List<CalDavFilePaths> deleteRequests) { throw new NotSupportedException(); }
        public bool RenameFile(FilePaths path, string newName, bool overwrite) { throw new NotSupportedException(); }
        public Features GetFeatureInfo(PaProductFamily productFamily, int secondsToWaitIfNoAuthority = 10) { throw new NotSupportedException(); }
        public BaseFeature GetFeature(PaProductFamily productFamily, FeatureType type) { throw new NotSupportedException(); }
        public CalDavDownloadAttachmentResponse DownloadCalendarAttachment(PaProductFamily productFamily, string url, bool namedPipe, string folderClientId) { throw new NotSupportedException(); }
        public ProviderMetadata GetProviderMetadata(PaProductFamily productFamily, int secondsToWaitIfNoAuthority = 10) { throw new NotSupportedException(); }
        public PhaseTaskList GetTaskCodes(PaProductFamily product) { throw new NotSupportedException(); }
        public RateGetResponse GetRate(string matter, string client, DateTime effectiveDate, PaProductFamily product) { throw new NotSupportedException(); }
        public DeleteTimerResponse DeleteTimer(string timerId, PaProductFamily product) { throw new NotSupportedException(); }
        public TimerData CreateNewTimer(PaProductFamily product) { throw new NotSupportedException(); }
        public List<TimerResultData> UpdateTimers(TimerDataList timerList, PaProductFamily product) { throw new NotSupportedException(); }
        public void SendConnectivityMessage(bool connectRequired) { throw new NotSupportedException(); }
        public void SendSignOnCommand() { throw new NotSupportedException(); }
        public void SendSignOffCommand() { throw new NotSupportedException(); }
        public void GetCalendarItems(string resourcePath, bool namedPipe, string folderClientId, IEnumerable<string> identifiers, CalendarDataCallback callback) { throw new NotSupportedException(); }
        public IEnumerable<string> GetCalendarIemIdentifiers(string resourcePath, string folderClientId) { throw new NotSupportedException(); }
        public void SendCalendarRefreshCommand(string folderClientId) { throw new NotSupportedException(); }

        #endregion
    }
}
