/*
 * Wraps another IADCResourceProvider and forwards most calls to it unchanged. It ties the inner
 * provider's connection state to a FileSystemMonitor that is built around this wrapper. When the
 * inner provider reports a connection, the monitor is started, and a sync task runs once the start
 * succeeds; when the connection drops, the monitor is stopped. The wrapper's own connection events
 * report the combined state of the inner provider and the monitor. File uploads, downloads,
 * renames and deletes add local work: recording FileHistory events, skipping downloads that are
 * not needed, and deleting or lock-checking local copies.
 */
namespace CyvaVio.Desktop.Agent.ADC
{
  using System;
  using System.Collections.Generic;
  using System.Configuration;

  using MellaLor.JabberAgentService.ADC;
  using MellaLor.Utilities.ElvoLix.Contacts;
  using MellaLor.Utilities;
  using MellaLor.Utilities.ElvoLix.Files;
  using MellaLor.Utilities.ElvoLix.TimeAndBilling;
  using MellaLor.Utilities.Services;
  using CyvaVio.Desktop.Agent.ADC.Cache;
  using CyvaVio.Desktop.Agent.Monitoring;
  using CyvaVio.Desktop.Agent.OnePass;
  using MellaLor.Utilities.ElvoLix.Resources;
  using MellaLor.Utilities.ElvoLix.Calendar;
  using MellaLor.Utilities.ElvoLix.FeaturesArea;
  using CyvaVio.Desktop.Agent.InfoQuery;

  class ADCResourceFileMonitor : IADCResourceProvider
  {
    #region Fields

    private readonly IADCResourceProvider _provider;
    private readonly FileSystemMonitor _monitor;

    /// <summary>
    /// Holds the value from the most recent Disconnect call and stays false until Disconnect is
    /// first called. Both Disconnect and the connection-change handler pass it to the monitor's
    /// Stop.
    /// </summary>
    private bool _userHasSignedOff;

    #endregion

    #region Constructors

    /// <summary>
    /// Initializes a new instance of the <see cref="ADCResourceFileMonitor"/> class.
    /// Constructed around an instance of an <see cref="IADCResourceProvider"/> that can carry out ADC requests.
    /// </summary>
    /// <param name="provider">An <see cref="IADCResourceProvider"/> for file monitoring to be performed on.</param>
    public ADCResourceFileMonitor(IADCResourceProvider provider)
    {
      _provider = provider;
      // Every connection change of the inner provider is routed through
      // ProviderOnConnectionChanged before it is re-raised to this wrapper's own listeners.
      _provider.OnConnectionChanged += this.ProviderOnConnectionChanged;

      // The monitor is handed this wrapper rather than the inner provider, so any provider calls
      // it makes go through the extra steps below.
      _monitor = new FileSystemMonitor(this);
    }

    #endregion

    #region Methods

    /// <summary>
    /// Wrap OnConnectionChanged.
    /// </summary>
    /// <param name="connectionStatus">The connection status.</param>
    /// <param name="provider">The provider.</param>
    private void ProviderOnConnectionChanged(bool connectionStatus, IADCResourceProvider provider)
    {
      // There are three cases: connected with the monitor idle starts it; disconnected with the
      // monitor running stops it; anything else only re-raises the event. In every case listeners
      // receive IsConnected, which combines both states.
      if (connectionStatus && !_monitor.IsRunning)
      {
        // AddBoth raises the event whether the start succeeded or failed, and only after it
        // completes, so IsConnected already reflects the monitor. The sync task runs only when the
        // start result is true. Returning result keeps the deferred chain going.
        _monitor.Start().AddBoth(result =>
          {
            this.FireOnConnectionChanged();
            if (result.Data)
            {
              _monitor.RunSyncTask();
            }

            return result;
          });
      }
      else if (!connectionStatus && _monitor.IsRunning)
      {
        _monitor.Stop(_userHasSignedOff);
        this.FireOnConnectionChanged();
      }
      else
      {
        this.FireOnConnectionChanged();
      }
    }

    public bool WillProvideResource(string resource)
    {
      return _provider.WillProvideResource(resource);
    }

    public bool WillProvideProductResource(PaProductFamily productFamily)
    {
      return _provider.WillProvideProductResource(productFamily);
    }

    #endregion

    #region IADCResourceProvider Members

    /// <summary>
    /// True only when the inner provider is connected and the monitor is running. For example, it
    /// is still false while the monitor's Start is pending.
    /// </summary>
    public bool IsConnected { get { return _provider.IsConnected && _monitor.IsRunning; } }

    public string Name { get { return _provider.Name; } set { _provider.Name = value; } }

    public string ClientGuid { get { return _provider.ClientGuid; } }

    public PaProductFamily ProductFamily { get { return _provider.ProductFamily; } }

    public List<ADCCollection> CurrentCollections { get { return _provider.CurrentCollections; } }

    public int RegistrationType { get { return _provider.RegistrationType; } set { this._provider.RegistrationType = value; } }

    public event ConnectionChanged OnConnectionChanged;

    public void FireOnConnectionChanged()
    {
      if (this.OnConnectionChanged != null)
      {
        // The sender passed is this wrapper, not the inner provider, so listeners see the combined
        // IsConnected value.
        this.OnConnectionChanged(this.IsConnected, this);
      }
    }

    /// <summary>
    /// Disconnects this instance.
    /// </summary>
    /// <param name="userHasSignedOff">The user has signed off.</param>
    public void Disconnect(bool? userHasSignedOff)
    {
      // A null value counts as false. The flag is set before the inner Disconnect runs, so a Stop
      // triggered through ProviderOnConnectionChanged during that call already uses it.
      _userHasSignedOff = userHasSignedOff.GetValueOrDefault();
      _provider.Disconnect(userHasSignedOff);

      // If the handler already stopped the monitor during the inner Disconnect, this check keeps
      // Stop from running a second time.
      if (_monitor.IsRunning)
      {
        _monitor.Stop(_userHasSignedOff);
      }
    }

    /// <summary>
    /// Only the inner provider connects here. The monitor is started later, when the resulting
    /// connection event reaches ProviderOnConnectionChanged.
    /// </summary>
    public Deferred<bool> Connect(IAccessTokenProvider tokenProvider)
    {
      return _provider.Connect(tokenProvider);
    }

    public Deferred<bool> MoveFile(
      string sourceHttpPath,
      string destinationHttpPath,
      DuplicacteFileOption duplicateOption,
      KeepAnnotationsType keepAnnotations,
      bool noPathMappingNeeded = false,
      string destinationURlPath = "",
      string sourceURL = "",
      string newFileName = "")
    {
      return _provider.MoveFile(sourceHttpPath, destinationHttpPath, duplicateOption, keepAnnotations, noPathMappingNeeded, destinationURlPath, sourceURL, newFileName);
    }

    public Deferred<bool> CopyFile(
      string sourceHttpPath,
      string destinationHttpPath,
      DuplicacteFileOption duplicateOption,
      KeepAnnotationsType keepAnnotations,
      bool noPathMappingNeeded = false,
      string destinationURlPath = "",
      string sourceURL = "",
      string newFileName = "")
    {
      return _provider.CopyFile(sourceHttpPath, destinationHttpPath, duplicateOption, keepAnnotations, noPathMappingNeeded, destinationURlPath, sourceURL, newFileName);
    }

    public Deferred<bool> UploadFile(string localPath,
      string sourcePath,
      string destinationPath,
      string unreadMsg,
      DateTime creationDate,
      DateTime lastModifiedDate,
      DuplicacteFileOption duplicateOption,
      bool noPathMappingNeeded = false,
      string destinationURlPath = "")
    {
      var result = _provider.UploadFile(localPath, sourcePath, destinationPath, unreadMsg, creationDate, lastModifiedDate, duplicateOption, noPathMappingNeeded, destinationURlPath);

      // This callback runs on the success path only. History is saved only when the upload
      // returned true. An exception while saving is logged and swallowed, so the caller still gets
      // the upload result.
      result.AddCallback(r =>
        {
          try
          {
            if (r.Data)
            {
              FileHistory.SaveFileEvent(localPath, DateTime.Now, FileHistoryType.Uploaded, lastModifiedDate);
            }
          }
          catch (Exception ex)
          {
            MellaLor.Utilities.Context.Current.Logger.ErrorFormat("Can't upload file: {0}, error: {1}", localPath, ex.Message);
          }

          return r;
        });

      return result;
    }

    public Deferred<MellaLor.JabberAgentService.ADC.ResourceSet> CreateFolder(Files.FolderCreateItem item)
    {
      return _provider.CreateFolder(item);
    }

    public Deferred<FileDownloadResponse> DownloadFile(FileDownloadRequest fileDownloadRequest)
    {
      // With meta null, the up-to-date check below needs a metadata request, and that happens only
      // when the local file is larger than the configured threshold.
      return this.DownloadFile(fileDownloadRequest, null);
    }

    public Deferred<FileDownloadResponse> DownloadFile(FileDownloadRequest fileDownloadRequest, AdcFile meta)
    {
      // Evaluates the local destination path before anything is sent to the inner provider.
      var evaluationResult = _monitor.EvaluateFile(fileDownloadRequest.Destination);

      // FileAction is a flag set. If MarkedForUpload is among its flags, the download is skipped
      // and an already-resolved false response is returned, so a local copy waiting to upload is
      // not overwritten.
      if ((evaluationResult.FileAction & FileSystemMonitor.EvaluationResult.EvaluationAction.MarkedForUpload) == FileSystemMonitor.EvaluationResult.EvaluationAction.MarkedForUpload)
      {
        var deferredResult = new Deferred<FileDownloadResponse>();
        deferredResult.DoCallbacks(new FileDownloadResponse(false));
        return deferredResult;
      }

      // The up-to-date check applies only to an existing, non-stub local file, and only if
      // metadata was supplied or the file exceeds MaxFileSizeToIgnoreMetadataRequest. With a limit
      // of 1000, a 500-byte file and no meta, the code goes straight to the download. The setting
      // is parsed on each call where meta is null.
      if (evaluationResult.FileExists &&
          !evaluationResult.IsStubFile &&
          (meta != null || evaluationResult.FileSize > long.Parse(ConfigurationManager.AppSettings["MaxFileSizeToIgnoreMetadataRequest"])))
      {
        // Supplied metadata is used as is. Otherwise it is requested through this wrapper for the
        // source path.
        meta = meta ?? FolderInfoRequestProcessor.GetFileMetadata(fileDownloadRequest.Source, this);

        // An exact match between the local write time and the server's LastModifiedTime returns a
        // resolved success carrying that time. No download takes place and no history is recorded.
        if (evaluationResult.LastFileWriteTime == meta.LastModifiedTime)
        {
          MellaLor.Utilities.Context.Current.Logger.InfoFormat("Download file is up-to-date: {0}.", fileDownloadRequest.Destination);
          var deferredResult = new Deferred<FileDownloadResponse>();
          deferredResult.DoCallbacks(new FileDownloadResponse(true, meta.LastModifiedTime));
          return deferredResult;
        }
      }

      // The Downloading event is recorded before the request starts, so an interrupted download
      // leaves that entry behind.
      FileHistory.SaveFileEvent(fileDownloadRequest.Destination, DateTime.Now, FileHistoryType.Downloading);

      var result = _provider.DownloadFile(fileDownloadRequest);

      // The success callback logs the outcome and records Downloaded with the server's modified
      // date. The error callback logs the inner exception and records FailedDownload. Both return
      // r so later callbacks see the same result.
      result.AddCallback(r =>
        {
          MellaLor.Utilities.Context.Current.Logger.InfoFormat("Download file complete ({0}): {1}.", r.Data.IsSuccess, fileDownloadRequest.Destination);
          FileHistory.SaveFileEvent(fileDownloadRequest.Destination, DateTime.Now, FileHistoryType.Downloaded, r.Data.LastModifiedDate);

          return r;
        },
        r =>
        {
          MellaLor.Utilities.Context.Current.Logger.Error(String.Format("Failed to download file: {0}.", fileDownloadRequest.Destination), r.Exception.InnerException);

          FileHistory.SaveFileEvent(fileDownloadRequest.Destination, DateTime.Now, FileHistoryType.FailedDownload);

          return r;
        });

      return result;
    }

    public Deferred<ContactList> GetContacts(ContactsGetRequest request)
    {
      return _provider.GetContacts(request);
    }

    public Deferred<VCFData> DownloadContact(string path)
    {
      return _provider.DownloadContact(path);
    }

    public Deferred<bool> UploadContact(ContactSendRequest request)
    {
      return _provider.UploadContact(request);
    }

    public Deferred<bool> DeleteContact(string destinationHttpPath)
    {
      return _provider.DeleteContact(destinationHttpPath);
    }

    public Deferred<ContactsCustomizationResponse> GetContactsCustomization(string path)
    {
      return _provider.GetContactsCustomization(path);
    }

    public Deferred<MellaLor.Utilities.ElvoLix.TimeAndBilling.ActivitiesGetResponse> GetActivities(string path)
    {
      return _provider.GetActivities(path);
    }

    public Deferred<TimersGetResponse> GetAllTimers(string path)
    {
      return _provider.GetAllTimers(path);
    }

    public Deferred<bool> ValidateFileUpload(
      string filename,
      string sourceFile,
      long filesize,
      FileAction fileAction,
      DuplicacteFileOption duplicateOption,
      KeepAnnotationsType keepAnnotations,
      bool NoPathMapping = false,
      string DestinationUrlPath = "",
      string sourceUrl = "",
      string newName = "")
    {
      return this._provider.ValidateFileUpload(filename, sourceFile, filesize, fileAction, duplicateOption, keepAnnotations, NoPathMapping, DestinationUrlPath, sourceUrl, newName);
    }

    public Deferred<FileRenameResponse> RenameFile(FileRenameRequest request)
    {
      try
      {
        // The local file is deleted before the server rename is requested. A blank path skips the
        // deletion. If the deletion throws, the rename is never sent and the exception comes back
        // as an errback.
        if (!String.IsNullOrWhiteSpace(request.FileSystemPath))
        {
          System.IO.File.Delete(request.FileSystemPath);
        }
      }
      catch (Exception ex)
      {
        var result = new Deferred<FileRenameResponse>();
        result.DoErrbacks(ex);
        return result;
      }

      return _provider.RenameFile(request);
    }

    public Deferred<bool> DeleteFile(FilePaths paths)
    {
      var result = new Deferred<bool>();

      try
      {
        // Opening with FileShare.None works as a lock probe: if another process holds the file,
        // the open throws and the server delete is not attempted.
        if (!String.IsNullOrWhiteSpace(paths.FileSystemPath))
        {
          using (System.IO.File.Open(paths.FileSystemPath, System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.None))
          {
          }
        }
      }
      catch (System.IO.FileNotFoundException)
      {
      }
      catch (Exception ex)
      {
        result.DoErrbacks(ex);
        return result;
      }

      // The local deferred is replaced by the inner provider's. The local file and its monitor
      // history are removed only in its success callback.
      result = _provider.DeleteFile(paths);
      result.AddCallback(r =>
        {
          if (!String.IsNullOrWhiteSpace(paths.FileSystemPath))
          {
            // This deletion happens only after the server has deleted the resource. File.Delete
            // does not throw when the file is already gone.
            System.IO.File.Delete(paths.FileSystemPath);
          }

          // History is removed by resource path, not by local file-system path.
          _monitor.DeleteHistory(paths.ResourcePath);

          return r;
        });

      return result;
    }

    public Deferred<bool> DeleteOrphanedFile(FilePaths request)
    {
      // Handled entirely by the monitor and never sent to the inner provider. The returned
      // deferred is already resolved as true, whatever the monitor did.
      _monitor.DeleteOrphanedFile(request.FileSystemPath);
      Deferred<bool> returnValue = new Deferred<bool>();
      returnValue.DoCallbacks(true);
      return returnValue;
    }

    public Deferred<ADCCollection[]> GetCollections(ADCCollection.ADCCollectionType type)
    {
      return _provider.GetCollections(type);
    }

    public Deferred<MattersResponse> GetMatters(MattersRequest request)
    {
      return _provider.GetMatters(request);
    }

    public Deferred<TaskCodesResponse> GetTaskCodes(TaskCodesRequest request)
    {
      return _provider.GetTaskCodes(request);
    }

    public Deferred<DeleteTimerResponse> DeleteTimer(DeleteTimerRequest request)
    {
      return _provider.DeleteTimer(request);
    }

    public Deferred<RateGetResponse> GetRate(RateGetRequest request)
    {
      return _provider.GetRate(request);
    }

    public Deferred<CreateNewTimerResponse> CreateNewTimer(CreateNewTimerRequest request)
    {
      return _provider.CreateNewTimer(request);
    }

    public Deferred<UpdateTimersResponse> UpdateTimers(UpdateTimersRequest request)
    {
      return _provider.UpdateTimers(request);
    }

    public Deferred<MattersResponse> GetRecentMatters(RecentMattersRequest request)
    {
      return _provider.GetRecentMatters(request);
    }

    public Deferred<FileTypesResponse> GetFileTypes(FileTypesRequest request)
    {
      return _provider.GetFileTypes(request);
    }

    public Deferred<MellaLor.JabberAgentService.ADC.ResourceSet> GetFolderMetaData(FolderMetaDataRequest request)
    {
      return _provider.GetFolderMetaData(request);
    }

    public Deferred<ResourceTree> GetFolderStructure(FolderTreeRequest request)
    {
      return _provider.GetFolderStructure(request);
    }

    public Deferred<CalDavSendResponse> UploadCalDavItem(CalDavSendRequest request)
    {
      return _provider.UploadCalDavItem(request);
    }

    public Deferred<bool> DeleteCalDavItem(CalDavFilePaths request)
    {
      return _provider.DeleteCalDavItem(request);
    }
    
    public Deferred<CalDavGetResponse> GetCalendarItems(CalDavGetRequest request)
    {
      return _provider.GetCalendarItems(request);
    }
    
    public Deferred<CalDavDownloadAttachmentResponse> DownloadCalendarAttachment(CalDavDownloadAttachmentRequest request)
    {
      return _provider.DownloadCalendarAttachment(request);
    }

    public ProviderMetadata GetCalDavProviderMetadata()
    {
      return _provider.GetCalDavProviderMetadata();
    }

    public ProviderMetadata GetCalendarEventsProviderMetadata()
    {
      return _provider.GetCalendarEventsProviderMetadata();
    }

    public Features GetFeatureInfo()
    {
      return _provider.GetFeatureInfo();
    }

    public Deferred<CategoriesDavResponse> GetCategories(CategoriesDavRequest request)
    {
      return _provider.GetCategories(request);
    }

    public Deferred<CalDavEventsByDateResponse> GetCalendarEventsByDate(CalDavEventsByDateRequest request)
    {
      return _provider.GetCalendarEventsByDate(request);
    }

    public Deferred<CalDavEventsDeltaResponse> GetCalendarEventsDelta(CalDavEventsDeltaRequest request)
    {
      return _provider.GetCalendarEventsDelta(request);
    }

    #endregion
  }
}
