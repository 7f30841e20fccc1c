using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using MellaLor.Utilities.ElvoLix.Calendar;
using MellaLor.Utilities.ElvoLix.Contacts;
using MellaLor.Utilities.ElvoLix.Files;
using MellaLor.Utilities.ElvoLix.FeaturesArea;
using MellaLor.Utilities.ElvoLix.Notifications;
using MellaLor.Utilities.ElvoLix.Resources;
using MellaLor.Utilities.ElvoLix.TimeAndBilling;
using MellaLor.Utilities.Jabber.Messages;
using MellaLor.Utilities.ElvoLix.ResourceMapping;

namespace MellaLor.Utilities.Services
{
    /// <summary>
    /// Contract for working with the platform: connection state and its events, files and folders,
    /// contacts, calendars, matters, timers and billing.
    /// </summary>
    public interface IContentManagerService
    {
        event ConnectionChangeEventHandler ConnectionChanged;
        event UpdateRequiredEventHandler UpdateRequired;
        event SpeedbumpNotifyEventHandler SpeedbumpNotification;
        event UploadStatusChangeEventHandler UploadStatusChanged;
        event UploadCompletedEventHandler UploadCompleted;
        event CalendarDataChangedEventHandler CalendarDataChanged;
        event OnShowWebPageHandler OnShowWebPage;
        /// <summary>
        /// Handlers receive a callback that takes the result and a canceled flag. The answer goes
        /// back through that callback, not a return value.
        /// </summary>
        event OnMultiSignonDataHandler OnMultiSignonData;
        /// <summary>
        /// The handler reports through OnTransferTokensResult, which takes the results text and a
        /// canceled flag.
        /// </summary>
        event OnTransferTokensHandler OnTransferTokens;
        event NotificationProgressHandler OnProgressNotification;
        event NotificationMessageAlertHandler OnNotificationMessage;
        /// <summary>
        /// A plain Action, so handlers receive no details about the session.
        /// </summary>
        event Action OnSessionCreated;

        ConnectionStatus ConnectionStatus { get; }
        bool IsConnected { get; }
        bool UserHasSignedOff { get; }
        string UserProfile { get; }

        /// <summary>
        /// Optional parameter defaults are compiled into the calling code. Changing a default here
        /// only takes effect once callers are rebuilt. The timeout is in milliseconds.
        /// </summary>
        bool EnsureChannelConnected(int millisecondsTimeout, bool waitNotificationsHandler = false);

        Stream GetFileContentsStream(string fullPath);

        void GetFileFromServer(FileDownloadRequest request);

        void SendFiles(List<FileMoveRequest> moveRequests, bool deleteSourceOnPreValidateFailure);
        ContactDeleteResponse DeleteContacts(List<string> deleteRequests);

        FileDeleteResponse DeleteFiles(List<FilePaths> deleteRequests);

        void CancelUpload(List<string> moveRequests);

        /// <summary>
        /// status uses the same ProgressType as the upload and progress events.
        /// </summary>
        void SendValidationStatus(FileMoveRequest request, ProgressInformation.ProgressType status);
        ActivitiesGetResponse GetActivities();
        TimersGetResponse GetAllTimers();

        /// <summary>
        /// Get contents of the sPath.
        /// </summary>
        /// <param name="resourcePath">DC path or Orion path</param>
        /// <param name="cacheUsage">Optional operations to determine what level of cache can be used</param>
        /// <param name="noPathMappingNeeded">
        /// Instructs server not to do translation of path according to sharepoint mapping config. 
        /// E.g. matter uri uses internal URL of sharepoint and needn't to be remapped usign config  
        /// </param>
        /// <returns></returns>
        FolderContentMetaData GetFolderContentMetaData(string resourcePath,
              FolderMetaDataRequest.CacheUsageOptions cacheUsage = FolderMetaDataRequest.CacheUsageOptions.UseCached,
                                                             bool noPathMappingNeeded = false, string matterUrl = "", bool useBackgroundLoad = false);
                                                             

        void AnnounceDisconnectedState(); 
        /// <summary>
        /// delete any remaining monitoring files for the list of source file paths. 
        /// It is expected that the existing window will have already removed it's monitoring files. 
        /// However it may have shutdown abnormaly or the user may have changed the linked resource. 
        /// eg: Matter in excel would not have shut down. 
        /// </summary>
        /// <param name="sourceFilePaths">the file paths of the currently linked resource.</param>
        void DeleteOrphanedMonitoringFiles(List<string> sourceFilePaths);

        /// <summary>
        /// Retrieve contact list from ADC AND client file info
        /// </summary>
        /// <param name="lastsynced"></param>
        /// <param name="type"></param>
        /// <param name="dataroomTimestamp"></param>
        /// <returns></returns>
        AdcFile[] GetContactsData(object lastsynced, ContactTypes type, out DateTime dataroomTimestamp);

        /// <summary>
        /// Update an ADC with Contact information provided
        /// </summary>
        /// <param name="sendRequests"></param>
        List<ContactSendRequest> SendContactToServer(List<ContactSendRequest> sendRequests);

        /// <summary>
        /// The folder, contact and CalDav resources each have their own mapper list.
        /// </summary>
        List<ResourceMapper> FolderResourceMappers { get; }

        List<ResourceMapper> ContactResourceMappers { get; }

        List<ResourceMapper> CalDavResourceMappers { get; }

        /// <summary>
        /// The connection exception is handed back as a value for the caller to inspect or throw.
        /// </summary>
        PracticeSuiteConnectionException GetConnectionException();

        /// <summary>
        /// Get the list of resource metadata supported for the product. 
        /// </summary>
        /// <param name="product">get file types for product</param>
        /// <param name="folderClientId"> CLS instance identifier that constructed the request</param>
        /// <returns></returns>
        FileTypesList GetSupportedFileTypes(PaProductFamily product, string folderClientId);

        MatterList GetMatters(string resourcePath, bool includeClosedMatters, bool writableOnly);

        /// <summary>
        /// count sets how many recent matters are requested for the product family.
        /// </summary>
        MatterList GetRecentMatters(PaProductFamily product, int count);

        /// <summary>
        /// The first overload returns the list. The second delivers it through GetMattersCallback.
        /// Both default folderClientId to null.
        /// </summary>
        MatterList GetCalDavMatters(PaProductFamily product, bool includeClosedMatters, bool writableOnly, string folderClientId = null);

        void GetCalDavMatters(PaProductFamily product, bool includeClosedMatters, bool writableOnly, GetMattersCallback callback, string folderClientId = null);

        CategoriesDavList GetCategories(PaProductFamily product);


        /// <summary>
        /// Get folder tree for requested resource paths
        /// </summary>
        /// <param name="requests"></param>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        ConcurrentDictionary<string, ResourceTree> GetFolderTreeAsync(IList<FolderTreeRequest> requests, CancellationToken cancellationToken = default(CancellationToken));

        /// <summary>
        /// Get folder tree for requested resource path
        /// </summary>
        /// <param name="sPath"></param>
        /// <param name="matterId"></param>
        /// <param name="matterURL"></param>
        /// <param name="client"></param>
        ResourceTree GetFolderTree(string sPath, string matterId = null, string matterURL = null, string client = null);

        /// <summary>
        /// Get list of calendar events for the given DAV matter.
        /// </summary>
        /// <param name="resourcePath">Path of DAV calendar</param>
        /// <param name="namedPipe">Whether or not to use named pipes for file transfers between processes.</param>
        /// <param name="folderClientId"></param>
        /// <param name="identifiers"></param>
        /// <returns>Calendar event(s)</returns>
        CalDavGetResponse GetCalendarItems(string resourcePath, bool namedPipe, string folderClientId, IEnumerable<string> identifiers);

        /// <summary>
        /// Get the contact customization response from the server or cache
        /// </summary>
        /// <returns></returns>
        ContactsCustomizationResponse GetContactsCustomization();

        /// <summary>
        /// Sends a CalDav item to the server.
        /// </summary>
        /// <param name="resourcePath">Path of DAV calendar</param>
        /// <param name="icsFilePath">File path of calendar to send</param>
        /// <param name="namedPipe">Whether or not to use named pipes for file transfers between processes.</param>
        /// <returns>Result of the calendar send</returns>
        CalDavSendResponse SendCalDavItem(string resourcePath, string icsFilePath, bool namedPipe, string folderClientId, string matterId = null);

        /// <summary>
        /// Deletes CalDav items found at the given paths.
        /// </summary>
        /// <param name="deleteRequests">Paths to delete</param>
        /// <returns>Result of the calendar delete's</returns>
        CalDavDeleteResponse DeleteCalDavItems(List<CalDavFilePaths> deleteRequests);

        /// <summary>
        /// Reports the outcome as a bool. overwrite decides whether an existing target name may be
        /// replaced.
        /// </summary>
        bool RenameFile(FilePaths path, string newName, bool overwrite);

        /// <summary>
        /// Retrieves an authentication token for transferring logged in PA client
        /// </summary>
        string GetTransferToken();

        /// <summary>
        /// Get elvolix url properties
        /// </summary>
        /// <param name="secondsToWaitIfNoAuthority">time to WAIT on an unavailable authority.</param>
        /// <returns></returns>
        Features GetFeatureInfo(PaProductFamily productFamily, int secondsToWaitIfNoAuthority = 10);

        /// <summary>
        /// type selects either Base or TimeAndBilling for the given product family.
        /// </summary>
        BaseFeature GetFeature(PaProductFamily productFamily, FeatureType type);

        /// <summary>
        /// streams the contents of a calendar attachment to local temporary storage
        /// </summary>
        /// <param name="productFamily"></param>
        /// <param name="url"></param>
        /// <param name="namedPipe"></param>
        /// <param name="folderClientId"></param>
        /// <returns></returns>
        CalDavDownloadAttachmentResponse DownloadCalendarAttachment(PaProductFamily productFamily, string url, bool namedPipe, string folderClientId);

        /// <summary>
        /// Gets metadata related to the proxy service (cached per productFamily).
        /// </summary>
        /// <param name="productFamily">product family</param>
        /// <param name="secondsToWaitIfNoAuthority">time to WAIT on an unavailable authority.</param>
        /// <returns></returns>
        ProviderMetadata GetProviderMetadata(PaProductFamily productFamily, int secondsToWaitIfNoAuthority = 10);

        /// <summary>
        /// Every timer and billing call names a product family, so the same call can serve
        /// different products.
        /// </summary>
        PhaseTaskList GetTaskCodes(PaProductFamily product);
        RateGetResponse GetRate(string matter, string client, DateTime effectiveDate, PaProductFamily product);
        DeleteTimerResponse DeleteTimer(string timerId, PaProductFamily product);
        TimerData CreateNewTimer(PaProductFamily product);
        /// <summary>
        /// Takes a batch of timers and returns a list of per-timer results.
        /// </summary>
        List<TimerResultData> UpdateTimers(TimerDataList timerList, PaProductFamily product);
        /// <summary>
        /// These commands return nothing, so the caller gets no direct result from them.
        /// </summary>
        void SendConnectivityMessage(bool connectRequired);
        void SendSignOnCommand();
        void SendSignOffCommand();

        /// <summary>
        /// get calendar events for the given folder
        /// </summary>
        /// <param name="resourcePath"></param>
        /// <param name="namedPipe"></param>
        /// <param name="folderClientId"></param>
        /// <param name="identifiers"></param>
        /// <param name="callback"></param>
        void GetCalendarItems(string resourcePath, bool namedPipe, string folderClientId, IEnumerable<string> identifiers, CalendarDataCallback callback);

        /// <summary>
        /// Get the local identifiers for the given folder and managed client
        /// </summary>
        /// <param name="resourcePath"></param>
        /// <param name="folderClientId"></param>
        /// <returns></returns>
        IEnumerable<string> GetCalendarIemIdentifiers(string resourcePath, string folderClientId);

        /// <summary>
        /// Takes the same folderClientId as the calendar calls above.
        /// </summary>
        void SendCalendarRefreshCommand(string folderClientId);
    }
}
