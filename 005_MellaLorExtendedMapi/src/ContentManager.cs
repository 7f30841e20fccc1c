/*
 * Wraps a content manager service for one product family, giving the MAPI layer calendar fetch,
 * upload and delete calls plus metadata, categories, file types and attachment downloads. Calendar
 * calls need the resource mapper's UID. The mapper is looked up only when the service reports a
 * SecurityTokenFound connection, so those calls fail or return null until then. Connection and
 * calendar-change events from the service are forwarded to this class's own events; connection
 * events other than a disconnect are raised only after the mapper lookup ends. Errors are logged
 * through ProductConnection.Logger and then rethrown, reported through a callback or shown in a
 * message box.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using Ical.Net.Collections;
using MellaLor.Utilities;
using MellaLor.Utilities.ElvoLix.Calendar;
using MellaLor.Utilities.ElvoLix.Notifications;
using MellaLor.Utilities.ElvoLix.ResourceMapping;
using MellaLor.Utilities.ElvoLix.Resources;
using MellaLor.Utilities.Services;
using MellaLor.Utilities.UI;


namespace MellaLor.ExtendedMapi {
  public class ContentManager {
    private readonly PaProductFamily _productFamily;
    private readonly IContentManagerService _contentManagerService;
    /// <summary>
    /// Null until the first SecurityTokenFound connection event. It is written from a background
    /// task and read by the calendar methods.
    /// </summary>
    private ResourceMapper _mapper;


    #region Constructor & Event Handlers

    /// <summary>
    /// Because the subscriptions are made here, service events raised from then on reach this
    /// instance.
    /// </summary>
    public ContentManager(PaProductFamily productFamily) {
      _productFamily = productFamily;
      _contentManagerService = new ContentManagerService(
        "READ_TOKEN_PLACEHOLDER",
        "WRITE_TOKEN_PLACEHOLDER", 
        "MAPI_");

      _contentManagerService.ConnectionChanged += contentManagerService_OnConnectionChanged;
      _contentManagerService.CalendarDataChanged += OnCalendarDataChangedNotification;
    }
 

    public event CalendarDataChangedEventHandler OnCalendarDataChanged;

    public bool IsConnected {
      get {
        if (_contentManagerService == null)
          return false;

        return _contentManagerService.IsConnected;
      }
    }

    /// <summary>
    /// Forwards the change with the same payload; if nothing is subscribed, the change is dropped.
    /// </summary>
    public void OnCalendarDataChangedNotification(CalendarDataChange calendarDataChange) {
      if (OnCalendarDataChanged != null)
        OnCalendarDataChanged(calendarDataChange);
    }

    #endregion

    #region Get Calendar Items From Server

    /// <summary>
    /// Errors, including a missing mapper, are logged and reported by invoking the callback with
    /// null, so the callback also runs when nothing was fetched.
    /// </summary>
    public void GetCalendarItemsFromServer(bool namedPipe, string folderClientId,
                                           IEnumerable<string> identifiers,
                                           CalendarDataCallback callback) {
      try {
        if (_mapper == null)
          throw new PracticeSuiteConnectionException("No Provider Found");

        _contentManagerService.GetCalendarItems(_mapper.UID, namedPipe, folderClientId, identifiers, callback);
      } catch (Exception ex) {
        ProductConnection.Logger.Error("Exception in GetCalendarItems from Server.", ex);
        callback(null);
      }
    }

    /// <summary>
    /// Unlike the callback overload, this one logs failures and rethrows them. A null result from
    /// the service becomes an ApplicationException carrying the user-facing message.
    /// </summary>
    public object GetCalendarItemsFromServer(bool namedPipe, string folderClientId, IEnumerable<string> identifiers) {
      try {
        if (_mapper == null)
          throw new PracticeSuiteConnectionException("No Provider Found");

        var mrfCalendarItems = _contentManagerService.GetCalendarItems(_mapper.UID, namedPipe, folderClientId, identifiers);
        ProductConnection.Logger.Info("Got response for calendarItems.");
        if (mrfCalendarItems == null)
          throw new ApplicationException(UserMessages.CalendarGetError());
        ProductConnection.Logger.Info("Returning response for calendarItems.");
        return mrfCalendarItems;
      } catch (Exception ex) {
        ProductConnection.Logger.Error("Exception in GetCalendarItems from Server.", ex);
        throw;
      }
    }

    #endregion

    #region Send Calendar To Server

    /// <summary>
    /// Outcomes: with no mapper it returns null silently. A 403 ServiceRequestException returns a
    /// CalDavSendResponse with code 403 and shows no UI. Any other error, including a null
    /// response, shows a message box and returns null.
    /// </summary>
    public object SendCalendarToServer(string calendarContent, bool namedPipe, string folderClientId, string matterId) {
      try {
        if (_mapper == null)
          return null;

        CalDavSendResponse response = _contentManagerService.SendCalDavItem(_mapper.UID, calendarContent, namedPipe,
                                                                            folderClientId, matterId);
        if (response == null)
          throw new ApplicationException(UserMessages.CalendarUploadError());
        return response;

      } catch (Exception ex) {
        if (ex is ServiceRequestException && (ex as ServiceRequestException).Code == 403)
          return new CalDavSendResponse("", "", 403);

        ShowMessageToUser(ex.Message);
      }

      return null;
    }
    #endregion

    /// <summary>
    /// Reads _mapper.UID directly, so it must only be called once a mapper has been resolved.
    /// </summary>
    public CalDavDeleteResponse DeleteCalendarItems(string calendarItem, string folderClientId) {
      MultiLinkedList<CalDavFilePaths> calDeletePaths =
        new MultiLinkedList<CalDavFilePaths> {
          new CalDavFilePaths(_mapper.UID, calendarItem) { ClientId = folderClientId }
        };

      return _contentManagerService.DeleteCalDavItems(calDeletePaths);
    }


    public FileTypesList GetSupportedFileTypes(string folderClientId) {
      return _contentManagerService.GetSupportedFileTypes(_productFamily, folderClientId);
    }

    public void ShowMessageToUser(string message) {
      // Keeps only the text after the first colon. For example, "Upload failed: quota exceeded" is
      // shown as " quota exceeded" with its leading space; a message with no colon is shown
      // unchanged.
      int index = message.IndexOf(':');
      if (index != -1) {
        int startIndex = index + 1;
        int length = message.Length;
        message = message.Substring(startIndex, length - startIndex);
      }

      PaMessageBox.ShowError(message, "Error", MessageBoxButtons.OK);
    }


    #region Event Handler

    public event ConnectionChangedEventHandler OnConnectionChanged;

    private void contentManagerService_OnConnectionChanged(ConnectionStatus connectionStatus) {
      // Disconnected is raised at once on the caller's thread; if nothing is subscribed, it is
      // ignored.
      if (connectionStatus == ConnectionStatus.Disconnected && OnConnectionChanged != null)
        OnConnectionChanged(connectionStatus);
      else if (connectionStatus != ConnectionStatus.Disconnected)
      {
        // The lookup runs on a background task and the event is raised in its continuation.
        // Subscribers therefore run on a pool thread and find the mapper already set, and the
        // continuation runs even if the lookup throws.
        Task.Factory.StartNew(() =>
        {
          // The mapper is resolved only once, so later events keep the first match; FirstOrDefault
          // leaves it null when no mapper matches the product family.
          if (_mapper == null && connectionStatus == ConnectionStatus.SecurityTokenFound) {
            _mapper =
              _contentManagerService.CalDavResourceMappers.FirstOrDefault(m => m.ProductFamily == _productFamily);
          }
        })
          .ContinueWith(a =>
          {
            if (OnConnectionChanged != null)
              OnConnectionChanged(connectionStatus);
          });
      }
    }

    public delegate void ConnectionChangedEventHandler(ConnectionStatus connectionStatus);

    public object DownloadAttachment(string url, bool namedPipe, string folderClientId) {
      // Keyed by product family rather than by the mapper, so it works before the mapper lookup
      // has run.
      var result = _contentManagerService.DownloadCalendarAttachment(_productFamily, url, namedPipe, folderClientId);
      return result;
    }

    #endregion


    /// <summary>
    /// The default wait of 10 seconds is passed straight to the service.
    /// </summary>
    public ProviderMetadata GetProviderMetadata(int secondsToWaitIfNoAuthority = 10) {
      return _contentManagerService.GetProviderMetadata(_productFamily, secondsToWaitIfNoAuthority);
    }

    public CategoriesDavList GetCalCategories() {
      return _contentManagerService.GetCategories(_productFamily);
    }

    /// <summary>
    /// Same contract as the synchronous item fetch: a missing mapper or a null response throws.
    /// Timeouts are logged as warnings and other errors as errors, and both are rethrown.
    /// </summary>
    internal IEnumerable<string> GetCalenderItemIdentifiers(string folderClientId) {
      try {
        if (_mapper == null)
          throw new PracticeSuiteConnectionException("No Provider Found");

        var response  = _contentManagerService.GetCalendarIemIdentifiers(_mapper.UID, folderClientId);
        ProductConnection.Logger.Info("Got response for calendarItems.");
        if (response == null)
          throw new ApplicationException(UserMessages.CalendarGetError());
        ProductConnection.Logger.Info("Returning response for calendarItemIds.");
        return response;

      } catch(TimeoutException ex) {
        ProductConnection.Logger.Warn("GetCalendarItemIds timed out.", ex);
        throw;

      }catch (Exception ex) {
        ProductConnection.Logger.Error("Exception in GetCalendarItemIds from Server.", ex);
        throw;
      }
    }

    public BaseFeature GetBaseFeature() {
      return _contentManagerService.GetFeature(_productFamily, 0);
    }

  }
}
