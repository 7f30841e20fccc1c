/*
 * Presenter for a system-tray application that sits between a content manager service and an
 * ITrayView: the constructor loads the tray's localized strings, creates the service and
 * subscribes to its events, and most service events are passed straight to a matching view method.
 * Connection changes take a longer path: the service handler re-raises OnConnectionChanged, which
 * the constructor also routes through UpdateConnectionIndicator to the view. On a Connected status
 * the same handler loads or refreshes the string resources and raises OnTimeToApplyResources.
 * Public methods work in the other direction: they send connect, disconnect, sign-on and sign-off
 * commands, cancel uploads, switch the target environment in the registry, and fetch timers,
 * matters, rates, activities and feature data. The time-and-billing calls share a lazily filled
 * map of installed products and pass its first key as the product argument.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using Microsoft.Win32;
using System.Threading;
using System.Diagnostics;
using System.Windows.Forms;
using MellaLor.Utilities;
using MellaLor.Utilities.Services;
using MellaLor.Utilities.ElvoLix.Notifications;
using MellaLor.Utilities.ElvoLix.Resources;
using MellaLor.Utilities.Jabber.Messages;
using MellaLor.Utilities.ElvoLix.Files;
using MellaLor.Utilities.Registry;
using MellaLor.Utilities.ElvoLix.FeaturesArea;
using MellaLor.Utilities.ElvoLix.TimeAndBilling;
using log4net;
using MellaLor.Utilities.ElvoLix.Calendar;
using MellaLor.SysTray.UI;

namespace MellaLor.SysTray.BusinessLogic
{
    /// <summary>
    /// Owns one content manager service and one view for its whole life; it turns service events
    /// into view calls and menu actions into service calls.
    /// </summary>
    public class SysTrayPresenter
    {
        #region Connectivity Changed Event

        /// <summary>
        /// Handle to the re-connected event.
        /// </summary>
        public delegate void ConnectionChangedEventHandler(ConnectionStatus connectionStatus);

        /// <summary>
        /// Occurs when the web client re-connects to the server.
        /// </summary>
        public event ConnectionChangedEventHandler OnConnectionChanged;

        #endregion

        #region Resource Loaded Event

        /// <summary>
        /// Handle to the re-load resource event.
        /// </summary>
        public delegate void TimeToApplyResouorces();

        /// <summary>
        /// Occurs when it's time to apply the resources.
        /// </summary>
        public event TimeToApplyResouorces OnTimeToApplyResources;

        #endregion

        #region Session Created Event

        /// <summary>
        /// Fires when the content manager has created a new session
        /// </summary>
        public event Action OnSessionCreated;

        #endregion

        /// <summary>
        /// Passed unchanged as the first two arguments when the constructor creates the
        /// ContentManagerService; this class never reads them anywhere else.
        /// </summary>
        private const string _nseJabberUser = "L4mWOMzcpEYUH+6caBOk6njjHA7jdvYLxXXjjCFmpN2Z0p+sREq27GlO1m8o8YeEwDsSbjl1j16d32+6jrJzd6AGIZAJw217z6kHitDu11/6iiz34btVWlcCBemysSA2";
        private const string _nseJabberPassword = "p/DFeLhx5iUjbSYOKIV6LwchY77kuyFVsVDO/7nmLdVdAF2+GSpr7pkvHJT3c3itgle27oBUTDl4LIXSLPjL/o6IsFB660y4nBQ6EGtOMDqDS9MeaJG+wIa95PMQ0JTV";

        /// <summary>
        /// Opened read-only under HKLM in the 32-bit registry view by
        /// ShowWestUpdaterPreferencesOption, and only the key's existence matters.
        /// </summary>
        private const string _WestUpdaterPath = @"Software\Minerex West\Updater";
        /// <summary>
        /// Created or opened under HKCU in the 32-bit registry view, and the TargetEnvironment
        /// value is written there when the environment is changed.
        /// </summary>
        private const string _PaPath = @"Software\Minerex West\PA";
        /// <summary>
        /// Set once in the constructor after the null check, so every method that talks to the UI
        /// can use it without testing for null.
        /// </summary>
        private readonly ITrayView _trayView;
        /// <summary>
        /// Filled on the first time-and-billing call that finds it null and reused afterwards;
        /// nothing in this class resets it, so later installs are not picked up.
        /// </summary>
        private Dictionary<PaProductFamily, Product> _installedProducts;

        /// <summary>
        /// Holds the result of the latest GetFeatureInfo call, overwritten on every call.
        /// </summary>
        private Features _feature;

        // Create collection of resources items for the sys tray
        IEnumerable<ResourceMessageItem> _resources;

        /// <summary>
        /// Order matters here: resources are loaded first, then the service is built, and the view
        /// is stored before the handlers are wired, so a handler that fires at once already has a
        /// view to call.
        /// </summary>
        public SysTrayPresenter(ITrayView trayView)
        {
            if (trayView == null)
            {
                throw new ArgumentNullException("trayView");
            }

            try
            {
                // Any failure is swallowed and leaves _resources null; the first Connected status
                // then loads the resources again in contentManagerService_OnConnectionChanged.
                GetSysTrayResources();
            }
            catch (Exception)
            {
            }

            // The third argument is a fixed prefix and the fourth a factory that builds a one-item
            // string list each time the service calls it.
            contentManagerService = new ContentManagerService(_nseJabberUser, _nseJabberPassword, "SY_", () => new List<string> { "http://cyvavio.com/wsf/uidisplay#authority" });

            _trayView = trayView;
            // Subscribes the service's nine events to this presenter's handlers.
            SetContentManagerServiceEventHandlers(true);

            // Update connection indicator to default state
            this.OnConnectionChanged += UpdateConnectionIndicator;
        }

        /// <summary>
        /// Pass true to subscribe and false to unsubscribe; the two branches must list the same
        /// handlers so that an unsubscribe removes everything a subscribe added. A null service
        /// makes this a no-op.
        /// </summary>
        private void SetContentManagerServiceEventHandlers(bool set)
        {
            if (contentManagerService == null)
            {
                return;
            }

            if (set)
            {
                contentManagerService.ConnectionChanged += contentManagerService_OnConnectionChanged;
                contentManagerService.UpdateRequired += OnUpdateRequired;
                contentManagerService.SpeedbumpNotification += OnSpeedbumpNotify;
                contentManagerService.UploadStatusChanged += OnUploadStatusChanged;
                contentManagerService.OnProgressNotification += OnProgressNotificationReceived;
                contentManagerService.OnShowWebPage += OnShowWebPageReceived;
                contentManagerService.OnMultiSignonData += OnMultiSignonDataReceived;
                contentManagerService.OnTransferTokens += OnTransferTokensReceived;
                contentManagerService.OnSessionCreated += SessionCreated;
            }
            else
            {
                contentManagerService.ConnectionChanged -= contentManagerService_OnConnectionChanged;
                contentManagerService.UpdateRequired -= OnUpdateRequired;
                contentManagerService.SpeedbumpNotification -= OnSpeedbumpNotify;
                contentManagerService.UploadStatusChanged -= OnUploadStatusChanged;
                contentManagerService.OnProgressNotification -= OnProgressNotificationReceived;
                contentManagerService.OnShowWebPage -= OnShowWebPageReceived;
                contentManagerService.OnMultiSignonData -= OnMultiSignonDataReceived;
                contentManagerService.OnTransferTokens -= OnTransferTokensReceived;
                contentManagerService.OnSessionCreated -= SessionCreated;
            }
        }

        #region Update connection indicator

        /// <summary>
        /// Updates the connection indicator based on the connection status sent by our content manager service.
        /// </summary>
        /// <param name="connectionStatus"></param>
        private void UpdateConnectionIndicator(ConnectionStatus connectionStatus)
        {
            // ConnectionStatus.Disconnected and any other unlisted value both map to
            // Connectivity.ADCDisconnected, so a new status member shows as disconnected until it
            // gets its own case.
            switch (connectionStatus)
            {
                case ConnectionStatus.Connected:
                    this.OnConnectivityChanged(Connectivity.Connected);
                    break;
                case ConnectionStatus.Connecting:
                    this.OnConnectivityChanged(Connectivity.Connecting);
                    break;
                default: //ConnectionStatus.Disconnected or just default
                    this.OnConnectivityChanged(Connectivity.ADCDisconnected);
                    break;
            }
        }
        #endregion Update connection indicator

        /// <summary>
        /// Sesion has been created.
        /// </summary>
        private void SessionCreated()
        {
            // Re-raises the service's session event to whoever subscribed to OnSessionCreated;
            // with no subscribers nothing happens.
            if (OnSessionCreated != null)
            {
                OnSessionCreated();
            }
        }

        /// <summary>
        /// Raise the connection event.
        /// </summary>
        /// <param name="connectionStatus"></param>
        void contentManagerService_OnConnectionChanged(ConnectionStatus connectionStatus)
        {
            // External subscribers run first, and UpdateConnectionIndicator is among them because
            // the constructor added it, so the view shows the new status before any resource work
            // starts.
            if (OnConnectionChanged != null)
            {
                OnConnectionChanged(connectionStatus);
            }

            // check for the update of the resources
            if (connectionStatus == ConnectionStatus.Connected)
            {
                // Resources are loaded at most once while real ones exist. A null collection means
                // the constructor load failed, so they are fetched now. If every item is a
                // fallback, which is also true of an empty collection because All returns true for
                // no items, the manager is refreshed and the strings fetched again. Either way
                // subscribers are told to re-apply the text. Otherwise nothing is reloaded.
                if (_resources == null)
                {
                    GetSysTrayResources();

                    if (OnTimeToApplyResources != null)
                        OnTimeToApplyResources();
                }
                else if (_resources.All(item => item.IsFallback))
                {
                    // Refresh comes before the reload so that GetSysTrayResources reads from the
                    // refreshed manager.
                    ResourceMessagesManager.Instance().Refresh();
                    GetSysTrayResources();

                    if (OnTimeToApplyResources != null)
                        OnTimeToApplyResources();
                }
            }
        }

        /// <summary>
        /// Get a resource message item value by key.
        /// </summary>
        /// <param name="key"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        public bool TryGetResourceByKey(string key, out string value)
        {
            // The value is set to empty before any return, so callers that ignore the result still
            // get a non-null string.
            value = string.Empty;
            if (_resources == null)
                return false;
            // The key match ignores case through ToLower, so "dav.systray.updatebox.title" finds
            // "DAV.SysTray.UpdateBox.Title". A null or empty Title counts as not found.
            var item = _resources.FirstOrDefault(r => r.Key.ToLower() == key.ToLower());
            if (item == null || item.Title == null || item.Title.Equals(string.Empty))
                return false;
            value = item.Title;
            return true;
        }

        /// <summary>
        /// Same lookup as TryGetResourceByKey, but it returns an empty string instead of false when
        /// the collection, the item or its Title is missing.
        /// </summary>
        public string GetResourceByKey(string key)
        {
            if (_resources == null)
                return string.Empty;
            var item = _resources.FirstOrDefault(r => r.Key.ToLower() == key.ToLower());
            if (item == null || item.Title == null)
                return string.Empty;
            return item.Title;
        }

        /// <summary>
        /// Get the resources required by the sys tray.
        /// </summary>
        private void GetSysTrayResources()
        {
            // Every key the tray UI reads through TryGetResourceByKey or GetResourceByKey must
            // appear in this list, or the lookup finds nothing. The whole collection is replaced
            // on each call.
            List<string> lstResources = new List<string>();

            // Update Box
            lstResources.Add("DAV.SysTray.ComponentBox.Title");
            lstResources.Add("DAV.SysTray.ComponentBox.LabelHeader");
            lstResources.Add("DAV.SysTray.ComponentBox.LinkLabelMoreDetail");
            lstResources.Add("DAV.SysTray.ComponentBox.LinkLabelLessDetail");
            lstResources.Add("DAV.SysTray.ComponentBox.LabelPotentialCauses");
            lstResources.Add("DAV.SysTray.ComponentBox.LabelCause1");
            lstResources.Add("DAV.SysTray.ComponentBox.LabelCause2");
            lstResources.Add("DAV.SysTray.ComponentBox.LabelCause3");
            lstResources.Add("DAV.SysTray.ComponentBox.LabelCause4");
            lstResources.Add("DAV.SysTray.ComponentBox.LabelAffectedComponents");

            // Signin Box
            lstResources.Add("DAV.SysTray.SignInBox.TitleNotSignedIn");
            lstResources.Add("DAV.SysTray.SignInBox.TitleSigningOn");
            lstResources.Add("DAV.SysTray.SignInBox.LabelHeader");
            lstResources.Add("DAV.SysTray.SignInBox.LinkSignInNotSignedIn");
            lstResources.Add("DAV.SysTray.SignInBox.LinkSignInSigningOn");

            // Speedbump Box
            lstResources.Add("DAV.SysTray.SpeedbumpBox.Title");
            lstResources.Add("DAV.SysTray.SpeedBumpBox.LabelHeader");
            lstResources.Add("DAV.SysTray.SpeedBumpBox.RichTextBoxUpdate");

            // Update Box
            lstResources.Add("DAV.SysTray.UpdateBox.Title");
            lstResources.Add("DAV.SysTray.UpdateBox.LabelHeader");
            lstResources.Add("DAV.SysTray.UpdateBox.RichTextBoxUpdate");
            lstResources.Add("DAV.SysTray.Common.UpdateLink");

            // Connect Box
            lstResources.Add("DAV.SysTray.ConnectBox.TitleNotSignedIn");
            lstResources.Add("DAV.SysTray.ConnectBox.TitleTryingToConnect");
            lstResources.Add("DAV.SysTray.ConnectBox.LabelHeader");
            lstResources.Add("DAV.SysTray.ConnectBox.LinkConnectNotConnected");
            lstResources.Add("DAV.SysTray.ConnectBox.LinkConnectTryingToConnect");

            // Notification Box
            lstResources.Add("DAV.SysTray.NotificationBox.LabelEmpty");
            lstResources.Add("DAV.SysTray.NotificationBox.LabelHeader");
            lstResources.Add("DAV.SysTray.NotificationBox.CancelUploads");
            lstResources.Add("DAV.SysTray.NotificationBox.Uploading");
            lstResources.Add("DAV.SysTray.NotificationBox.Failed");
            lstResources.Add("DAV.SysTray.NotificationBox.ClearErrors");
            lstResources.Add("DAV.SysTray.NotificationBox.ListErrors");
            lstResources.Add("DAV.SysTray.NotificationBox.SearchDelayMessage");

            // SysTray Form
            lstResources.Add("DAV.SysTray.SysTrayForm.BalloonTipTitle");
            lstResources.Add("DAV.SysTray.SysTrayForm.BalloonTipText");

            lstResources.Add("DAV.SysTray.SysTrayForm.ContextMenuSignInText");
            lstResources.Add("DAV.SysTray.SysTrayForm.ContextMenuSignOffText");
            lstResources.Add("DAV.SysTray.SysTrayForm.ContextMenuChangeUpdaterPreferencesText");

            lstResources.Add("DAV.SysTray.SysTrayForm.DebugToolsStripMenuItem");
            lstResources.Add("DAV.SysTray.SysTrayForm.ConnectToolsStripMenuItem");
            lstResources.Add("DAV.SysTray.SysTrayForm.DisconnectToolsStripMenuItem");
            lstResources.Add("DAV.SysTray.SysTrayForm.HotProdToolsStripMenuItem");

            lstResources.Add("DAV.SysTray.SysTrayForm.ChangeTargetEnvToolStripMenuItem");
            lstResources.Add("DAV.SysTray.SysTrayForm.LocalToolStripMenuItem");
            lstResources.Add("DAV.SysTray.SysTrayForm.DevToolStripMenuItem");
            lstResources.Add("DAV.SysTray.SysTrayForm.CIToolStripMenuItem");
            lstResources.Add("DAV.SysTray.SysTrayForm.QAToolStripMenuItem");
            lstResources.Add("DAV.SysTray.SysTrayForm.ProductionToolStripMenuItem");

            lstResources.Add("DAV.SysTray.SpeedBumpBox.Message");
            lstResources.Add("DAV.SysTray.ConnectBox.labelSupportNumbers");
            lstResources.Add("DAV.SysTray.SysTrayForm.ExitSystrayToolStripMenuItem");

            lstResources.Add("DAV.SysTray.SysTrayForm.UploadStatus");

            // Open Timers
            lstResources.Add("DAV.SysTray.SysTrayForm.OpenTimer");

            // QuickBooks
            lstResources.Add("DAV.SysTray.SysTrayForm.QuickBooks");

            //TnB Timer Add
            lstResources.Add("DAV.SysTray.TimeAndBillingForm.TnB");
            lstResources.Add("DAV.SysTray.TimeAndBillingForm.NewTimer");
            lstResources.Add("DAV.SysTray.TimeAndBillingForm.Product");

            //TnB RecentTimers
            lstResources.Add("DAV.SysTray.TimeAndBillingForm.OldTimersListHeader");
            lstResources.Add("DAV.SysTray.TimerDetail.Delete");
            lstResources.Add("DAV.SysTray.TimerDetail.SaveWarning");
            lstResources.Add("DAV.SysTray.TimerDetail.ConfirmDelete");
            lstResources.Add("DAV.SysTray.TimerDetail.Back");

            //TnB Timer Detail
            lstResources.Add("DAV.SysTray.TimerDetail.Time");
            lstResources.Add("DAV.SysTray.TimerDetail.Client");
            lstResources.Add("DAV.SysTray.TimerDetail.Matter");
            lstResources.Add("DAV.SysTray.TimerDetail.Narrative");
            lstResources.Add("DAV.SysTray.TimerDetail.NarrativeAsterick");
            lstResources.Add("DAV.SysTray.TimerDetail.Activity");
            lstResources.Add("DAV.SysTray.TimerDetail.Task");
            lstResources.Add("DAV.SysTray.TimerDetail.Notes");
            lstResources.Add("DAV.SysTray.TimerDetail.NonBillable");
            lstResources.Add("DAV.SysTray.TimerDetail.Overridden");
            lstResources.Add("DAV.SysTray.TimerDetail.Edit");
            lstResources.Add("DAV.SysTray.TimerDetail.Rate");
            lstResources.Add("DAV.SysTray.TimerDetail.Submit");
            lstResources.Add("DAV.SysTray.TimerDetail.Save");

            //TnB Status
            lstResources.Add("DAV.SysTray.TimerDetail.TimerPaused");

            //TnB Notification
            lstResources.Add("DAV.SysTray.TimerDetail.InvalidForm");
            lstResources.Add("DAV.SysTray.TimerDetail.RequiredMatter");
            lstResources.Add("DAV.SysTray.TimerDetail.RequiredTime");
            lstResources.Add("DAV.SysTray.TimerDetail.RequiredClient");
            lstResources.Add("DAV.SysTray.TimerDetail.RequiredNarrative");
            lstResources.Add("DAV.SysTray.TimerDetail.RequiredNarrativeActivity");
            lstResources.Add("DAV.SysTray.TimerDetail.RequiredNarrativeTask");
            lstResources.Add("DAV.SysTray.TimerDetail.RequiredNarrativeActivityTask");
            lstResources.Add("DAV.SysTray.TimerDetail.CharRemain");
            lstResources.Add("DAV.SysTray.TimerDetail.MatterFlatFee");
            lstResources.Add("DAV.SysTray.TimerDetail.MatterProBono");
            lstResources.Add("DAV.SysTray.TimerDetail.MatterContingent");
            lstResources.Add("DAV.SysTray.TimerDetail.CurrencyRateSymbol");
            lstResources.Add("DAV.SysTray.TimerDetail.CurrencyFlatSymbol");


            //TnB Notification
            lstResources.Add("DAV.SysTray.SysTrayForm.Error.TimersInitialization");
            lstResources.Add("DAV.SysTray.TimeAndBillingForm.Error.NewTimer");
            lstResources.Add("DAV.SysTray.TimerDetail.Error.Delete");
            lstResources.Add("DAV.SysTray.TimerDetail.Error.Start");
            lstResources.Add("DAV.SysTray.TimerDetail.Error.Stop");
            lstResources.Add("DAV.SysTray.TimerDetail.Error.MatterRetrieval");

            // Fetches all listed keys in one call; the result replaces _resources, and its items'
            // IsFallback flags decide whether the next Connected status triggers a refresh.
            _resources = ResourceMessagesManager.Instance().GetResources(lstResources, true);
        }

        public void ShutdownRequested()
        {
            // Passes the shutdown request straight to the view.
            _trayView.Shutdown();
        }

        #region Timer

        public TimersGetResponse GetAllTimers()
        {
            // Goes straight to the service; any exception reaches the caller, unlike the command
            // methods below.
            return contentManagerService.GetAllTimers();
        }

        #endregion


        #region Uploads

        /// <summary>
        /// Cancel upload.
        /// </summary>
        /// <param name="uidList"></param>
        public void CancelUpload(List<string> uidList)
        {
            // Any failure from the service is swallowed without logging, so the caller gets no
            // sign that the cancel failed.
            try
            {
                contentManagerService.CancelUpload(uidList);
            }
            catch (Exception)
            {
            }


        }

        /// <summary>
        /// Account Upload Status
        /// </summary>
        /// <param name="localPath"></param>
        /// <param name="webPath"></param>
        /// <param name="status"></param>
        /// <param name="actionType"></param>
        /// <param name="emailMoveSource"></param>
        /// <param name="emailDestination"></param>
        private void OnUploadStatusChanged(string localPath, string webPath, ProgressInformation.ProgressType status, FileAction actionType, string emailMoveSource, string emailDestination)
        {
            // Only logs. For a Send action the log shows just the file name with a leading
            // backslash, so "C:\docs\a.pdf" is logged as "\a.pdf"; other actions log the full
            // local path.
            Program.Logger.InfoFormat("UploadStatusChanged {0} {1} {2} -> {3}.", actionType, status, actionType == FileAction.Send ? ("\\" + Path.GetFileName(localPath)) : localPath, webPath);
        }

        #endregion

        #region Progress notification

        /// <summary>
        /// Processes progress information received from our content manager service.
        /// </summary>
        /// <param name="progressType"></param>
        /// <param name="fileName"></param>
        /// <param name="uid"></param>
        private void OnProgressNotificationReceived(ProgressInformation.ProgressType progressType, string fileName, string uid, string message)
        {
            // Passes the progress data to the view unchanged, including the uid that CancelUpload
            // later takes back.
            _trayView.ShowProgress(progressType, fileName, uid, message);
        }
        #endregion Progress notification

        #region Connectivity

        /// <summary>
        /// Processes the message received.
        /// </summary>
        /// <param name="currentConnectivity"></param>
        private void OnConnectivityChanged(Connectivity currentConnectivity)
        {
            // The final step of the connection path: service event, then OnConnectionChanged, then
            // UpdateConnectionIndicator, then this call.
            _trayView.ShowConnectivity(currentConnectivity);
        }

        #endregion Connectivity

        #region Updater

        private void OnUpdateRequired(string messageTitle, string statusDescription, string updateUrl)
        {
            // Passes the service's update notice to the view's update dialog.
            ShowUpdateDialog(messageTitle, statusDescription, updateUrl);
        }

        #endregion Updater

        #region Speedbump

        /// <summary>
        /// Launch the speedbump dialog.
        /// </summary>
        /// <param name="messageTitle"></param>
        /// <param name="statusDescription"></param>
        /// <param name="updateUrl"></param>
        private void OnSpeedbumpNotify(string messageTitle, string statusDescription, string updateUrl)
        {
            // Passes the service's speedbump notice to the view's speedbump dialog.
            ShowSpeedbumpDialog(messageTitle, statusDescription, updateUrl);
        }

        #endregion Speedbump

        #region Webpage

        /// <summary>
        /// Processes the show webpage messages
        /// </summary>
        /// <param name="url">webpage url</param>
        private void OnShowWebPageReceived(string url, int width, int height, OnWebPageResult callback)
        {
            // Starts the retrying launch at the default one-second delay.
            LaunchWebPage(url, width, height, callback);
        }

        #endregion

        #region Signon
        private void OnTransferTokensReceived(string productId, string viewProduct, string productKey, OnTransferTokensResult callback)
        {
            // Forwards the token request to the view, which is expected to invoke the callback.
            TransferTokens(productId, viewProduct, productKey, callback);
        }
        #endregion Signon

        #region NavigateToUri

        public void NavigateToUriWithTranferToken(string Uri)
        {
            // Uri is a format string whose {0} receives the transfer token, so "page?token={0}"
            // with token "abc" opens "page?token=abc".
            if (string.IsNullOrEmpty(Uri))
            {
                throw new ArgumentNullException(ResourceMessagesManager.Instance().GetResourceTranslation("DAV.Inbox.Presenter.UrlMissing")); //Url missing!
            }

            // An empty or null token stops the launch with an exception carrying a localized
            // message.
            var tToken = contentManagerService.GetTransferToken();
            if (string.IsNullOrEmpty(tToken))
            {
                throw new Exception(ResourceMessagesManager.Instance().GetResourceTranslation("DAV.Inbox.Preesenter.ToeknMissing"));//Token is missing!
            }

            CommonUtils.LaunchBrowser(string.Format(Uri, tToken));//format the URl and laubch the brower
        }


        #endregion

        #region MultiSignon

        private void OnMultiSignonDataReceived(MultiSignonRequest request, OnMultiSignonDataResult callback)
        {
            // Forwards the multi-signon request and its callback to the view.
            MultiSignonData(request, callback);
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// launch the sso login page, retrying with a growing delay if showing it fails
        /// </summary>
        /// <param name="url"></param>
        /// <param name="width"></param>
        /// <param name="height"></param>
        private void LaunchWebPage(string url, int width, int height, OnWebPageResult callback, int sleepTime = 1)
        {
            // Retries by calling itself after a failed show, doubling the delay each time.
            // Starting at 1, attempts run with delays 1, 2, 4 and 8 seconds, which makes five
            // attempts and about 15 seconds of sleeping before the check at 16 gives up without
            // calling back.
            LogManager.GetLogger(typeof(Program)).Info("Presenter:show web page received");
            try
            {
                _trayView.ShowWebPage(url, width, height, callback);
            }
            catch (Exception )
            {
                LogManager.GetLogger(typeof(Program)).Warn("Exception: Failed to launch web page: sleepTime " + sleepTime);

                // The check runs before sleeping, so a sleepTime of 8 still gets one more wait and
                // attempt, and only 16 stops.
                if (sleepTime > 8)
                {
                    //give up
                    return;
                }

                // Thread.Sleep blocks the calling thread for the whole wait.
                Thread.Sleep(sleepTime * 1000);
                sleepTime *= 2;
                LaunchWebPage(url, width, height, callback, sleepTime);
            }

        }

        private void TransferTokens(string productId, string viewProduct, string productKey, OnTransferTokensResult callback)
        {
            // Passes the token request and its callback straight to the view.
            _trayView.TransferTokens(productId, viewProduct, productKey, callback);
        }

        private void MultiSignonData(MultiSignonRequest request, OnMultiSignonDataResult callback)
        {
            _trayView.MultiSignonData(request, callback);
        }

        #endregion

        #region Dialogs
        /// <summary>
        /// Show the disconnected dialog.
        /// </summary>
        private void ShowDisconnectedDialog()
        {
            // Passes straight to the view's disconnected dialog.
            _trayView.ShowDisconnectedDialog();
        }

        /// <summary>
        /// Show the update dialog.
        /// </summary>
        /// <param name="messageTitle"></param>
        /// <param name="statusDescription"></param>
        /// <param name="updateUrl"></param>
        private void ShowUpdateDialog(string messageTitle, string statusDescription, string updateUrl)
        {
            // Passes the title, description and URL straight to the view's update dialog.
            _trayView.ShowUpdateDialog(messageTitle, statusDescription, updateUrl);
        }

        /// <summary>
        /// Show the speedbump dialog.
        /// </summary>
        /// <param name="messageTitle"></param>
        /// <param name="statusDescription"></param>
        /// <param name="updateUrl"></param>
        private void ShowSpeedbumpDialog(string messageTitle, string statusDescription, string updateUrl)
        {
            // Passes the title, description and URL straight to the view's speedbump dialog.
            _trayView.ShowSpeedbumpDialog(messageTitle, statusDescription, updateUrl);
        }

        #endregion Dialogs

        #region Context Menu

        public void SendDisconnectMessage()
        {
            // This method and the three after it log any service failure and return normally, so
            // menu handlers never see the exception.
            try
            {
                contentManagerService.SendConnectivityMessage(false);
            }
            catch (Exception ex)
            {
                Program.Logger.Error("Failure trying to Disconnect.", ex);
            }
        }

        public void SendConnectMessage()
        {
            try
            {
                contentManagerService.SendConnectivityMessage(true);
            }
            catch (Exception ex)
            {
                Program.Logger.Error("Failure trying to Connect.", ex);
            }
        }

        public void SendSignOnCommand()
        {
            try
            {
                contentManagerService.SendSignOnCommand();
            }
            catch (Exception ex)
            {
                Program.Logger.Error("Failure trying to SignOn.", ex);
            }
        }

        public void SendSignOffCommand()
        {
            try
            {
                contentManagerService.SendSignOffCommand();
            }
            catch (Exception ex)
            {
                Program.Logger.Error("Failure trying to SignOff.", ex);
            }
        }

        /// <summary>
        /// Reads the current name through UpdateTargetEnvironment's GetCurrent branch, which never
        /// touches the registry directly.
        /// </summary>
        public string GetTargetEnvironment //Getter Only.
        {
            get { return UpdateTargetEnvironment(EnvironmentAction.GetCurrent); }
        }

        /// <summary>
        /// Reads the flag live from the service on each access; nothing is cached here.
        /// </summary>
        public bool UserHasSignedOff
        {
            get { return contentManagerService.UserHasSignedOff; }
        }

        /// <summary>
        /// Reads the status live from the service on each access; nothing is cached here.
        /// </summary>
        public ConnectionStatus ConnectionStatus
        {
            get { return contentManagerService.ConnectionStatus; }
        }


        /// <summary>
        /// Check targetEnvironment state.
        /// </summary>
        /// <returns></returns>
        private string UpdateTargetEnvironment(EnvironmentAction action, string newTargetEnvironment = null)
        {
            // GetCurrent returns the environment name, and Update writes the registry and always
            // returns null.
            switch (action)
            {
                case EnvironmentAction.GetCurrent:
                    return PaProducts.GetTargetEnvironmentName();

                case EnvironmentAction.Update:
                    // CreateSubKey opens the key if it exists or creates it, so a missing key is
                    // not an error here.
                    RegistryKey targetEnvKey = RegistryKey.OpenBaseKey(RegistryHive.CurrentUser, RegistryView.Registry32);
                    targetEnvKey = targetEnvKey.CreateSubKey(_PaPath);

                    // A null newTargetEnvironment leaves the registry unchanged and skips the
                    // version sync.
                    if (targetEnvKey != null)
                    {
                        if (newTargetEnvironment != null)
                        {
                            targetEnvKey.SetValue("TargetEnvironment", newTargetEnvironment);

                            // If needed, sync to be sure we have the latest version in the registry
                            PaProducts.SyncLatestVersion();
                        }
                    }

                    break;
            }

            return null;
        }

        public bool ChangeTargetEnvironment(string newTargetEnvironment)
        {
            try
            {
                // The sign-off and sign-on helpers catch their own errors, so the catch below only
                // sees failures from the registry update. In that case sign-on is skipped and
                // false is returned, leaving the user signed off.
                SendSignOffCommand();
                // Waits 750 ms after the sign-off request before the environment value is
                // rewritten.
                Thread.Sleep(750);
                UpdateTargetEnvironment(EnvironmentAction.Update, newTargetEnvironment);
                SendSignOnCommand();
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Check if the West Updater Preferences option is available
        /// </summary>
        /// <returns></returns>
        public bool ShowWestUpdaterPreferencesOption()
        {
            // Opens the 32-bit registry view of HKLM and returns true only if the updater key can
            // be opened there.
            RegistryKey key;
            key = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32); //Look only in here.
            key = key.OpenSubKey(_WestUpdaterPath, false); //Get Updater Path

            return (key != null);
        }

        /// <summary>
        /// Launch the West Updater Preferences window
        /// </summary>
        public void LaunchWestUpdaterPreferences()
        {
            try
            {
                // Tries the Program Files path first and then the (x86) one. If neither file
                // exists nothing starts and nothing is logged, and a start failure is logged
                // instead of thrown.
                const String pathFormatString = @"c:\{0}\Thomson\West\Updater\Minerex.West.Updater.App.exe";
                String path = String.Format(pathFormatString, "Program Files");
                String alternatePath = String.Format(pathFormatString, "Program Files (x86)");

                if (File.Exists(path))
                {
                    Process.Start(path);
                }
                else if (File.Exists(alternatePath)) //Try (x86)
                {
                    Process.Start(alternatePath);
                }
            }
            catch (Exception ex)
            {
                Program.Logger.Error("Failure to open West Updater preferences.", ex);
            }
        }

        #endregion Context Menu

        #region TimeAndBilling

        /// <summary>
        /// Retrieves Features Info from the jabber service
        /// </summary>
        public Features GetFeatureInfo()
        {
            // If the product map is empty, FirstOrDefault yields a default pair, so the product
            // argument becomes the default PaProductFamily value.
            if (_installedProducts == null)
            {
                _installedProducts = PaProducts.GetInstalledProducts();
            }
            // The result is also kept in _feature, and the second argument is the fixed value 10.
            _feature = contentManagerService.GetFeatureInfo(_installedProducts.FirstOrDefault().Key, 10);
            return _feature;
        }

        /// <summary>
        /// Retrieves the Phase and Task codes by calling the jabber service
        /// </summary>
        /// <returns>PhaseTaskList response from Server</returns>
        public PhaseTaskList GetTaskCodes()
        {
            // Uses the same lazy product lookup as GetFeatureInfo, and the first installed product
            // decides whose task codes are fetched.
            if (_installedProducts == null)
            {
                _installedProducts = PaProducts.GetInstalledProducts();
            }

            return contentManagerService.GetTaskCodes(_installedProducts.FirstOrDefault().Key);
        }

        /// <summary>
        /// Calls the jabber service to retrieve the rates
        /// </summary>
        /// <param name="matter">Matter</param>
        /// <param name="client">Client</param>
        /// <returns></returns>
        public RateGetResponse GetRate(string matter = "", string client = "")
        {
            if (_installedProducts == null)
            {
                _installedProducts = PaProducts.GetInstalledProducts();
            }

            // The rate is always asked for as of today's date; matter and client default to empty
            // strings.
            return contentManagerService.GetRate(matter, client, DateTime.Today, _installedProducts.FirstOrDefault().Key);
        }

        /// <summary>
        /// Calls the jabber service to retrieve the Matter
        /// </summary>
        /// <returns>MatterList response from Server</returns>
        public MatterList GetMatter()
        {
            if (_installedProducts == null)
            {
                _installedProducts = PaProducts.GetInstalledProducts();
            }
            // The (string)null cast picks the overload whose fourth parameter is a string, not the
            // callback overload that GetMatterList uses.
            return contentManagerService.GetCalDavMatters(_installedProducts.FirstOrDefault().Key, false, false, (string)null);
        }

        /// <summary>
        /// Calls the jabber service to retrieve the Matter
        /// </summary>
        /// <returns>Callback to be called after matters are retrived from DAV</returns>
        public void GetMatterList(GetMattersCallback callback)
        {
            if (_installedProducts == null)
            {
                _installedProducts = PaProducts.GetInstalledProducts();
            }
            // The callback version of GetMatter: it returns at once, and the service hands the
            // matter list to the callback.
            contentManagerService.GetCalDavMatters(_installedProducts.FirstOrDefault().Key, false, false, callback);
        }

        /// <summary>
        /// Calls the jabber service to retrieve the Activity
        /// </summary>
        /// <returns>List of Activities from Server</returns>
        public List<Activity> GetActivities()
        {
            // The empty list is replaced by a copy of the response's items, so callers get a list
            // they can change.
            List<Activity> activityList = new List<Activity>();

            ActivitiesGetResponse activityResponse = contentManagerService.GetActivities();
            activityList = activityResponse.List.ToList();

            return activityList;
        }
        #endregion

        #region Properties
        /// <summary>
        /// Returns if the TimeAndBilling feature is enabled
        /// </summary>
        public TimeAndBillingFeature TimeAndBillingFeatureEnabled
        {
            // Returns null both when the feature is absent, which logs a warning, and when any
            // exception occurs, which is swallowed.
            get
            {
                try
                {
                    Features FeatureInfo = GetFeatureInfo();

                    // Each access calls GetFeatureInfo, and with it the service, again; nothing is
                    // cached in this property.
                    if (FeatureInfo != null && FeatureInfo.FeatureExists(FeatureType.TimeAndBilling))
                        return FeatureInfo.GetFeature(FeatureType.TimeAndBilling) as TimeAndBillingFeature;
                    else
                        Context.Current.Logger.Warn("TnB feature is not enabled.");
                }
                catch
                {
                }

                return null;
            }
        }
        #endregion

        /// <summary>
        /// -1 means not yet fetched; getInterval caches the first non-negative value it gets.
        /// </summary>
        private int interval = -1;


        /// <summary>
        /// Calls the jabber service to retrieve the TimerInterval
        /// </summary>
        /// <returns>integer interval - timer poll interval</returns>
        public int getInterval()
        {
            // A fetched negative value is not cached, so the next call queries the feature again.
            if (interval < 0)
            {
                interval = TimeAndBillingFeatureEnabled.TimerInterval();
            }

            return interval;
        }

        #region CM
        /// <summary>
        /// Public and assigned in the constructor. The event handlers are attached to this
        /// instance, so if it is replaced, SetContentManagerServiceEventHandlers(false) must run
        /// before the change and (true) after it to move them.
        /// </summary>
        public IContentManagerService contentManagerService;
        #endregion
    }
}
