/*
 * Links this agent to a messaging channel (ElvoLixChannel) and a central sign-on session
 * (CentralSignon). Incoming info queries are routed by namespace and payload type to processor
 * objects. Upload, folder, calendar, connection, network and update events go back out as
 * broadcast channel messages. Init builds the channel and subscribes to static notifiers, and
 * Connect then starts the channel connection. OnConnected creates the sign-on session once and
 * starts PersistentQueue and FolderTreeCreator against it. Uninit tears this down in reverse, and
 * a channel disconnect or power resume rebuilds everything through ReinitializeConnection.
 */
using MellaLor.Utilities;
using jabber.protocol.client;
using static MellaLor.Utilities.Context;
using MellaLor.Utilities.Jabber;
using System;
using System.Configuration;
using System.ServiceProcess;
using System.Threading.Tasks;
using MellaLor.Utilities.ElvoLix.Files;
using CyvaVio.Desktop.Agent.ADC.Collections;
using CyvaVio.Desktop.Agent.ADC.Contacts;
using CyvaVio.Desktop.Agent.ADC.Files;
using CyvaVio.Desktop.Agent.ADC.TimeAndBilling;
using CyvaVio.Desktop.Agent.InfoQuery;
using CyvaVio.Desktop.Agent.NetworkStatus;
using CyvaVio.Desktop.Agent.Providers;
using CyvaVio.Desktop.Agent.UIProvider;
using jabber.connection;
using log4net;
using MellaLor.JabberAgentService.ADC;
using MellaLor.Utilities.Jabber.Handlers;
using MellaLor.Utilities.Jabber.Messages;
using MellaLor.Utilities.ElvoLix.Calendar;
using MellaLor.Utilities.ElvoLix.Contacts;
using MellaLor.Utilities.ElvoLix.Notifications;
using MellaLor.Utilities.ElvoLix.ResourceMapping;
using MellaLor.Utilities.ElvoLix.Resources;
using MellaLor.Utilities.ElvoLix.TimeAndBilling;
using MellaLor.Utilities.Services;
using CyvaVio.DesktopCosi;
using System.IO;
using System.Linq;
using CyvaVio.Desktop.Agent.InfoQuery.ADC;

namespace CyvaVio.Desktop.Agent
{
  public class AgentImpl
  {
    /// <summary>
    /// appSettings key in the user configuration file that holds the persisted signed-off flag as
    /// the text of bool.ToString, for example "True".
    /// </summary>
    private const string UserHasSignedOffKey = "UserHasSignedOff";
    /// <summary>
    /// Used both to route incoming messages and queries to their handlers and to tag every outgoing
    /// broadcast this class attaches.
    /// </summary>
    private const string NotificationNamespace = "http://cyvavio.com/wsf/notification";
    /// <summary>
    /// Created by Init when null and set back to null by Uninit. Every handler that broadcasts
    /// depends on it being set.
    /// </summary>
    private ElvoLixChannel _channel;
    /// <summary>
    /// Loaded from the user config in Init and afterwards changed only through
    /// WriteUserHasSignedOffToConfig, so memory and file agree after each write that finds the
    /// file. When true, it suppresses automatic sign-on in OnConnected and on network recovery.
    /// </summary>
    private bool _userHasSignedOff;
    private UIDisplayHandler _uiDisplayHandler;
    /// <summary>
    /// Null until the channel first connects (OnConnected) and again after Uninit. Query and
    /// message handlers that use it assume the channel connected at least once before they run.
    /// </summary>
    private CentralSignon _centralSignon;
    /// <summary>
    /// Starts at the enum's default value. OnCentralSignonConnectionChanged compares against it so
    /// that only a real status change reinitializes the database.
    /// </summary>
    private ConnectionStatus _latestConnectionStatus;

    #region ConstructorsDestructor

    /// <summary>
    /// Only stores the credentials and logger. Nothing is created or connected until Init and then
    /// Connect are called.
    /// </summary>
    public AgentImpl(string user, string pwd, string resource, ILog logger)
    {
      Logger = logger;
      User = user;
      Password = pwd;
      Resource = resource;
    }

    #endregion ConstructorsDestructor

    #region Methods

    /// <summary>
    /// Must run before Connect, which dereferences the channel created here. It can run again after
    /// Uninit, which is how ReinitializeConnection rebuilds the agent.
    /// </summary>
    public void Init()
    {
      Logger.Info("Start Init Agent.");
      Logger.InfoFormat("{0} {1}.{2}.{3} ({4})",
                  VersionInfo.OperatingSystemName,
                  VersionInfo.OperatingSystemMajorVersion,
                  VersionInfo.OperatingSystemMinorVersion,
                  VersionInfo.OperatingSystemBuildVersion,
                  VersionInfo.ProcessorArchitecture);
      CommonUtils.LogCurrentProcess(Logger);
      CommonUtils.LogCoreVersionInfo(Logger);

      // Read first, because the sign-on logic reached later through the channel's Connected event
      // decides from this flag whether to sign on automatically.
      _userHasSignedOff = ReadUserHasSignedOffFromConfig();
      // After Uninit the sign-on field is null, so a reinit opens the database with an empty
      // profile name. OnCentralSignonConnectionChanged reopens it with the real profile once
      // sign-on reports Connected.
      PaDatabase.InitDb(_centralSignon != null ? _centralSignon.GetUserProfileName() : string.Empty);
      // Static notifier subscriptions. Uninit removes them, and that pairing keeps repeated
      // Init/Uninit cycles from stacking duplicate handlers.
      SetNetworkStatusEventHandlers(true);
      SetSessionEventHandler(true);

      try
      {
        // The cleanup runs in the background so Init does not wait on disk I/O. This catch sees
        // only errors from creating or starting the task, not errors thrown inside
        // CleanUpFileSystem.
        var cleanUpFileSystemTask = new Task(CleanUpFileSystem);
        cleanUpFileSystemTask.Start();
      }
      catch (Exception ex)
      {
        Logger.Error("Problem with temp file cleanup.", ex);
      }

      // When a channel already exists, it and its event subscriptions are kept. This prevents a
      // second set of channel handlers when Init runs without a preceding Uninit.
      if (_channel == null)
      {
        _channel = new ElvoLixChannel(User, Password, "AG_", Resource);
        // Handlers are attached before any connection attempt, so the Configured and Connected
        // events raised by Connect are not missed.
        SetChannelEventHandler(true);
        // The UI handler is bound to this specific channel, so it is rebuilt whenever the channel
        // is rebuilt.
        _uiDisplayHandler = new UIDisplayHandler(_channel);
      }

      Logger.Info("End Init Agent.");
    }


    /// <summary>
    /// Removes temp files older than 10 days.
    /// </summary>
    private void CleanUpFileSystem()
    {
      // Age is measured from today's midnight, not the current time. For example, a file created
      // nine days and two hours before midnight gives TotalDays of about 9.08, which is above 9,
      // so it is deleted.
      var now = DateTime.Today;
      // ToList materialises the matches before deleting, so deletion does not run while the
      // directory enumeration is being filtered.
      var items = Directory.GetFiles(FolderLocations.TempBackupFolder).Where(file => now.Subtract(File.GetCreationTime(file)).TotalDays > 9).ToList();
      items.ForEach(File.Delete);
    }

    /// <summary>
    /// Stops things in roughly the reverse order of creation. Each stage has its own try block so a
    /// failure in one stage does not skip the later ones.
    /// </summary>
    public void Uninit()
    {
      Logger.Info("Start Uninit Agent.");

      SetNetworkStatusEventHandlers(false);
      SetSessionEventHandler(false);

      try
      {
        // Unsubscribing first means status changes raised while the queue marks items and stops no
        // longer reach OnFileUploadStatusChanged, which needs the channel nulled below.
        SetPersistentQueueEventHandlers(false);
        // Queued items are marked for the disconnect before the queue stops, the same step
        // OnCentralSignonConnectionChanged performs on a status change.
        PersistentQueue.UpdateItemsStatusOnDisconnect();
        PersistentQueue.Stop();
      }
      catch (Exception ex)
      {
        Logger.Error("Exception caught during uninit of the PersistentQueue within Agent Impl.", ex);
      }

      try
      {
        SetFolderTreeCreatorEventHandlers(false);
        FolderTreeCreator.Stop();
      }
      catch (Exception ex)
      {
        Logger.Error("Exception caught during uninit of the FolderTreeCreator within Agent Impl.", ex);
      }

      try
      {
        if (_centralSignon != null)
        {
          SetCentralSignonEventHandlers(false);
          // The current signed-off flag is passed through, so an explicit sign-off and a plain
          // shutdown reach Disconnect differently.
          _centralSignon.Disconnect(_userHasSignedOff);
          _centralSignon = null;
        }
        if (_channel != null)
        {
          // Handlers are removed before Disconnect, so a Disconnected event raised by this call
          // cannot re-enter OnDisconnect and start ReinitializeConnection from inside Uninit.
          SetChannelEventHandler(false);
          _channel.Disconnect();
          _channel = null;
        }

        if (_uiDisplayHandler != null)
        {
          // The UI handler is released last, after the sign-on session whose UI provider was built
          // on it has been dropped.
          SetUiDisplayHandlerEventHandlers(false);
          _uiDisplayHandler.Dispose();
          _uiDisplayHandler = null;
        }
      }
      catch (Exception ex)
      {
        Logger.Error("Exception caught during uninit of the Agent Impl.", ex);
      }

      Logger.Info("End Agent Uninit.");
    }

    /// <summary>
    /// Respond to an upload status change event.
    /// </summary>
    /// <param name="status"></param>
    private void OnFileUploadStatusChanged(FileUploadItem status)
    {
      // Each known stage gets a localized prefix followed by the local path. Error uses the item's
      // own message, and any other stage is formatted into a generic text with the stage name.
      string message;
      switch (status.ProgressType)
      {
        case ProgressInformation.ProgressType.Queued:
          message = ResourceManager.GetResourceTranslation("DAV.Agent.AgentImpl.OnFileUploadStatusChanged.UploadMessage1") + status.LocalPath;
          break;
        case ProgressInformation.ProgressType.InProgress:
          message = ResourceManager.GetResourceTranslation("DAV.Agent.AgentImpl.OnFileUploadStatusChanged.UploadMessage2") + status.LocalPath;
          break;
        case ProgressInformation.ProgressType.Success:
          message = ResourceManager.GetResourceTranslation("DAV.Agent.AgentImpl.OnFileUploadStatusChanged.UploadMessage3") + status.LocalPath;
          break;
        case ProgressInformation.ProgressType.Error:
          message = status.ErrorMessage;
          break;
        default:
          message = string.Format(ResourceManager.GetResourceTranslation("DAV.Agent.AgentImpl.OnFileUploadStatusChanged.UploadMessage5"), status.ProgressType);
          break;
      }

      var uploadMessage = _channel.CreateNewMessage();
      // When the duplicate option is RenameAndCreateNew and a new name was assigned, that name is
      // broadcast instead of WebPath. For example, NewFileName "a (1).txt" replaces the web path,
      // while an empty NewFileName keeps WebPath.
      var webPath = status.DuplicateFileAction == DuplicacteFileOption.RenameAndCreateNew && !string.IsNullOrEmpty(status.NewFileName) ? status.NewFileName : status.WebPath;
      // The channel message and the local UI progress update are separate outputs: listeners on
      // the channel get the structured notification, and the UI gets the readable text.
      UploadMessage.Attach(uploadMessage, status.LocalPath, webPath, status.ProgressType, status.FileAction, status.EmailMoveSource, status.EmailDestination, NotificationNamespace);
      _channel.BroadcastMessage(uploadMessage);
      _uiDisplayHandler.SendProgressInfo(status.ProgressType, status.FileName, status.Uid, message);
    }


    /// <summary>
    /// Respond to an upload status change event.
    /// </summary>
    /// <param name="status"></param>
    private void OnFolderStatusChanged(FolderCreateItem status)
    {
      // Same shape as the file upload handler, but folders report a Started stage. Any other
      // stage, including InProgress, falls to the generic text.
      string message;

      switch (status.ProgressType)
      {
        case ProgressInformation.ProgressType.Error:
          message = status.ErrorMessage;
          break;
        case ProgressInformation.ProgressType.Queued:
          message = ResourceManager.GetResourceTranslation("DAV.Agent.AgentImpl.OnFolderCreateStatusChanged.Queued") + status.LocalPath;
          break;
        case ProgressInformation.ProgressType.Started:
          message = ResourceManager.GetResourceTranslation("DAV.Agent.AgentImpl.OnFolderCreateStatusChanged.Started") + status.LocalPath;
          break;
        case ProgressInformation.ProgressType.Success:
          message = ResourceManager.GetResourceTranslation("DAV.Agent.AgentImpl.OnFolderCreateStatusChanged.Success") + status.LocalPath;
          break;
        default:
          message = string.Format(ResourceManager.GetResourceTranslation("DAV.Agent.AgentImpl.OnFolderCreateStatusChanged.Unknown"), status.ProgressType);
          break;
      }

      var uploadMessage = _channel.CreateNewMessage();
      // When a renamed folder has a new name, that name replaces LocalPath, whereas the file
      // handler replaces the web path instead.
      var localPath = status.DuplicateFolderOption == DuplicacteFolderOption.RenameAndCreateNew && !string.IsNullOrEmpty(status.NewFolderName) ? status.NewFolderName : status.LocalPath;
      // The folder option is translated into a file action so folder events reuse the upload
      // message format. The two email fields are sent empty.
      UploadMessage.Attach(uploadMessage, localPath, status.WebPath, status.ProgressType, EnumTranslations.TranslateFolderOptionToFileAction(status.FolderOption), string.Empty, string.Empty, NotificationNamespace);
      _channel.BroadcastMessage(uploadMessage);
      _uiDisplayHandler.SendProgressInfo(status.ProgressType, status.FolderName, status.Uid, message);
    }

    /// <summary>
    /// Event when Ui display handler is lost.
    /// </summary>
    private void OnHandlerUnavailable()
    {
      // Only logged. No reconnection or cleanup is triggered when the UI side goes away.
      Logger.Warn("Handler for UI display has been lost.");
    }

    /// <summary>
    /// Event when Ui display handler is Avaliable.
    /// </summary>
    private void OnHandlerAvailable()
    {
      Logger.Info("Handler for UI display is available.");
    }

/// <summary>
    /// Called when a chat message is received.
    /// </summary>
    /// <param name="message">Message.</param>
    private void OnMessage(Message message)
    {
      // Logs the whole message at debug level before routing.
      Logger.DebugFormat("Channel Message Received: {0}.", message.OuterXml);

      // Routing uses the namespace of the message's first child element. Messages in any namespace
      // other than the notification one are ignored.
      var ns = message.FirstChild.NamespaceURI;

      switch (ns)
      {
        case NotificationNamespace:
          OnNotificationMessage(message);
          break;

        default:
          break;
      }
    }

    /// <summary>
    /// Only a calendar data change with the Clear action has an effect here. Every other
    /// notification message is just logged.
    /// </summary>
    private void OnNotificationMessage(Message message)
    {
      Logger.DebugFormat("Notification Message Received: {0}.", message.OuterXml);

      var calendarDataChangedMessage = message.FirstChild as CalendarDataChangedMessage;
      if (calendarDataChangedMessage != null && calendarDataChangedMessage.Action == CalendarDataChangeAction.Clear)
      {
        // Drops the sign-on session's cached calendar data for the folder named in the message.
        _centralSignon.CalendarCache.Clear(calendarDataChangedMessage.FolderIdentifier);
      }
    }

    /// <summary>
    /// Dispatches a query by the namespace of its query element. A namespace not listed here gets
    /// no reply from this method. Any exception from a processor is turned into an error reply on
    /// the same channel.
    /// </summary>
    private void OnIQ(ElvoLixChannel channel, IQ iq)
    {
      try
      {
        switch (iq.Query.NamespaceURI)
        {
          case "http://cyvavio.com/wsf/contacts":
            OnContactQuery(iq);
            break;

          case "http://cyvavio.com/wsf/files":
            OnFileQuery(iq);
            break;

          case "http://cyvavio.com/wsf/syncinfo":
            OnSyncInfoQuery(iq);
            break;

          case NotificationNamespace:
            OnNotificationQuery(iq);
            break;

          case "http://cyvavio.com/wsf/caldav":
            OnCalDavQuery(iq);
            break;

          case "http://cyvavio.com/wsf/timedav":
            OnTimeDavQuery(iq);
            break;
        }
      }
      catch (Exception ex)
      {
        Logger.Error(string.Format("Exception in OnIQ(): {0}", ex.Message), ex);
        // The default reply is internal-server-error with type Unknown and "Unhandled Error". Only
        // when the inner exception is a WebServiceCallException with HTTP 404 does it become
        // item-not-found, carrying the server's status message.
        var errorIq = iq.GetErrorResponse(iq.OwnerDocument, "internal-server-error");
        var type = ErrorInformation.ErrorTypes.Unknown;
        var errorMessage = "Unhandled Error";
        if (ex.InnerException != null && ex.InnerException is WebServiceCallException && (ex.InnerException as WebServiceCallException).Response.StatusCode == System.Net.HttpStatusCode.NotFound)
        {
          type = ErrorInformation.ErrorTypes.NotFound;
          errorMessage = (ex.InnerException as WebServiceCallException).Response.StatusMessage;
          errorIq = iq.GetErrorResponse(iq.OwnerDocument, "item-not-found");
        }

        // The error details travel as a payload on the error reply. The channel passed with the
        // event is used, not the field.
        Payload.Set(new ErrorInformation(type, errorMessage), errorIq);
        channel.RespondToQuery(errorIq);
      }
    }

    /// <summary>
    /// Uses independent if statements, so if several matched, the last one would win. Because each
    /// compares the same Type against a different request type, at most one matches.
    /// </summary>
    private void OnCalDavQuery(IQ iq)
    {
      Logger.DebugFormat("CalDav IQ Received: {0}.", iq.OuterXml);

      InfoQueryProcessor infoQueryProcessor = null;

      var type = Payload.GetPayloadType(iq);

      // MattersRequest and ResourceMappingRequest are also accepted in other namespaces and mapped
      // to the same processors there.
      if (type == typeof(MattersRequest))
      {
        infoQueryProcessor = new MattersRequestInfoQueryProcessor(iq, _channel, _centralSignon, _uiDisplayHandler);
      }

      if (type == typeof(ResourceMappingRequest))
      {
        infoQueryProcessor = new CollectionsInfoQueryProcessor(iq, _channel, _centralSignon, _uiDisplayHandler);
      }

      if (type == typeof(CalDavDeleteRequest))
      {
        infoQueryProcessor = new CalDavEntryDeleteInfoQueryProcessor(iq, _channel, _centralSignon, _uiDisplayHandler);
      }

      if (type == typeof(CalDavSendRequest))
      {
        infoQueryProcessor = new CalDavUploadInfoQueryProcessor(iq, _channel, _centralSignon, _uiDisplayHandler);
      }

      if (type == typeof(CalDavGetRequest))
      {
        infoQueryProcessor = new CalendarGetInfoQueryProcessor(iq, _channel, _centralSignon, _uiDisplayHandler);
      }

      if (type == typeof(CalDavGetIdsRequest))
      {
        infoQueryProcessor = new CalendarGetIdentifiersInfoQueryProcessor(iq, _channel, _centralSignon, _uiDisplayHandler);
      }

      if (type == typeof(CalDavDownloadAttachmentRequest))
      {
        infoQueryProcessor = new CalDavDownloadAttachmentInfoQueryProcessor(iq, _channel, _centralSignon, _uiDisplayHandler);
      }

      if (type == typeof(RecentMattersRequest))
      {
        infoQueryProcessor = new RecentMattersInfoQueryProcessor(iq, _channel, _centralSignon, _uiDisplayHandler);
      }

      if (type == typeof(FileTypesRequest))
      {
        infoQueryProcessor = new FileTypesInfoQueryProcessor(iq, _channel, _centralSignon, _uiDisplayHandler);
      }

      if (type == typeof(ResourcesRequest))
      {
        infoQueryProcessor = new ResourcesInfoQueryProcessor(iq, _channel, _centralSignon, _uiDisplayHandler);
      }

      if (type == typeof(CategoriesDavRequest))
      {
        infoQueryProcessor = new CategoriesInfoQueryProcessor(iq, _channel, _centralSignon, _uiDisplayHandler);
      }


      // Handled is set only after Process returns. If Process throws, the flag stays unset and
      // OnIQ's catch sends the error reply.
      if (infoQueryProcessor != null)
      {
        Logger.DebugFormat("Processing File IQ with an object of type {0}.", infoQueryProcessor.GetType());
        infoQueryProcessor.Process();
        iq.Handled = true;
      }
    }

    /// <summary>
    /// Tries the payload type first. If that type matches none of the three request types, it falls
    /// back to checking the element class of the query's first child.
    /// </summary>
    private void OnContactQuery(IQ iq)
    {
      Logger.DebugFormat("Contact IQ Received: {0}.", iq.OuterXml);

      InfoQueryProcessor infoQueryProcessor = null;

      var type = Payload.GetPayloadType(iq);

      if (type == typeof(ResourceMappingRequest))
      {
	      infoQueryProcessor = new CollectionsInfoQueryProcessor(iq, _channel, _centralSignon, _uiDisplayHandler);
      }
      else if (type == typeof(ContactDeleteRequest))
      {
        infoQueryProcessor = new ContactDeleteInfoQueryProcessor(iq, _channel, _centralSignon, _uiDisplayHandler);
      }
      else if (type == typeof(ContactsCustomizationRequest))
      {
        infoQueryProcessor = new ContactCustomizationInfoQueryProcessor(iq, _channel, _centralSignon, _uiDisplayHandler);
      }
      else
      {
        // The as cast yields null when the first child is not an element, in which case neither
        // check matches and the query is left unhandled.
        var query = iq.Query.FirstChild as System.Xml.XmlElement;

        if (query is Contacts)
        {
          infoQueryProcessor = new ContactInfoQueryProcessor(iq, _channel, _centralSignon, _uiDisplayHandler);
        }
        else if (query is ContactUpload)
        {
          infoQueryProcessor = new ContactUploadInfoQueryProcessor(iq, _channel, _centralSignon, _uiDisplayHandler);
        }
      }

      if (infoQueryProcessor != null)
      {
        infoQueryProcessor.Process();
        iq.Handled = true;
      }
    }

    /// <summary>
    /// Else-if chain, so the first matching request type decides the processor. An unknown type
    /// leaves the query unhandled.
    /// </summary>
    private void OnFileQuery(IQ iq)
    {
      Logger.DebugFormat("File IQ Received: {0}.", iq.OuterXml);

      InfoQueryProcessor infoQueryProcessor = null;

      var type = Payload.GetPayloadType(iq);

      if (type == typeof(ResourceMappingRequest))
      {
        infoQueryProcessor = new CollectionsInfoQueryProcessor(iq, _channel, _centralSignon, _uiDisplayHandler);
      }
      else if (type == typeof(UploadValidationRequest))
      {
        infoQueryProcessor = new ValidateUploadIQ(iq, _channel, _centralSignon, _uiDisplayHandler);
      }
      else if (type == typeof(FolderTreeRequest))
      {
        infoQueryProcessor = new FolderStructureInfoQueryProcessor(iq, _channel, _centralSignon, _uiDisplayHandler);
      }
      else if (type == typeof(FolderMetaDataRequest))
      {
        infoQueryProcessor = new FoldersInfoQueryProcessor(iq, _channel, _centralSignon, _uiDisplayHandler);
      }
      else if (type == typeof(DeleteOrphanedFilesRequest))
      {
        infoQueryProcessor = new FileMonitorInfoQueryProcessor(iq, _channel, _centralSignon, _uiDisplayHandler);
      }
      else if (type == typeof(FileDeleteRequest))
      {
        infoQueryProcessor = new FileDeleteInfoQueryProcessor(iq, _channel, _centralSignon, _uiDisplayHandler);
      }
      else if (type == typeof(FileDownloadRequest))
      {
        infoQueryProcessor = new FileDownloadInfoQueryProcessor(iq, _channel, _centralSignon, _uiDisplayHandler);
      }
      else if (type == typeof(MattersRequest))
      {
        infoQueryProcessor = new MattersRequestInfoQueryProcessor(iq, _channel, _centralSignon, _uiDisplayHandler);
      }
      else if (type == typeof(FileOrFolderUploadRequest))
      {
        infoQueryProcessor = new FileOrFolderUploadInfoQueryProcessor(iq, _channel, _centralSignon, _uiDisplayHandler);
      }
      else if (type == typeof(FileUploadCancelRequest))
      {
        infoQueryProcessor = new FileUploadCancelInfoQueryProcessor(iq, _channel, _centralSignon, _uiDisplayHandler);
      }
        else if (type == typeof(FileRenameRequest))
        {
            infoQueryProcessor = new FileRenameInfoQueryProcessor(iq, _channel, _centralSignon, _uiDisplayHandler);
        }
        else if (type == typeof(TransferTokenRequest))
        {
            infoQueryProcessor = new GetTransferTokenInfoQueryProcessor(iq, _channel, _centralSignon, _uiDisplayHandler);
        }

        if (infoQueryProcessor != null)
      {
        Logger.InfoFormat("Processing File IQ with an object of type {0}.", infoQueryProcessor.GetType());
        infoQueryProcessor.Process();
        iq.Handled = true;
      }
    }

    /// <summary>
    /// Only provider metadata and feature requests are recognised in the sync namespace.
    /// </summary>
    private void OnSyncInfoQuery(IQ iq)
    {
      Logger.DebugFormat("Sync IQ Received: {0}.", iq.OuterXml);

      InfoQueryProcessor infoQueryProcessor = null;
      var type = Payload.GetPayloadType(iq);

      if (type == typeof(ProviderMetadataRequest))
      {
        infoQueryProcessor = new ProviderMetadataInfoQueryProcessor(iq, _channel, _centralSignon, _uiDisplayHandler);
      }
      else if (type == typeof(FeatureRequest))
      {
        infoQueryProcessor = new FeatureInfoQueryProcessor(iq, _channel, _centralSignon, _uiDisplayHandler);
      }

      if (infoQueryProcessor != null)
      {
        Logger.InfoFormat("Processing File IQ with an object of type {0}.", infoQueryProcessor.GetType());
        infoQueryProcessor.Process();
        iq.Handled = true;
      }
    }

    /// <summary>
    /// Any payload with a recognised type is marked handled up front, and the final else clears the
    /// flag again for types not listed below. A null payload type returns without touching the
    /// flag.
    /// </summary>
    private void OnNotificationQuery(IQ iq)
    {
      var type = Payload.GetPayloadType(iq);
      if (type != null)
      {
        iq.Handled = true;
      }
      else
      {
        return;
      }

      if (type == typeof(SignOnRequest))
      {
        // The persisted flag is cleared before connecting so that later automatic reconnects in
        // OnConnected and on network recovery are no longer suppressed.
        WriteUserHasSignedOffToConfig(false);
        Logger.InfoFormat("SignOnRequest: IsConnected: {0}.", _centralSignon.IsConnected);
        var result = _centralSignon.Connect();
        // The reply is sent from the callbacks after the connect attempt completes, on success and
        // on error alike. Its IsSignedOn value reflects the state at that moment.
        result.AddCallback(
          success =>
          {
            RespondToIqWithIsSignedOnResponse(iq);
            return success;
          },
          error =>
          {
            RespondToIqWithIsSignedOnResponse(iq);  // Send back failure.
            return error;
          });
      }
      else if (type == typeof(SignOffRequest))
      {
        // Sign-off work runs only when the user is not already signed off: persist the flag,
        // remove the environment's security section, then disconnect with the flag now true.
        if (!_userHasSignedOff)
        {
          WriteUserHasSignedOffToConfig(true);
          var environment = _centralSignon.CurrentEnvironment;
          // Exact, case-sensitive comparison: "PROD" or "HOTPROD" selects Live, while any other
          // value, including "prod", selects QA.
          var cosiEnv = environment.Equals("PROD") || environment.Equals("HOTPROD") ? OnePassEnvironment.Live : OnePassEnvironment.QA;
          CentralSignon.RemoveSecuritySectionFromUserConfig(cosiEnv);
          _centralSignon.Disconnect(_userHasSignedOff);
        }

        // A reply is sent even when the user was already signed off, so callers always receive the
        // current state.
        RespondToIqWithIsSignedOnResponse(iq);
      }
      else if (type == typeof(IsSignedOnRequest))
      {
        RespondToIqWithIsSignedOnResponse(iq);
      }
      else if (type == typeof(DisconnectedStateNotification))
      {
        // No reply is sent for this notification. It is only marked handled and forwarded to the
        // UI.
        _uiDisplayHandler.AnnounceDisconnectedState();
      }
      else if (type == typeof(ConnectRequest))
      {
        // Like SignOnRequest, but when already connected it replies at once without a new connect
        // attempt.
        WriteUserHasSignedOffToConfig(false);
        if (!_centralSignon.IsConnected)
        {
          var result = _centralSignon.Connect();
          result.AddCallback(
            success =>
            {
              RespondToIqWithIsSignedOnResponse(iq);
              return success;
            },
            error =>
            {
              RespondToIqWithIsSignedOnResponse(iq);  // Send back failure.
              return error;
            });
        }
        else
        {
          RespondToIqWithIsSignedOnResponse(iq);
        }
      }
      else if (type == typeof(DisconnectRequest))
      {
        // Unlike SignOffRequest, the persisted flag is left unchanged, so a later channel
        // reconnect or network recovery can sign on again automatically.
        _centralSignon.Disconnect(_userHasSignedOff);
        RespondToIqWithIsSignedOnResponse(iq);
      }
      else
      {
        iq.Handled = false;
      }
    }

    /// <summary>
    /// Uses the same independent-if pattern as the CalDav handler. The request types are distinct,
    /// so at most one processor is chosen.
    /// </summary>
    private void OnTimeDavQuery(IQ iq)
    {
      Logger.DebugFormat("TimeDavQuery received: {0}.", iq.OuterXml);

      InfoQueryProcessor infoQueryProcessor = null;

      var type = Payload.GetPayloadType(iq);

      if (type == typeof(ResourceMappingRequest))
      {
	      infoQueryProcessor = new CollectionsInfoQueryProcessor(iq, _channel, _centralSignon, _uiDisplayHandler);
      }

      if (type == typeof(ActivitiesGetRequest))
      {
        infoQueryProcessor = new ActivitiesInfoQueryProcessor(iq, _channel, _centralSignon, _uiDisplayHandler);
      }

      if (type == typeof(TimersGetRequest))
      {
        infoQueryProcessor = new TimersGetInfoQueryProcessor(iq, _channel, _centralSignon, _uiDisplayHandler);
      }

      if (type == typeof(TaskCodesRequest))
      {
        infoQueryProcessor = new TaskCodeInfoQueryProcessor(iq, _channel, _centralSignon, _uiDisplayHandler);
      }

      if (type == typeof(RateGetRequest))
      {
        infoQueryProcessor = new GetRateInfoQueryProcessor(iq, _channel, _centralSignon, _uiDisplayHandler);
      }

      if (type == typeof(CreateNewTimerRequest))
      {
        infoQueryProcessor = new CreateNewTimerInfoQueryProcessor(iq, _channel, _centralSignon, _uiDisplayHandler);
      }

      if (type == typeof(UpdateTimersRequest))
      {
        infoQueryProcessor = new UpdateTimersInfoQueryProcessor(iq, _channel, _centralSignon, _uiDisplayHandler);
      }

     if (type == typeof(DeleteTimerRequest))
      {
        infoQueryProcessor = new DeleteTimersInfoQueryProcessor(iq, _channel, _centralSignon, _uiDisplayHandler);
      }


      if (infoQueryProcessor != null)
      {
        Logger.InfoFormat("Processing TimeDav IQ with an object of type {0}.", infoQueryProcessor.GetType());
        infoQueryProcessor.Process();
        iq.Handled = true;
      }
    }

    private void RespondToIqWithIsSignedOnResponse(IQ iq)
    {
      var response = iq.GetResponse(iq.OwnerDocument);
      // Reported as signed on only when the network is available, a sign-on session exists and it
      // reports connected. For example, with the network down, IsSignedOn is false and UserProfile
      // is empty even if the session still claims to be connected.
      var isConnected = NetworkStatus.NetworkStatus.IsAvailable && _centralSignon != null && _centralSignon.IsConnected;
      Payload.Set<IsSignedOnResponse>(
        new IsSignedOnResponse
        {
          IsSignedOn = isConnected,
          UserHasSignedOff = _userHasSignedOff,
          UserProfile = isConnected ? _centralSignon.GetUserProfileName() : string.Empty
        },
        response);
      _channel.RespondToQuery(response);
    }

    private void RespondToIqWithIsEmptyResponse(IQ iq)
    {
      // Acknowledges a query with a bare result reply that carries no payload.
      var response = iq.GetResponse(iq.OwnerDocument);
      _channel.RespondToQuery(response);
    }

    private bool ReadUserHasSignedOffFromConfig()
    {
      var userHasSignedOff = false;
      var configFile = CentralSignon.GetUserConfigurationFile();
      // A missing config file, a missing key or an unparsable value all leave the result false.
      // "True" and "true" both parse, while "yes" stays false.
      var userHasSignedOffSetting = configFile != null ? configFile.AppSettings.Settings[UserHasSignedOffKey] : null;
      if (userHasSignedOffSetting != null)
      {
        bool.TryParse(userHasSignedOffSetting.Value, out userHasSignedOff);
      }

      return userHasSignedOff;
    }

    private void WriteUserHasSignedOffToConfig(bool userHasSignedOff)
    {
      // Writes only when the value changes, so repeated sign-on or connect requests do not rewrite
      // the file. The in-memory flag updates even when no config file is found.
      if (userHasSignedOff != _userHasSignedOff)
      {
        _userHasSignedOff = userHasSignedOff;
        var configFile = CentralSignon.GetUserConfigurationFile();
        if (configFile != null)
        {
          var userHasSignedOffSetting = configFile.AppSettings.Settings[UserHasSignedOffKey];
          if (userHasSignedOffSetting == null)
          {
            // Adds the key the first time and updates it afterwards, stored as "True" or "False".
            configFile.AppSettings.Settings.Add(UserHasSignedOffKey, userHasSignedOff.ToString());
          }
          else
          {
            configFile.AppSettings.Settings[UserHasSignedOffKey].Value = userHasSignedOff.ToString();
          }

          // Saves only modified entries, then refreshes appSettings so later reads through
          // ConfigurationManager see the new value.
          configFile.Save(ConfigurationSaveMode.Modified);
          ConfigurationManager.RefreshSection("appSettings");
        }
      }
    }

    #endregion Methods

    #region Properties

    /// <summary>
    /// Read-only view of the flag that sign-off, sign-on and connect requests change.
    /// </summary>
    public bool UserHasSignedOff { get { return _userHasSignedOff; } }

    private string User { get; set; }

    private string Password { get; set; }

    private string Resource { get; set; }

    private ILog Logger { get; set; }

    #endregion Properties

    #region Network event handlers

    /// <summary>
    /// Same teardown as Uninit. The channel is not reconnected afterwards.
    /// </summary>
    public void Shutdown()
    {
      Logger.Info("Shutting down.");
      Uninit();
    }

    /// <summary>
    /// Handles power events
    /// </summary>
    /// <param name="powerStatus"></param>
    /// <returns></returns>
    public bool OnPowerEvent(PowerBroadcastStatus powerStatus)
    {
      Logger.InfoFormat("OnPowerEvent called: powerStatus is {0}.", powerStatus);
      switch (powerStatus)
      {
        // This is called when system is asking if we approve or disapprove of a system suspend
        case PowerBroadcastStatus.QuerySuspend:
          {
            // We always return true so XMPP is disconnected in Suspend state, so no need for query suspend.
            return true;
          }
        // This is called when the system has transitioned into a suspend state
        case PowerBroadcastStatus.Suspend:
          {
            // Because Uninit nulls the channel, sign-on and UI handler, the second Uninit inside
            // ReinitializeConnection on resume skips those parts. The queue and folder creator are
            // stopped again regardless.
            Uninit();
            break;
          }
        // This is called almost immediately after WM_POWERBROADCAST then PBT_APMRESUMEAUTOMATIC is sent when the system is waking up, or resuming from suspend state. After the resume occurs (for instance on a battery a resume due to low power), a PBT_APMPOWERSTATUSCHANGE message will then be sent.
        case PowerBroadcastStatus.ResumeCritical:
        case PowerBroadcastStatus.ResumeSuspend:
        case PowerBroadcastStatus.ResumeAutomatic:
          {
            // Power notifications not listed here fall through to the final return without any
            // action.
            ReinitializeConnection();
            break;
          }
        case PowerBroadcastStatus.BatteryLow:
        case PowerBroadcastStatus.OemEvent:
        case PowerBroadcastStatus.PowerStatusChange:
        case PowerBroadcastStatus.QuerySuspendFailed:
          {
            break;
          }
      }

      return true;
    }

    /// <summary>
    /// The order matters: Uninit clears the channel so Init's null check builds a new one, and
    /// Connect needs that new channel.
    /// </summary>
    private void ReinitializeConnection()
    {
      Logger.Info("ReinitializeConnection Start.");
      Uninit();
      Init();
      Connect();
      Logger.Info("ReinitializeConnection End.");

    }

    /// <summary>
    /// Use this to start connecting to the channel.
    /// </summary>
    public void Connect()
    {
      Logger.Info("Connecting to channel.");
      // Requires Init to have created the channel. Connection progress arrives later through the
      // Configured, Connected and Disconnected events.
      _channel.StartConnectingToChannel();
    }

    #region Events on Channel curent Connection.

    private void OnConfigure(ElvoLixChannel client)
    {
      // Advertises one authority feature per namespace as the channel is configured. This happens
      // before Connected, so peers can discover what the agent handles.
      client.AddFeature("http://cyvavio.com/wsf/notification#authority");
      client.AddFeature("http://cyvavio.com/wsf/contacts#authority");
      client.AddFeature("http://cyvavio.com/wsf/files#authority");
      client.AddFeature("http://cyvavio.com/wsf/syncinfo#authority");
      client.AddFeature("http://cyvavio.com/wsf/calendars#authority");
      client.AddFeature("http://cyvavio.com/wsf/caldav#authority");
      client.AddFeature("http://cyvavio.com/wsf/timedav#authority");
    }

    /// <summary>
    /// Raised on every channel connection, but the sign-on session and its background workers are
    /// created only while the field is null. That means once per Init/Uninit cycle.
    /// </summary>
    private void OnConnected(ElvoLixChannel client)
    {
      Logger.Info("XMPP Channel Connected.");

      if (_centralSignon == null)
      {
        _centralSignon = new CentralSignon();
        SetCentralSignonEventHandlers(true);

        // The UI provider wraps the channel-bound UI handler, so sign-on prompts go through the
        // same UI connection.
        _centralSignon.UIProvider = new DefaultIUIProvider(_uiDisplayHandler);
        SetUiDisplayHandlerEventHandlers(true);

        // Each worker is started with the new session before its status events are subscribed. The
        // matching unsubscribe happens in Uninit.
        PersistentQueue.Start(_centralSignon, Logger);
        SetPersistentQueueEventHandlers(true);

        FolderTreeCreator.Start(_centralSignon, Logger);
        SetFolderTreeCreatorEventHandlers(true);
      }

      // Signs on automatically unless the user has explicitly signed off or the session is already
      // connected.
      if (!_userHasSignedOff && !_centralSignon.IsConnected)
      {
        var result = _centralSignon.Connect();
        result.AddErrorback(
          error =>
          {
            // Retries once unless the failure is a NoSignonDataException the user cancelled. For
            // example, a network error triggers a second Connect, but a cancelled credential
            // prompt does not. The retry has no errorback of its own, so a second failure is not
            // retried.
            var noSignonData = error.Exception.InnerException as NoSignonDataException;
            if (noSignonData == null || !noSignonData.UserCanceled)
            {
              _centralSignon.Connect();
            }

            return error;
          });
      }
    }
    #endregion

    #region Events on CentralSignon.

    /// <summary>
    /// Forwards each calendar change from the sign-on session to channel listeners as a
    /// notification message.
    /// </summary>
    private void OnCentralSignonCalendarUpdated(CalendarDataChange calendarDataChange)
    {
      Logger.InfoFormat("Calendar Data Update Sent: {0}, action: {1}.", calendarDataChange.FolderId, calendarDataChange.Action);

      var message = _channel.CreateNewMessage();
      CalendarDataChangedMessage.Attach(message, NotificationNamespace, calendarDataChange.FolderId, calendarDataChange.ItemIdentifiers, calendarDataChange.Action);
      _channel.BroadcastMessage(message);
    }

    private void OnCentralSignonConnectionChanged(ConnectionStatus status)
    {
      Logger.InfoFormat("CentralSignon (ADC) Connectivity: {0}.", status);

      // The profile name is fetched only when connected. Every other status broadcasts an empty
      // profile.
      var profileName = status == ConnectionStatus.Connected ? _centralSignon.GetUserProfileName() : string.Empty;

      if (status != _latestConnectionStatus)
      {
        // The queue is marked and the database reopened only when the status actually changes to
        // Connected or Disconnected. For example, Connected followed by another Connected skips
        // this but is still broadcast below.
        if (status == ConnectionStatus.Connected || status == ConnectionStatus.Disconnected)
        {
          PersistentQueue.UpdateItemsStatusOnDisconnect();
          PaDatabase.InitDb(profileName);
        }
      }

      // Recorded after the comparison, so the next event is compared against this one.
      _latestConnectionStatus = status;

      var message = _channel.CreateNewMessage();
      ConnectionMessage.Attach(message, status, profileName, NotificationNamespace);
      _channel.BroadcastMessage(message);
    }
    #endregion

    #region NerworkStatus

    /// <summary>
    /// Does nothing before the first channel connection creates the sign-on session. Loss of
    /// network forces a teardown, and recovery reconnects with the same single retry used in
    /// OnConnected.
    /// </summary>
    private void NetworkAvailabilityChangedEventHandler(object sender, NetworkStatusChangedArgs e)
    {
      Logger.InfoFormat("Network Availability: {0}.", e.IsAvailable);
      if (_centralSignon != null)
      {
        if (!e.IsAvailable)
        {
          _centralSignon.ForceTearDown();
        }
        else if (!_userHasSignedOff && !_centralSignon.IsConnected)
        {
          var result = _centralSignon.Connect();
          result.AddErrorback(
            error =>
            {
              var noSignonData = error.Exception.InnerException as NoSignonDataException;
              if (noSignonData == null || !noSignonData.UserCanceled)
              {
                _centralSignon.Connect();
              }

              return error;
            });
        }
      }
    }

    /// <summary>
    /// Forwards the update-required notice to channel listeners, subject to the channel being
    /// connected.
    /// </summary>
    private void NetworkStatusUpdateRequiredEventHandler(string messageTitle, string statusDescription, string updateUrl)
    {
      AnnounceUpdate(messageTitle, statusDescription, updateUrl);
    }

    private void NetworkStatusSpeedbumpNotifyEventHandler(string messageTitle, string statusDescription, string updateUrl)
    {
      AnnounceSpeedbump(messageTitle, statusDescription, updateUrl);
    }

    private void SessionCreatedNotifyHandler()
    {
      AnnounceSessionCreated();
    }
    #endregion NetworkAvailability

    /// <summary>
    /// Event when the channel is closed by error.
    /// </summary>
    /// <param name="client">ElvoLixChannel.</param>
    /// <param name="ex">Exception making Jabber client to be disconnected.</param>
    private void OnError(ElvoLixChannel client, Exception ex)
    {
      // Only logs. Reconnection is driven by the Disconnected event, not by errors.
      Logger.Error(string.Format("Channel error: {0}.", ex.Message), ex);
    }

    /// <summary>
    /// Event when the jabber client gets disconnected.
    /// </summary>
    private void OnDisconnect()
    {
      Logger.Info("XMPP Channel Disconnected.");
      // Every channel disconnect rebuilds the whole agent, including a new channel, sign-on
      // session and workers.
      ReinitializeConnection();
    }

    private void AnnounceUpdate(string messageTitle, string statusDescription, string updateUrl)
    {
      // Waits for the channel through EnsureChannelConnected with the value 30 and drops the
      // announcement if it cannot connect. The second check confirms the channel is connected
      // before sending.
      if ((_channel == null) || !_channel.EnsureChannelConnected(30))
      {
        return;
      }

      if (_channel != null && _channel.IsConnected)
      {
        var message = _channel.CreateNewMessage();
        UpdateMessage.Attach(message, messageTitle, statusDescription, updateUrl, NotificationNamespace);
        _channel.BroadcastMessage(message);
      }
    }

    private void AnnounceSpeedbump(string messageTitle, string statusDescription, string updateUrl)
    {
      // Same wait-then-send pattern as AnnounceUpdate, with a speedbump message instead.
      if ((_channel == null) || !_channel.EnsureChannelConnected(30))
      {
        return;
      }

      if (_channel != null && _channel.IsConnected)
      {
        var message = _channel.CreateNewMessage();
        SpeedbumpMessage.Attach(message, messageTitle, statusDescription, updateUrl, NotificationNamespace);
        _channel.BroadcastMessage(message);
      }
    }

    private void AnnounceSessionCreated()
    {
      // Does not wait for the channel. The notice is dropped when the channel is absent or not
      // connected.
      if (_channel != null && _channel.IsConnected)
      {
        var message = _channel.CreateNewMessage();
        SessionCreatedMessage.Attach(message, NotificationNamespace);
        _channel.BroadcastMessage(message);
      }
    }

    /// <summary>
    /// The set and unset branches must stay symmetric so Uninit removes exactly what Init added.
    /// The null guard makes the call a no-op when there is no channel.
    /// </summary>
    private void SetChannelEventHandler(bool set)
    {
      if (_channel == null)
      {
        return;
      }

      if (set)
      {
        _channel.Connected += OnConnected;
        _channel.ErrorRaised += OnError;
        _channel.Configured += OnConfigure;
        _channel.Disconnected += OnDisconnect;
        _channel.IQReceived += OnIQ;
        _channel.Messaging += OnMessage;
      }
      else
      {
        _channel.Connected -= OnConnected;
        _channel.ErrorRaised -= OnError;
        _channel.Configured -= OnConfigure;
        _channel.Disconnected -= OnDisconnect;
        _channel.IQReceived -= OnIQ;
        _channel.Messaging -= OnMessage;
      }
    }

    /// <summary>
    /// Subscribed in OnConnected when the session is created, and removed in Uninit before the
    /// session is disconnected.
    /// </summary>
    private void SetCentralSignonEventHandlers(bool set)
    {
      if (_centralSignon == null)
      {
        return;
      }

      if (set)
      {
        _centralSignon.OnConnectionChanged += OnCentralSignonConnectionChanged;
        _centralSignon.OnCalendarUpdated += OnCentralSignonCalendarUpdated;
      }
      else
      {
        _centralSignon.OnConnectionChanged -= OnCentralSignonConnectionChanged;
        _centralSignon.OnCalendarUpdated -= OnCentralSignonCalendarUpdated;
      }
    }

    /// <summary>
    /// Subscribed in OnConnected, and removed in Uninit just before the UI handler is disposed.
    /// </summary>
    private void SetUiDisplayHandlerEventHandlers(bool set)
    {
      if (_uiDisplayHandler == null)
      {
        return;
      }

      if (set)
      {
        _uiDisplayHandler.OnHandlerAvailable += OnHandlerAvailable;
        _uiDisplayHandler.OnHandlerUnavailable += OnHandlerUnavailable;
      }
      else
      {
        _uiDisplayHandler.OnHandlerAvailable -= OnHandlerAvailable;
        _uiDisplayHandler.OnHandlerUnavailable -= OnHandlerUnavailable;
      }
    }

    /// <summary>
    /// These are static events with no null guard. Each true call must be matched by a false call,
    /// or folder status would be broadcast once per extra subscription.
    /// </summary>
    private void SetFolderTreeCreatorEventHandlers(bool set)
    {
      if (set)
      {
        FolderTreeCreator.FolderCreationStatusChanged += OnFolderStatusChanged;
        ValidateUploadProcessor.FolderCreationStatusChanged += OnFolderStatusChanged;
      }
      else
      {
        FolderTreeCreator.FolderCreationStatusChanged -= OnFolderStatusChanged;
        ValidateUploadProcessor.FolderCreationStatusChanged -= OnFolderStatusChanged;
      }
    }

    /// <summary>
    /// Both the queue and the upload validator report file status through the same handler. This
    /// pair must stay balanced in the same way as the folder events.
    /// </summary>
    private void SetPersistentQueueEventHandlers(bool set)
    {
      if (set)
      {
        PersistentQueue.FileUploadStatusChanged += OnFileUploadStatusChanged;
        ValidateUploadProcessor.FileUploadStatusChanged += OnFileUploadStatusChanged;
      }
      else
      {
        PersistentQueue.FileUploadStatusChanged -= OnFileUploadStatusChanged;
        ValidateUploadProcessor.FileUploadStatusChanged -= OnFileUploadStatusChanged;
      }
    }

    /// <summary>
    /// Subscribed in Init and removed in Uninit, which keeps exactly one set of network handlers
    /// across reinitializations.
    /// </summary>
    private void SetNetworkStatusEventHandlers(bool set)
    {
      if (set)
      {
        UpdateNotifier.UpdateRequired += NetworkStatusUpdateRequiredEventHandler;
        SpeedbumpNotifier.NotifySpeedbump += NetworkStatusSpeedbumpNotifyEventHandler;
        NetworkStatus.NetworkStatus.AvailabilityChanged += NetworkAvailabilityChangedEventHandler;
      }
      else
      {
        UpdateNotifier.UpdateRequired -= NetworkStatusUpdateRequiredEventHandler;
        SpeedbumpNotifier.NotifySpeedbump -= NetworkStatusSpeedbumpNotifyEventHandler;
        NetworkStatus.NetworkStatus.AvailabilityChanged -= NetworkAvailabilityChangedEventHandler;
      }
    }

    /// <summary>
    /// The session-created notice is forwarded through AnnounceSessionCreated, which sends only
    /// while the channel is connected.
    /// </summary>
    private void SetSessionEventHandler(bool set)
    {
      if (set)
      {
        SessionCreatedNotifier.OnSessionCreated += SessionCreatedNotifyHandler;
      }
      else
      {
        SessionCreatedNotifier.OnSessionCreated -= SessionCreatedNotifyHandler;
      }
    }
    #endregion Network event handlers
  }
}
