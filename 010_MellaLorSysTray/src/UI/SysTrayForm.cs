namespace MellaLor.SysTray.UI
{
  using System;
  using System.Collections.Generic;
  using System.Drawing;
  using System.Linq;
  using System.Threading.Tasks;
  using System.Windows.Forms;
  using CyvaVio.DesktopCosi;
  using CyvaVio.DesktopCosi.Exceptions;
  using CyvaVio.DesktopCosi.Models;
  using MellaLor.SysTray.BusinessLogic;
  using MellaLor.Utilities;
  using MellaLor.Utilities.ElvoLix.Notifications;
  using MellaLor.Utilities.ElvoLix.Signon;
  using MellaLor.Utilities.Helpers;
  using MellaLor.Utilities.Jabber.Messages;
  using MellaLor.Utilities.Services;

  /// <summary>
  /// SysTrayForm - the tray program's hidden main window: the tray icon and its menu, and the
  /// view of the SysTrayPresenter. The window itself is never shown; its handle exists from the
  /// start so that the presenter's events, the components-offline poll and the sign-on dialogs of
  /// DesktopCosi can all be marshalled onto the UI thread.
  /// </summary>
  public partial class SysTrayForm : Form, ITrayView
  {
    /// <summary>
    /// What the upload list asks the tray icon to show, on top of the connection state.
    /// </summary>
    public enum UploadIconType
    {
      None,
      InProgress,
      Fail
    }

    private readonly bool _isWatchDog;
    private readonly SysTrayPresenter _presenter;
    private readonly NotificationBox _notificationBox;
    private readonly DesktopCosiUIAdapter _cosiAdapter;
    private readonly DesktopCosi _desktopCosi;
    private readonly BusinessLogic.QBServiceAccessor.QBServiceAccessor _qbServiceAccessor;

    private Connectivity _connectivity;
    private UploadIconType _uploadIcon = UploadIconType.None;
    private TimersHolder _timersHolder;
    private ComponentBox _componentBox;
    private ConnectionStateBox _connectionStateBox;
    private UpdateBox _updateBox;
    private SpeedbumpBox _speedbumpBox;

    /// <param name="isWatchDog">Started again by the watchdog: the tray comes back without its
    /// welcome balloon.</param>
    public SysTrayForm(bool isWatchDog)
    {
      Program.SetupLogger();
      _isWatchDog = isWatchDog;
      this.InitializeComponent();
      // The form is never shown, so its handle is made here for Invoke/BeginInvoke.
      this.CreateHandle();

      _presenter = new SysTrayPresenter(this);
      _cosiAdapter = new DesktopCosiUIAdapter(this);
      _desktopCosi = new DesktopCosi(CosiEnvironment(_presenter.GetTargetEnvironment), _cosiAdapter, new StoreProvider());
      _qbServiceAccessor = new BusinessLogic.QBServiceAccessor.QBServiceAccessor();

      _notificationBox = new NotificationBox(_presenter);
      _notificationBox.ChangeUploadIcon += this.OnChangeUploadIcon;
      _notificationBox.CancelUpload += _presenter.CancelUpload;
      _presenter.OnTimeToApplyResources += () => this.OnUiThread(this.ApplyTranslation);

      // Offline until the service says otherwise; the starting state raises no notice.
      _connectivity = ToConnectivity(_presenter.ConnectionStatus);
      this.ApplyTranslation();
      this.ShowConnectivity(_connectivity);
      this.notifyIcon.Visible = true;
      // Mono 6.8's balloon never shows, and after it no other window of the process is mapped.
      if (!_isWatchDog && Type.GetType("Mono.Runtime") == null)
      {
        this.notifyIcon.ShowBalloonTip(5000, this.notifyIcon.BalloonTipTitle, this.notifyIcon.BalloonTipText, ToolTipIcon.Info);
      }
    }

    internal SysTrayPresenter Presenter
    {
      get { return _presenter; }
    }

    /// <summary>
    /// Shows which components lost their connection; the task is true once the box is up, so
    /// the rows count as announced.
    /// </summary>
    public Task<bool> ShowComponentsOfflineDialog(string[] sources)
    {
      var shown = new TaskCompletionSource<bool>();
      this.OnUiThread(() =>
      {
        try
        {
          CloseBox(_componentBox);
          _componentBox = new ComponentBox(_presenter, sources);
          _componentBox.Show();
          Rectangle area = Screen.PrimaryScreen.WorkingArea;
          _componentBox.Location = new Point(area.Right - _componentBox.Width, area.Bottom - _componentBox.Height);
          shown.SetResult(true);
        }
        catch (Exception ex)
        {
          shown.SetException(ex);
        }
      });
      return shown.Task;
    }

    #region ITrayView

    public void ShowConnectivity(Connectivity currentConnectivity)
    {
      this.OnUiThread(() =>
      {
        Connectivity previous = _connectivity;
        _connectivity = currentConnectivity;
        this.UpdateTrayIcon();
        this.UpdateMenuItems();

        switch (currentConnectivity)
        {
          case Connectivity.Connected:
            CloseBox(_connectionStateBox);
            this.RefreshTimeAndBillingItems();
            break;
          case Connectivity.Connecting:
            if (IsOpen(_connectionStateBox))
            {
              _connectionStateBox.ShowTrying();
            }
            break;
          default:
            // The notice comes up when the tray goes offline, not again on every repeat of the
            // same state.
            if (previous != currentConnectivity || IsOpen(_connectionStateBox))
            {
              this.ShowDisconnectedDialog();
            }
            break;
        }
      });
    }

    public void ShowProgress(ProgressInformation.ProgressType progressType, string fileName, string uid, string message)
    {
      this.OnUiThread(() => _notificationBox.SetProgress(TrayProgressType(progressType), fileName, uid, message));
    }

    /// <summary>
    /// Throws when the page cannot be shown, so the presenter tries again; the callback gets the
    /// page's result when the window closes.
    /// </summary>
    public void ShowWebPage(string url, int width, int height, OnWebPageResult formclose)
    {
      this.Invoke((Action)(() =>
      {
        var box = new WebPageBox(url, width, height);
        box.Shown += ((IUserInterface)_cosiAdapter).OnCosiFormShown;
        box.FormClosed += (sender, e) =>
        {
          ((IUserInterface)_cosiAdapter).OnCosiFormClosed(sender, e);
          formclose(box.Results, box.DialogResult != DialogResult.OK);
        };
        box.Show();
      }));
    }

    /// <summary>
    /// Runs on the caller's (worker) thread; DesktopCosi brings its dialogs onto the UI thread
    /// through the adapter. A cancelled sign-on answers "canceled"; other failures are thrown to
    /// the caller, which refuses the request.
    /// </summary>
    public void MultiSignonData(MultiSignonRequest request, OnMultiSignonDataResult formclose)
    {
      MultipleSignonResponse response;
      try
      {
        response = _desktopCosi.GetMultipleSignons(new MultipleSignonRequest
        {
          EncryptionSchemeVersion = request.EncryptionSchemeVersion,
          GenericProduct = new ProductRequest { ProductCode = request.GenericProduct },
          ProductKey = request.ProductKey,
          ViewProduct = request.ViewProduct,
          ProductSignonList = request.ProductSignonList,
          UniqueProductKey = request.ProductKey
        });
      }
      catch (UserCancelledException)
      {
        formclose(null, true);
        return;
      }

      var signons = new SignonList();
      signons.AddRange((response.Products ?? new List<ProductResponse>()).Select(product => new Signon
      {
        GenericProduct = product.ProductCode,
        RegistrationKey = product.RegistrationKey,
        SignonToken = product.SignonToken,
        PrismGuid = product.PrismGuid,
        PrismGuidKey = product.PrismGuidKey
      }));
      formclose(new MultiSignonResponse { Signons = signons, ProfileIdentifier = response.ProfileIdentifier }, false);
    }

    public void TransferTokens(string productId, string viewProduct, string productKey, OnTransferTokensResult formclose)
    {
      string token;
      try
      {
        token = _desktopCosi.GetTransferToken(productId, viewProduct, productKey, null, null, null, productKey);
      }
      catch (UserCancelledException)
      {
        formclose(null, true);
        return;
      }

      formclose(token, false);
    }

    /// <summary>
    /// The sign-in box when the user signed off, otherwise the connect box.
    /// </summary>
    public void ShowDisconnectedDialog()
    {
      this.OnUiThread(() =>
      {
        bool signedOff = _presenter.UserHasSignedOff;
        if (!IsOpen(_connectionStateBox) || (_connectionStateBox is SignInBox) != signedOff)
        {
          CloseBox(_connectionStateBox);
          _connectionStateBox = signedOff ? (ConnectionStateBox)new SignInBox(_presenter) : new ConnectBox(_presenter);
        }

        if (_connectivity == Connectivity.Connecting)
          _connectionStateBox.ShowTrying();
        else
          _connectionStateBox.ShowOffline();
        _connectionStateBox.ShowAtCorner();
      });
    }

    public void ShowUpdateDialog(string messageTitle, string statusDescription, string updateUrl)
    {
      this.OnUiThread(() =>
      {
        CloseBox(_updateBox);
        _updateBox = new UpdateBox(_presenter, messageTitle, statusDescription, updateUrl);
        _updateBox.ShowAtCorner();
      });
    }

    public void ShowSpeedbumpDialog(string messageTitle, string statusDescription, string updateUrl)
    {
      this.OnUiThread(() =>
      {
        CloseBox(_speedbumpBox);
        _speedbumpBox = new SpeedbumpBox(_presenter, messageTitle, statusDescription, updateUrl);
        _speedbumpBox.ShowAtCorner();
      });
    }

    public void Shutdown()
    {
      this.OnUiThread(() =>
      {
        _cosiAdapter.CloseCosiForms();
        this.notifyIcon.Visible = false;
        Application.Exit();
      });
    }

    #endregion

    #region Screens

    internal void ShowUploadStatus()
    {
      Rectangle area = Screen.PrimaryScreen.WorkingArea;
      _notificationBox.Location = new Point(area.Right - _notificationBox.Width, area.Bottom - _notificationBox.Height);
      _notificationBox.Show();
      _notificationBox.Activate();
    }

    /// <summary>
    /// The timer list exists only with the time-and-billing feature; it is made once and hidden,
    /// not closed, by its close button.
    /// </summary>
    internal void OpenTimers()
    {
      if (!IsOpen(_timersHolder))
      {
        if (_presenter.TimeAndBillingFeatureEnabled == null)
        {
          return;
        }

        _timersHolder = new TimersHolder(_presenter);
        Rectangle area = Screen.PrimaryScreen.WorkingArea;
        _timersHolder.Location = new Point(area.Right - _timersHolder.Width, area.Bottom - _timersHolder.Height);
      }

      _timersHolder.Show();
      _timersHolder.Activate();
    }

    #endregion

    #region Menu

    private void ApplyTranslation()
    {
      this.notifyIcon.BalloonTipTitle = _presenter.GetResourceByKey("DAV.SysTray.SysTrayForm.BalloonTipTitle");
      this.notifyIcon.BalloonTipText = _presenter.GetResourceByKey("DAV.SysTray.SysTrayForm.BalloonTipText");

      this.signInToolStripMenuItem.Text = _presenter.GetResourceByKey("DAV.SysTray.SysTrayForm.ContextMenuSignInText");
      this.signOffToolStripMenuItem.Text = _presenter.GetResourceByKey("DAV.SysTray.SysTrayForm.ContextMenuSignOffText");
      this.uploadStatusToolStripMenuItem.Text = _presenter.GetResourceByKey("DAV.SysTray.SysTrayForm.UploadStatus");
      this.openTimerToolStripMenuItem.Text = _presenter.GetResourceByKey("DAV.SysTray.SysTrayForm.OpenTimer");
      this.quickBooksToolStripMenuItem.Text = _presenter.GetResourceByKey("DAV.SysTray.SysTrayForm.QuickBooks");
      this.changeUpdaterPreferencesToolStripMenuItem.Text = _presenter.GetResourceByKey("DAV.SysTray.SysTrayForm.ContextMenuChangeUpdaterPreferencesText");
      this.debugToolsStripMenuItem.Text = _presenter.GetResourceByKey("DAV.SysTray.SysTrayForm.DebugToolsStripMenuItem");
      this.connectToolsStripMenuItem.Text = _presenter.GetResourceByKey("DAV.SysTray.SysTrayForm.ConnectToolsStripMenuItem");
      this.disconnectToolsStripMenuItem.Text = _presenter.GetResourceByKey("DAV.SysTray.SysTrayForm.DisconnectToolsStripMenuItem");
      this.hotProdToolsStripMenuItem.Text = _presenter.GetResourceByKey("DAV.SysTray.SysTrayForm.HotProdToolsStripMenuItem");
      this.changeTargetEnvToolStripMenuItem.Text = _presenter.GetResourceByKey("DAV.SysTray.SysTrayForm.ChangeTargetEnvToolStripMenuItem");
      this.localToolStripMenuItem.Text = _presenter.GetResourceByKey("DAV.SysTray.SysTrayForm.LocalToolStripMenuItem");
      this.devToolStripMenuItem.Text = _presenter.GetResourceByKey("DAV.SysTray.SysTrayForm.DevToolStripMenuItem");
      this.ciToolStripMenuItem.Text = _presenter.GetResourceByKey("DAV.SysTray.SysTrayForm.CIToolStripMenuItem");
      this.qaToolStripMenuItem.Text = _presenter.GetResourceByKey("DAV.SysTray.SysTrayForm.QAToolStripMenuItem");
      this.productionToolStripMenuItem.Text = _presenter.GetResourceByKey("DAV.SysTray.SysTrayForm.ProductionToolStripMenuItem");
      this.exitSystrayToolStripMenuItem.Text = _presenter.GetResourceByKey("DAV.SysTray.SysTrayForm.ExitSystrayToolStripMenuItem");
      this.UpdateTrayIcon();
    }

    /// <summary>
    /// Sign in is offered after a sign-off or while offline, sign off while signed on; connect and
    /// disconnect follow the connection; the current target environment is ticked.
    /// </summary>
    private void UpdateMenuItems()
    {
      bool signedOff = _presenter.UserHasSignedOff;
      bool online = _connectivity == Connectivity.Connected;
      this.signInToolStripMenuItem.Enabled = signedOff || !online;
      this.signOffToolStripMenuItem.Enabled = !signedOff;
      this.connectToolsStripMenuItem.Enabled = !online;
      this.disconnectToolsStripMenuItem.Enabled = online;
      if (!online)
      {
        this.openTimerToolStripMenuItem.Visible = false;
        this.quickBooksToolStripMenuItem.Visible = false;
      }
    }

    /// <summary>
    /// Asks the agent for the time-and-billing feature off the UI thread (it may wait for the
    /// agent) and shows the timer and QuickBooks entries it allows.
    /// </summary>
    private void RefreshTimeAndBillingItems()
    {
      Task.Run(() => _presenter.TimeAndBillingFeatureEnabled).ContinueWith(task =>
      {
        TimeAndBillingFeature feature = task.Result;
        this.OnUiThread(() =>
        {
          bool online = _connectivity == Connectivity.Connected;
          this.openTimerToolStripMenuItem.Visible = online && feature != null;
          this.quickBooksToolStripMenuItem.Visible = online && feature != null && feature.QuickBooksAccessAllowed();
        });
      });
    }

    private void contextMenuStrip_Opening(object sender, System.ComponentModel.CancelEventArgs e)
    {
      this.UpdateMenuItems();
      this.changeUpdaterPreferencesToolStripMenuItem.Visible = _presenter.ShowWestUpdaterPreferencesOption();
      string current = _presenter.GetTargetEnvironment;
      foreach (var item in new[] { this.localToolStripMenuItem, this.devToolStripMenuItem, this.ciToolStripMenuItem, this.qaToolStripMenuItem, this.productionToolStripMenuItem, this.hotProdToolsStripMenuItem })
      {
        item.Checked = string.Equals((string)item.Tag, current, StringComparison.OrdinalIgnoreCase);
      }
    }

    private void notifyIcon_MouseClick(object sender, MouseEventArgs e)
    {
      // Mono reports a left click on the tray icon as Left|Right.
      if ((e.Button & MouseButtons.Left) != MouseButtons.Left)
      {
        return;
      }

      if (_connectivity == Connectivity.Connected)
        this.ShowUploadStatus();
      else
        this.ShowDisconnectedDialog();
    }

    private void signInToolStripMenuItem_Click(object sender, EventArgs e)
    {
      _presenter.SendSignOnCommand();
    }

    private void signOffToolStripMenuItem_Click(object sender, EventArgs e)
    {
      _presenter.SendSignOffCommand();
    }

    private void uploadStatusToolStripMenuItem_Click(object sender, EventArgs e)
    {
      this.ShowUploadStatus();
    }

    private void openTimerToolStripMenuItem_Click(object sender, EventArgs e)
    {
      try
      {
        this.OpenTimers();
      }
      catch (Exception ex)
      {
        Context.Current.Logger.Error("The timers could not be opened.", ex);
        MellaLor.Utilities.UI.PaMessageBox.ShowError(_presenter.GetResourceByKey("DAV.SysTray.SysTrayForm.Error.TimersInitialization"));
      }
    }

    private void quickBooksToolStripMenuItem_Click(object sender, EventArgs e)
    {
      _qbServiceAccessor.LoadQBManager();
    }

    private void changeUpdaterPreferencesToolStripMenuItem_Click(object sender, EventArgs e)
    {
      _presenter.LaunchWestUpdaterPreferences();
    }

    private void connectToolsStripMenuItem_Click(object sender, EventArgs e)
    {
      _presenter.SendConnectMessage();
    }

    private void disconnectToolsStripMenuItem_Click(object sender, EventArgs e)
    {
      _presenter.SendDisconnectMessage();
    }

    /// <summary>
    /// The environment name is the item's Tag. Switching signs off and on again and takes a
    /// moment, so it runs off the UI thread.
    /// </summary>
    private void targetEnvironmentToolStripMenuItem_Click(object sender, EventArgs e)
    {
      string environment = (string)((ToolStripItem)sender).Tag;
      Task.Run(() => _presenter.ChangeTargetEnvironment(environment));
    }

    private void exitSystrayToolStripMenuItem_Click(object sender, EventArgs e)
    {
      _presenter.ShutdownRequested();
    }

    #endregion

    #region Helpers

    /// <summary>
    /// The agent's upload states as the upload list knows them: queued, started and failed
    /// uploads arrive as Queued, InProgress and Error.
    /// </summary>
    internal static ProgressInformation.ProgressType TrayProgressType(ProgressInformation.ProgressType progressType)
    {
      switch (progressType)
      {
        case ProgressInformation.ProgressType.Queued:
          return ProgressInformation.ProgressType.InProgress;
        case ProgressInformation.ProgressType.InProgress:
          return ProgressInformation.ProgressType.InitProgress;
        case ProgressInformation.ProgressType.Error:
          return ProgressInformation.ProgressType.Fail;
        default:
          return progressType;
      }
    }

    private static Connectivity ToConnectivity(ConnectionStatus status)
    {
      switch (status)
      {
        case ConnectionStatus.Connected:
          return Connectivity.Connected;
        case ConnectionStatus.Connecting:
          return Connectivity.Connecting;
        default:
          return Connectivity.ADCDisconnected;
      }
    }

    /// <summary>
    /// The sign-on service of the production environments, else that of QA (as the agent does).
    /// </summary>
    private static OnePassEnvironment CosiEnvironment(string targetEnvironment)
    {
      return targetEnvironment == "PROD" || targetEnvironment == "HOTPROD" ? OnePassEnvironment.Live : OnePassEnvironment.QA;
    }

    private void OnChangeUploadIcon(UploadIconType iconType)
    {
      this.OnUiThread(() =>
      {
        _uploadIcon = iconType;
        this.UpdateTrayIcon();
      });
    }

    /// <summary>
    /// A failed or running upload shows over the connection state.
    /// </summary>
    private void UpdateTrayIcon()
    {
      Icon icon;
      if (_uploadIcon == UploadIconType.Fail)
        icon = Properties.Resources.tray_failed;
      else if (_uploadIcon == UploadIconType.InProgress)
        icon = Properties.Resources.tray_uploading;
      else if (_connectivity == Connectivity.Connected)
        icon = Properties.Resources.tray_connected;
      else if (_connectivity == Connectivity.Connecting)
        icon = Properties.Resources.tray_connecting;
      else
        icon = Properties.Resources.tray_disconnected;
      this.notifyIcon.Icon = icon;

      // The tip names the state when offline, in the words of the connect and sign-in boxes.
      string tip = this.notifyIcon.BalloonTipTitle;
      if (_connectivity == Connectivity.Connecting)
        tip += " - " + _presenter.GetResourceByKey("DAV.SysTray.ConnectBox.TitleTryingToConnect");
      else if (_connectivity != Connectivity.Connected)
        tip += " - " + _presenter.GetResourceByKey(_presenter.UserHasSignedOff ? "DAV.SysTray.SignInBox.TitleNotSignedIn" : "DAV.SysTray.ConnectBox.TitleNotSignedIn");
      this.notifyIcon.Text = tip.Length > 63 ? tip.Substring(0, 63) : tip;
    }

    private void OnUiThread(Action action)
    {
      if (this.IsDisposed)
      {
        return;
      }

      if (this.InvokeRequired)
        this.BeginInvoke(action);
      else
        action();
    }

    private static bool IsOpen(Form form)
    {
      return form != null && !form.IsDisposed;
    }

    private static void CloseBox(Form form)
    {
      if (IsOpen(form))
      {
        form.Close();
      }
    }

    #endregion
  }
}
