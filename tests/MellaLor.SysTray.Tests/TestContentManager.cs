using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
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
using MellaLor.Utilities.Services;

namespace MellaLor.SysTray.Tests
{
    /// <summary>
    /// Stands in for the agent behind the tray's IContentManagerService in the screen tests: it keeps
    /// timers in memory, answers the time-and-billing look-ups with fixed data and records the
    /// commands it is sent. Members the tray does not use throw.
    /// </summary>
    public class TestContentManager : IContentManagerService
    {
        public readonly ConcurrentQueue<string> Calls = new ConcurrentQueue<string>();
        public readonly ConcurrentQueue<TimerData> Updates = new ConcurrentQueue<TimerData>();
        private readonly Dictionary<string, TimerData> _timers = new Dictionary<string, TimerData>();
        private int _nextId;

        public TestContentManager()
        {
            ConnectionStatus = ConnectionStatus.Connected;
            TimeAndBillingFirmPrefs = "{\"Name\":\"TimerInterval\",\"Value\":\"6\"},{\"Name\":\"AllowActivityCodes\",\"Value\":\"True\"},{\"Name\":\"AllowPhaseTaskCodes\",\"Value\":\"True\"}";
        }

        public bool TimeAndBillingEnabled = true;
        public string TimeAndBillingFirmPrefs;

        /// <summary>A timer the service holds; Paused "false" means running.</summary>
        public TimerData AddTimer(DateTime recorded, bool running, int elapsedSeconds = 0, string narrative = null)
        {
            var data = new TimerData(HttpStatusCode.OK)
            {
                TimerId = "T" + Interlocked.Increment(ref _nextId),
                RecordedDate = recorded,
                ElapsedDuration = elapsedSeconds,
                Narrative = narrative,
                Paused = running ? "false" : "true",
                IsNonBillable = "false"
            };
            lock (_timers) _timers[data.TimerId] = data;
            return data;
        }

        public TimerData Timer(string id)
        {
            lock (_timers) return _timers.TryGetValue(id, out var data) ? data : null;
        }

        public int TimerCount
        {
            get { lock (_timers) return _timers.Count; }
        }

        public void RaiseConnectionChanged(ConnectionStatus status)
        {
            ConnectionStatus = status;
            ConnectionChanged?.Invoke(status);
        }

        public void RaiseUpdateRequired(string title, string description, string url) => UpdateRequired?.Invoke(title, description, url);
        public void RaiseSpeedbump(string title, string description, string url) => SpeedbumpNotification?.Invoke(title, description, url);

        #region What the tray uses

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

        public ConnectionStatus ConnectionStatus { get; set; }
        public bool IsConnected => ConnectionStatus == ConnectionStatus.Connected;
        public bool UserHasSignedOff { get; set; }
        public string UserProfile => string.Empty;

        public void CancelUpload(List<string> moveRequests) => Calls.Enqueue("CancelUpload " + string.Join(",", moveRequests));
        public void SendConnectivityMessage(bool connectRequired) => Calls.Enqueue(connectRequired ? "Connect" : "Disconnect");
        public void SendSignOnCommand() => Calls.Enqueue("SignOn");
        public void SendSignOffCommand() => Calls.Enqueue("SignOff");
        public string GetTransferToken() => "transfer-token";

        public Features GetFeatureInfo(PaProductFamily productFamily, int secondsToWaitIfNoAuthority = 10)
        {
            if (!TimeAndBillingEnabled)
                return new Features();
            return new Features("{\"Features\":[{\"Type\":\"TimeAndBilling\"," +
                                "\"UserPrefs\":[{\"Name\":\"TimeEntryPreference\",\"Value\":\"ChronologicalBased\"}]," +
                                "\"FirmPrefs\":[" + TimeAndBillingFirmPrefs + "]," +
                                "\"FeatureAccess\":[{\"Name\":\"QuickBooksAccess\",\"Value\":\"true\"},{\"Name\":\"TimeCreateAllowed\",\"Value\":\"true\"}]}]}");
        }

        public TimersGetResponse GetAllTimers()
        {
            var list = new TimerDataList(HttpStatusCode.OK);
            lock (_timers) list.AddRange(_timers.Values.Select(Copy));
            return new TimersGetResponse { List = list };
        }

        public TimerData CreateNewTimer(PaProductFamily product)
        {
            var data = AddTimer(DateTime.Now, false);
            Calls.Enqueue("CreateNewTimer " + data.TimerId);
            var created = Copy(data);
            created.StatusCode = HttpStatusCode.Created;
            return created;
        }

        public DeleteTimerResponse DeleteTimer(string timerId, PaProductFamily product)
        {
            Calls.Enqueue("DeleteTimer " + timerId);
            lock (_timers) _timers.Remove(timerId);
            return new DeleteTimerResponse { StatusCode = HttpStatusCode.NoContent };
        }

        public List<TimerResultData> UpdateTimers(TimerDataList timerList, PaProductFamily product)
        {
            var results = new List<TimerResultData>();
            foreach (var update in timerList)
            {
                Updates.Enqueue(update);
                Calls.Enqueue(update.Action + " " + update.TimerId);
                lock (_timers)
                {
                    TimerData stored;
                    if (_timers.TryGetValue(update.TimerId, out stored))
                    {
                        if (update.Action == "Play") stored.Paused = "false";
                        else if (update.Action == "Pause") stored.Paused = "true";
                        else if (update.Action == "Submit") _timers.Remove(update.TimerId);
                        else if (update.Action == "Save")
                        {
                            stored.Narrative = update.Narrative;
                            stored.Note = update.Note;
                            stored.Client = update.Client;
                            stored.Matter = update.Matter;
                            stored.ElapsedDuration = update.ElapsedDuration;
                        }
                    }
                }
                results.Add(new TimerResultData { HttpCode = (int)HttpStatusCode.OK, TimerId = update.TimerId });
            }
            return results;
        }

        public MatterList GetCalDavMatters(PaProductFamily product, bool includeClosedMatters, bool writableOnly, string folderClientId = null)
        {
            var matters = new MatterList { StatusCode = HttpStatusCode.OK };
            matters.Add(new Matter("p", "Acme", "C1", "Acme v. Roe", "M1", "/m1", false, "Client"));
            matters.Add(new Matter("p", "Acme", "C1", "Acme lease", "M2", "/m2", false, "Client"));
            matters.Add(new Matter("p", "Brown", "C2", "Brown estate", "M3", "/m3", false, "Client"));
            return matters;
        }

        public void GetCalDavMatters(PaProductFamily product, bool includeClosedMatters, bool writableOnly, GetMattersCallback callback, string folderClientId = null)
        {
            Task.Run(() => callback(GetCalDavMatters(product, includeClosedMatters, writableOnly, folderClientId)));
        }

        public ActivitiesGetResponse GetActivities()
        {
            return new ActivitiesGetResponse { List = new[] { new Activity("A1", "RES", "Research", true, "Hourly", "Billable") } };
        }

        public PhaseTaskList GetTaskCodes(PaProductFamily product)
        {
            var tasks = new List<PhaseTaskInfo> { new PhaseTaskInfo("K1", "L110", "Fact investigation", "P1", "Litigation") };
            return new PhaseTaskList(HttpStatusCode.OK) { new PhaseTask("P1", "Case assessment", true, tasks, "L100") };
        }

        public RateGetResponse GetRate(string matter, string client, DateTime effectiveDate, PaProductFamily product)
        {
            return new RateGetResponse
            {
                StatusCode = HttpStatusCode.OK, Rate = 100m, RateBillingType = "Hourly", Type = "UserHourly",
                OverrideEnabled = true, AllowNonBillableSelection = true
            };
        }

        private static TimerData Copy(TimerData data)
        {
            return new TimerData(data.StatusCode)
            {
                TimerId = data.TimerId, RecordedDate = data.RecordedDate, ElapsedDuration = data.ElapsedDuration,
                OverriddenDuration = data.OverriddenDuration, Narrative = data.Narrative, Note = data.Note,
                Client = data.Client, Matter = data.Matter, Paused = data.Paused, IsNonBillable = data.IsNonBillable
            };
        }

        #endregion

        #region Not used by the tray

        public bool EnsureChannelConnected(int millisecondsTimeout, bool waitNotificationsHandler = false) => throw new NotSupportedException();
        public Stream GetFileContentsStream(string fullPath) => throw new NotSupportedException();
        public void GetFileFromServer(FileDownloadRequest request) => throw new NotSupportedException();
        public void SendFiles(List<FileMoveRequest> moveRequests, bool deleteSourceOnPreValidateFailure) => throw new NotSupportedException();
        public ContactDeleteResponse DeleteContacts(List<string> deleteRequests) => throw new NotSupportedException();
        public FileDeleteResponse DeleteFiles(List<FilePaths> deleteRequests) => throw new NotSupportedException();
        public void SendValidationStatus(FileMoveRequest request, ProgressInformation.ProgressType status) => throw new NotSupportedException();
        public FolderContentMetaData GetFolderContentMetaData(string resourcePath, FolderMetaDataRequest.CacheUsageOptions cacheUsage = FolderMetaDataRequest.CacheUsageOptions.UseCached,
            bool noPathMappingNeeded = false, string matterUrl = "", bool useBackgroundLoad = false) => throw new NotSupportedException();
        public void AnnounceDisconnectedState() => throw new NotSupportedException();
        public void DeleteOrphanedMonitoringFiles(List<string> sourceFilePaths) => throw new NotSupportedException();
        public AdcFile[] GetContactsData(object lastsynced, ContactTypes type, out DateTime dataroomTimestamp) => throw new NotSupportedException();
        public List<ContactSendRequest> SendContactToServer(List<ContactSendRequest> sendRequests) => throw new NotSupportedException();
        public List<ResourceMapper> FolderResourceMappers => throw new NotSupportedException();
        public List<ResourceMapper> ContactResourceMappers => throw new NotSupportedException();
        public List<ResourceMapper> CalDavResourceMappers => throw new NotSupportedException();
        public PracticeSuiteConnectionException GetConnectionException() => throw new NotSupportedException();
        public FileTypesList GetSupportedFileTypes(PaProductFamily product, string folderClientId) => throw new NotSupportedException();
        public MatterList GetMatters(string resourcePath, bool includeClosedMatters, bool writableOnly) => throw new NotSupportedException();
        public MatterList GetRecentMatters(PaProductFamily product, int count) => throw new NotSupportedException();
        public CategoriesDavList GetCategories(PaProductFamily product) => throw new NotSupportedException();
        public ConcurrentDictionary<string, ResourceTree> GetFolderTreeAsync(IList<FolderTreeRequest> requests, CancellationToken cancellationToken = default(CancellationToken)) => throw new NotSupportedException();
        public ResourceTree GetFolderTree(string sPath, string matterId = null, string matterURL = null, string client = null) => throw new NotSupportedException();
        public CalDavGetResponse GetCalendarItems(string resourcePath, bool namedPipe, string folderClientId, IEnumerable<string> identifiers) => throw new NotSupportedException();
        public ContactsCustomizationResponse GetContactsCustomization() => throw new NotSupportedException();
        public CalDavSendResponse SendCalDavItem(string resourcePath, string icsFilePath, bool namedPipe, string folderClientId, string matterId = null) => throw new NotSupportedException();
        public CalDavDeleteResponse DeleteCalDavItems(List<CalDavFilePaths> deleteRequests) => throw new NotSupportedException();
        public bool RenameFile(FilePaths path, string newName, bool overwrite) => throw new NotSupportedException();
        public BaseFeature GetFeature(PaProductFamily productFamily, FeatureType type) => throw new NotSupportedException();
        public CalDavDownloadAttachmentResponse DownloadCalendarAttachment(PaProductFamily productFamily, string url, bool namedPipe, string folderClientId) => throw new NotSupportedException();
        public ProviderMetadata GetProviderMetadata(PaProductFamily productFamily, int secondsToWaitIfNoAuthority = 10) => throw new NotSupportedException();
        public void GetCalendarItems(string resourcePath, bool namedPipe, string folderClientId, IEnumerable<string> identifiers, CalendarDataCallback callback) => throw new NotSupportedException();
        public IEnumerable<string> GetCalendarIemIdentifiers(string resourcePath, string folderClientId) => throw new NotSupportedException();
        public void SendCalendarRefreshCommand(string folderClientId) => throw new NotSupportedException();

        #endregion
    }
}
