/*
 * Shows a borderless window, kept out of the taskbar, that lists uploads reported through
 * SetProgress. It keeps one UploadBox per uid in either the in-progress dictionary or the failed
 * dictionary, and in the matching collapsible section. After each change,
 * RaiseUploadIconChangeEvent works out which sections, buttons and labels are visible, and it
 * raises ChangeUploadIcon only when the icon state kept in _currentIcon changes. Cancel requests
 * from item buttons, "cancel all" and "clear errors" leave through CancelUpload as lists of uids.
 * An item's own close event removes it from both dictionaries. Connection changes from the
 * presenter enable or disable cancelling, and User32 calls are wrapped so that managed fallbacks
 * run where User32 cannot be loaded.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using MellaLor.SysTray.BusinessLogic;
using MellaLor.Utilities.ElvoLix.Notifications;
using MellaLor.Utilities.Jabber.Messages;

namespace MellaLor.SysTray.UI
{
	public class NotificationBox : Form
	{
		/// <summary>
		/// Sending WM_NCLBUTTONDOWN with HT_CAPTION makes Windows treat a left press as a press on
		/// the caption, which lets this borderless form be dragged.
		/// </summary>
		private const int WM_NCLBUTTONDOWN = 0xA1;
		private const int HT_CAPTION = 2;
		
		/// <summary>
		/// The presenter supplies translated strings, the connection status, the sign-off flag and
		/// the connection-changed event; that subscription is removed again on FormClosed.
		/// </summary>
		private readonly SysTrayPresenter _presenter;
		/// <summary>
		/// A uid is kept in at most one of these two dictionaries: SetProgress moves a box from
		/// _uploadList to _failedList on Fail, and Control_OnItemClose removes the uid from both.
		/// </summary>
		private readonly Dictionary<String, UploadBox> _uploadList = new Dictionary<string, UploadBox>();
		private readonly Dictionary<String, UploadBox> _failedList = new Dictionary<string, UploadBox>();

		public delegate void ChangeUploadIconhandler(SysTrayForm.UploadIconType iconType);

		public event ChangeUploadIconhandler ChangeUploadIcon;

		public delegate void CancelUploadHandler(List<String> uidList);

		public event CancelUploadHandler CancelUpload;

		/// <summary>
		/// True for both InProgress and Fail, so failed items left on the list still count as
		/// uploading.
		/// </summary>
		public bool IsUploading { get { return _currentIcon != SysTrayForm.UploadIconType.None; } }

		private string _formCaption;
		/// <summary>
		/// Last icon state announced through ChangeUploadIcon; each raise compares against it
		/// first, so the event fires only on transitions.
		/// </summary>
		private SysTrayForm.UploadIconType _currentIcon;

		/// <summary>
		/// Seeded from the presenter so that a first notification repeating the current status is
		/// ignored by OnConnectionChanged.
		/// </summary>
		private ConnectionStatus _latestConnectionStatus;

		/// <summary>
		/// InitializeComponent must run before ApplyTranslation and AddItem because it creates the
		/// controls they use; the clear-errors link becomes the first item of the failed section.
		/// </summary>
		public NotificationBox( SysTrayPresenter presenter )
		{
			_presenter = presenter;
			_latestConnectionStatus = presenter.ConnectionStatus;
			InitializeComponent();
			ApplyTranslation();
			collapsibleSectionFail.AddItem(linkLableClearErrors);
			SetNotificationBoxEventHandlers(true);
		}

		private void ApplyTranslation()
		{
			labelEmpty.Text = _presenter.GetResourceByKey( "DAV.SysTray.NotificationBox.LabelEmpty" );
			// _formCaption keeps the header text without a count so UpdateDisplayCount can append
			// "(n)" to it each time.
			labelHeader.Text = _formCaption = _presenter.GetResourceByKey( "DAV.SysTray.NotificationBox.LabelHeader" );
			button_ClearAll.Text = _presenter.GetResourceByKey( "DAV.SysTray.NotificationBox.CancelUploads" );
			collapsibleSectionUpload.SetHeaderText( _presenter.GetResourceByKey( "DAV.SysTray.NotificationBox.Uploading" ) );
			collapsibleSectionFail.SetHeaderText( _presenter.GetResourceByKey("DAV.SysTray.NotificationBox.Failed") );
			linkLableClearErrors.Text = _presenter.GetResourceByKey( "DAV.SysTray.NotificationBox.ClearErrors" );
			buttonListErrors.Text = _presenter.GetResourceByKey( "DAV.SysTray.NotificationBox.ListErrors" );
			lblSearchDelay.Text = _presenter.GetResourceByKey( "DAV.SysTray.NotificationBox.SearchDelayMessage" );
		}

		private void NotificationBox_Activated(object sender, EventArgs e)
		{
			UpdateDisplayCount();
			Activate();
		}

		public int Count
		{
			get
			{
				// Excludes boxes whose status is Failed, unlike the header, which counts all of
				// _uploadList: three boxes with one Failed give Count 2 but a header count of 3.
				return _uploadList.Values.Count(i => i.ItemStatus != UploadBox.Status.Failed);
			}
		}

		protected override CreateParams CreateParams
		{
			get
			{
				CreateParams result = base.CreateParams;
				const int CP_NOCLOSE_BUTTON = 0x200;

				// 0x200 is the CS_NOCLOSE class style, which disables Close on the window menu.
				result.ClassStyle |= CP_NOCLOSE_BUTTON;
				return result;
			}
		}

		[DllImport("User32.dll", CharSet = CharSet.Unicode, EntryPoint = "SendMessage")]
		static extern int SendMessageNative(IntPtr hWnd, int Msg, int wParam, int lParam);

		[DllImport("User32.dll", SetLastError = true, EntryPoint = "ReleaseCapture")]
		private static extern bool ReleaseCaptureNative();

		// Mono has no User32 (EntryPointNotFound/DllNotFound, both TypeLoadExceptions): the guards
		// below keep what the calls are for, or skip them where nothing depends on them.
		private static bool ReleaseCapture()
		{
			// Returns false where User32 is missing; callers ignore the result.
			try { return ReleaseCaptureNative(); }
			catch (TypeLoadException) { return false; }
		}

		// Without User32 the caption drag is done here: the form follows the mouse until the
		// button is let go, as Windows does for WM_NCLBUTTONDOWN on the caption.
		int SendMessage(IntPtr hWnd, int Msg, int wParam, int lParam)
		{
			try { return SendMessageNative(hWnd, Msg, wParam, lParam); }
			catch (TypeLoadException)
			{
				var start = Cursor.Position;
				var origin = Location;
				// The loop runs only for WM_NCLBUTTONDOWN, and any other message returns 0 at
				// once; with origin (100,50), start (200,80) and cursor (230,70) the form moves to
				// (130,40), while DoEvents keeps painting and the 10 ms sleep paces the loop.
				while (Msg == WM_NCLBUTTONDOWN && (Control.MouseButtons & MouseButtons.Left) != 0)
				{
					Location = new Point(origin.X + Cursor.Position.X - start.X, origin.Y + Cursor.Position.Y - start.Y);
					Application.DoEvents();
					Thread.Sleep(10);
				}
				return 0;
			}
		}

		/// <summary>
		/// Handlers run synchronously on the caller's thread; with no subscriber nothing happens.
		/// </summary>
		private void OnChangeUploadIcon(SysTrayForm.UploadIconType iconType)
		{
			if(ChangeUploadIcon != null) ChangeUploadIcon(iconType);
		}

		/// <summary>
		/// May run on a thread-pool thread when called from button_CancelAll_Click, so handlers
		/// cannot assume the UI thread.
		/// </summary>
		private void OnCancelUpload(List<String> uidList)
		{
			if (CancelUpload != null) CancelUpload(uidList);
		}

		[DllImport("User32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
		private static extern IntPtr FindWindowEx(IntPtr hwndParent, IntPtr hwndChildAfter, string lpszClass, string lpszWindow);

		/// <summary>
		/// This string overload is used with WM_SETTEXT for Notepad's edit control and has no
		/// User32 guard.
		/// </summary>
		[DllImport("User32.dll", CharSet = CharSet.Unicode)]
		static extern int SendMessage(IntPtr hWnd, int uMsg, int wParam, string lParam);

		[DllImport("User32.dll", EntryPoint = "LockWindowUpdate")]
		private static extern bool LockWindowUpdateNative(IntPtr hWndLock);

		// Without User32 the panel is redrawn as the boxes move; nothing else depends on the lock.
		private static bool LockWindowUpdate(IntPtr hWndLock)
		{
			try { return LockWindowUpdateNative(hWndLock); }
			catch (TypeLoadException) { return false; }
		}

		/// <summary>
		/// An unknown uid with any type except CloseProgress gets a new queued box: InProgress
		/// leaves it queued, InitProgress starts it, Fail files it as failed, and any other type
		/// disposes it. A known uid is found by control name across nested controls, and its box is
		/// updated in place.
		/// </summary>
		public void SetProgress(ProgressInformation.ProgressType progressType, string fileName, string uid, string message)
		{
			// Every exit must unlock with IntPtr.Zero, which is why the early return below unlocks
			// too.
			LockWindowUpdate(flowLayoutPanelParent.Handle);
			if (progressType != ProgressInformation.ProgressType.CloseProgress && !_uploadList.ContainsKey(uid) && !_failedList.ContainsKey(uid))
			{
				var upBox = new UploadBox(uid ){ TabStop = false };
				upBox.CancelButtonClicked += Control_OnCancelButtonClicked;
				upBox.OnClose += Control_OnItemClose;
				upBox.ItemQueued(fileName);

				if(progressType == ProgressInformation.ProgressType.InProgress)
				{
					_uploadList.Add(uid, upBox);
					collapsibleSectionUpload.AddItem(upBox);
				}
				else if (progressType == ProgressInformation.ProgressType.InitProgress)
				{
					upBox.ItemProgress();

					_uploadList.Add(uid, upBox);
					collapsibleSectionUpload.AddItem(upBox);
				}
				else if (progressType == ProgressInformation.ProgressType.Fail)
				{
					upBox.ItemFailed(message);

					_failedList.Add(uid, upBox);
					collapsibleSectionFail.AddItem(upBox);
				}
				else
				{
					upBox.Dispose();
				}
			}
			else
			{
				var matches = Controls.Find(uid, true);
				// When nothing has that name, for example CloseProgress for a uid that was never
				// added, the method returns without touching the count or icon.
				if (matches.Length == 0)
				{
					LockWindowUpdate(IntPtr.Zero);
					return;
				}
				var upBox = matches[0] as UploadBox;
				if (progressType == ProgressInformation.ProgressType.Success)
				{
					upBox.ItemSucceded();
				}
				else if (progressType == ProgressInformation.ProgressType.Fail)
				{
					// Moves the box from the upload section to the failed one; the ContainsKey
					// check keeps a repeated Fail from adding the same key twice, which
					// Dictionary.Add would reject.
					_uploadList.Remove(uid);
					collapsibleSectionUpload.RemoveItem(upBox);

					upBox.ItemFailed(message);
					if (!_failedList.ContainsKey(uid))
					{
						_failedList.Add(uid, upBox);
						collapsibleSectionFail.AddItem(upBox);
					}
				}
				else if(progressType == ProgressInformation.ProgressType.InitProgress)
				{
					upBox.ItemProgress();
				}
				else if(progressType == ProgressInformation.ProgressType.CloseProgress)
				{
					upBox.ItemClose();
				}
			}

			UpdateDisplayCount();
			RaiseUploadIconChangeEvent(progressType);
			
			LockWindowUpdate(IntPtr.Zero);
		}

		/// <summary>
		/// Fail takes precedence over InProgress, and InProgress is only chosen for InitProgress or
		/// InProgress calls. With one failed and one uploading, the icon is Fail; after clearing
		/// errors (default None) it stays Fail until the next progress call sets InProgress, and it
		/// becomes None once both lists are empty.
		/// </summary>
		private void RaiseUploadIconChangeEvent(ProgressInformation.ProgressType progressType = ProgressInformation.ProgressType.None)
		{
			if (_failedList.Count > 0)
			{
				collapsibleSectionFail.Visible = true;
				buttonListErrors.Visible = true;
				labelEmpty.Visible = false;

				if (_currentIcon != SysTrayForm.UploadIconType.Fail)
				{
					OnChangeUploadIcon(SysTrayForm.UploadIconType.Fail);
					_currentIcon = SysTrayForm.UploadIconType.Fail;
				}
			}
			else
			{
				collapsibleSectionFail.Visible = false;
				buttonListErrors.Visible = false;
			}
				
			if( _uploadList.Count > 0 )
			{
				collapsibleSectionUpload.Visible = true;
				labelEmpty.Visible = false;
				button_ClearAll.Visible = true;

				if (_failedList.Count > 0)
				{
					if (_currentIcon != SysTrayForm.UploadIconType.Fail)
					{
						OnChangeUploadIcon(SysTrayForm.UploadIconType.Fail);
						_currentIcon = SysTrayForm.UploadIconType.Fail;
					}
				}
				else if (_currentIcon != SysTrayForm.UploadIconType.InProgress &&
					(progressType == ProgressInformation.ProgressType.InitProgress || progressType == ProgressInformation.ProgressType.InProgress))
				{
					OnChangeUploadIcon(SysTrayForm.UploadIconType.InProgress);
					_currentIcon = SysTrayForm.UploadIconType.InProgress;
				}
			}
			else
			{
				collapsibleSectionUpload.Visible = false;
				button_ClearAll.Visible = false;
			}

			// The empty label shows only when both lists are empty, and the search-delay label
			// whenever any item remains.
			if (_uploadList.Count == 0 && _failedList.Count == 0)
			{
				labelEmpty.Visible = true;
				lblSearchDelay.Visible = false;

				if (_currentIcon != SysTrayForm.UploadIconType.None)
				{
					OnChangeUploadIcon(SysTrayForm.UploadIconType.None);
					_currentIcon = SysTrayForm.UploadIconType.None;
				}
			}
			else
			{
				lblSearchDelay.Visible = true;
			}
		}

		private void button_CancelAll_Click(object sender, EventArgs e)
		{
			// First closes items already Canceled, then cancels Queued ones; items in other states
			// are left alone. ToList and ToDictionary take snapshots so the loops do not enumerate
			// _uploadList itself.
			_uploadList.Values.Where(item => item.ItemStatus == UploadBox.Status.Canceled).ToList().ForEach(item => item.ItemClose());
			var cancelList = _uploadList.Where(kvp => kvp.Value.ItemStatus == UploadBox.Status.Queued)
				.ToDictionary(kvp => kvp.Key, kvp => kvp.Value);

			foreach(var item in cancelList.Values)
			{
				item.ItemCanceled();
			}

			// The cancelled uids are reported on a thread-pool task, so this click returns without
			// waiting for the handlers.
			Task.Factory.StartNew(() =>
			{
				OnCancelUpload(cancelList.Keys.ToList());
			});

			RaiseUploadIconChangeEvent();
		}

		private void link_ClearAllErrors_Click(object sender, EventArgs e)
		{
			// Reports every failed uid synchronously, then clicks each box's cancel button on a
			// copy, so entries can leave _failedList during the loop.
			OnCancelUpload(_failedList.Keys.ToList());

			var failedList = new Dictionary<String, UploadBox>( _failedList);
			foreach (var control in failedList)
			{
				control.Value.button_Cancel_Click(sender, e);
			}

			UpdateDisplayCount();
			RaiseUploadIconChangeEvent();
		}

		private void buttonListErrors_click(object sender, EventArgs e)
		{
			// Builds one "file | message" line per failed item.
			var sb = new StringBuilder();
			foreach(var control in _failedList.Values)
			{
				sb.Append(control.FileName);
				sb.Append(" | ");
				sb.Append(control.ErrorMessage);
				sb.Append(Environment.NewLine);
			}

			Process proc = null;
			// If Notepad cannot be started, the list opens in ShowErrorList; otherwise, after
			// input idle, the text goes into Notepad's "Edit" child through WM_SETTEXT (0x000C).
			try { proc = Process.Start("notepad.exe"); }
			catch (Win32Exception) { ShowErrorList(sb.ToString()); } // no Notepad (Mono): a window of our own
			if (proc != null)
			{
				proc.WaitForInputIdle();

				IntPtr child = FindWindowEx(proc.MainWindowHandle, new IntPtr(0), "Edit", null);
				SendMessage(child, 0x000C, 0, sb.ToString());
			}
		}

		private void ShowErrorList(string text)
		{
			// A modeless 500×300 window with a read-only, scrollable text box, titled with the
			// translated header.
			var list = new Form { Text = _formCaption, Size = new Size(500, 300), StartPosition = FormStartPosition.CenterScreen };
			list.Controls.Add(new TextBox { Dock = DockStyle.Fill, Multiline = true, ReadOnly = true, ScrollBars = ScrollBars.Both, Text = text });
			list.Show();
		}

		private void UpdateDisplayCount()
		{
			// For example, three boxes in the upload list give "caption (3)"; failed-list boxes
			// are not counted.
			labelHeader.Text = string.Format( "{0} ({1})", _formCaption, _uploadList.Count );
		}

		// the cancel button has been clicked
		private void Control_OnCancelButtonClicked(UploadBox control)
		{
			// A second click on a Canceled or Failed item dismisses it; a Queued item is marked
			// Canceled and its uid reported; any other item is only marked Canceled, and nothing
			// is reported.
			if (control.ItemStatus == UploadBox.Status.Canceled || control.ItemStatus == UploadBox.Status.Failed)
			{
				control.ItemClose();
				return;
			}
			else
			{
				if (control.ItemStatus == UploadBox.Status.Queued)
				{
					control.ItemCanceled();

					OnCancelUpload(new List<String>{control.ItemID} );
				}
				else
				{
					control.ItemStatus = UploadBox.Status.Canceled;
				}
			}

			// The icon is refreshed here only when both lists are already empty.
			if (_uploadList.Count == 0 && _failedList.Count == 0)
			{
				RaiseUploadIconChangeEvent();
			}
			
		}

		/// <summary>
		/// Called with true from the constructor and with false on FormClosed, so the presenter
		/// drops its reference to this form's handler.
		/// </summary>
		private void SetNotificationBoxEventHandlers(bool set)
		{
			if (set)
			{
				MouseDown += NotificationBox_MouseDown;
				FormClosed += NotificationBox_Closed;
				labelHeader.MouseDown += labelHeader_MouseDown;
				_presenter.OnConnectionChanged += OnConnectionChanged;
			}
			else
			{
				MouseDown -= NotificationBox_MouseDown;
				FormClosed -= NotificationBox_Closed;
				labelHeader.MouseDown -= labelHeader_MouseDown;
				_presenter.OnConnectionChanged -= OnConnectionChanged;
			}
		}

		public void RemoveUploadBoxes()
		{
			// Clear also removes the clear-errors link, so it is added back first; the boxes are
			// dropped without reporting any cancel.
			collapsibleSectionFail.Clear();
			collapsibleSectionFail.AddItem(linkLableClearErrors);
			collapsibleSectionUpload.Clear();

			_failedList.Clear();
			_uploadList.Clear();

			UpdateDisplayCount();
			RaiseUploadIconChangeEvent();
			button_ClearAll.Enabled = true;
		}

		/// <summary>
		/// Disables cancel-all and the items of both sections while disconnected.
		/// </summary>
		private void EnableCancellation( bool isEnable )
		{
			button_ClearAll.Enabled = isEnable;
			collapsibleSectionFail.EnableItems(isEnable);
			collapsibleSectionUpload.EnableItems(isEnable);
		}

		// Control was closed - remove it from our selection
		private void Control_OnItemClose(UploadBox control)
		{
			// Removes the uid from both dictionaries and unhooks the box's events; passing
			// CloseProgress means this refresh never switches the icon to InProgress.
			var key = control.ItemID;

			_uploadList.Remove( key );
			_failedList.Remove(key);

			control.CancelButtonClicked -= Control_OnCancelButtonClicked;
			control.OnClose -= Control_OnItemClose;

			collapsibleSectionUpload.RemoveItem( control );
			if(control.ItemStatus == UploadBox.Status.Failed)
				collapsibleSectionFail.RemoveItem( control );

			UpdateDisplayCount();
			RaiseUploadIconChangeEvent(ProgressInformation.ProgressType.CloseProgress);
		}

		private void pictureBox1_Click(object sender, EventArgs e)
		{
			this.Hide();
		}

		/// <summary>
		/// Left presses on the form background and on the header both start a caption drag.
		/// </summary>
		private void NotificationBox_MouseDown(object sender, MouseEventArgs e)
		{
			if (e.Button == MouseButtons.Left)
			{
				ReleaseCapture();
				SendMessage(this.Handle, WM_NCLBUTTONDOWN, HT_CAPTION, 0);
			}
		}

		private void labelHeader_MouseDown( object sender, MouseEventArgs e )
		{
			if( e.Button == MouseButtons.Left )
			{
				ReleaseCapture();
				SendMessage( Handle, WM_NCLBUTTONDOWN, HT_CAPTION, 0 );
			}
		}

		private void NotificationBox_Closed(object sender, FormClosedEventArgs e)
		{
			SetNotificationBoxEventHandlers(false);
		}

		private void OnConnectionChanged( ConnectionStatus status )
		{
			// Acts only on a real change and only while the user has not signed off; the status is
			// recorded in every case.
			if (status != _latestConnectionStatus)
			{
				if (!_presenter.UserHasSignedOff)
				{
					var isConnected = (status == ConnectionStatus.Connected);

					// Only EnableCancellation is marshalled to the UI thread; the icon event below
					// is raised on the notifying thread.
					if (InvokeRequired)
					{
						BeginInvoke(new Action(() => EnableCancellation(isConnected)));
					}
					else
					{
						EnableCancellation(isConnected);
					}

					// On reconnect the current non-None icon is raised again, even though
					// _currentIcon has not changed.
					if (isConnected && _currentIcon != SysTrayForm.UploadIconType.None)
					{
						OnChangeUploadIcon(_currentIcon);
					}
				}
			}
			_latestConnectionStatus = status;
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		/// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Windows Form Designer generated code

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(NotificationBox));
			this.labelHeader = new System.Windows.Forms.Label();
			this.flowLayoutPanelParent = new System.Windows.Forms.Panel();
			this.linkLableClearErrors = new System.Windows.Forms.LinkLabel();
			this.labelEmpty = new System.Windows.Forms.Label();
			this.button_ClearAll = new System.Windows.Forms.Button();
			this.pictureBox1 = new System.Windows.Forms.PictureBox();
			this.backPanel = new System.Windows.Forms.Panel();
			this.lblSearchDelay = new System.Windows.Forms.Label();
			this.buttonListErrors = new System.Windows.Forms.Button();
			this.collapsibleSectionUpload = new MellaLor.SysTray.UI.CollapsibleSection();
			this.collapsibleSectionFail = new MellaLor.SysTray.UI.CollapsibleSection();
			this.flowLayoutPanelParent.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
			this.backPanel.SuspendLayout();
			this.SuspendLayout();
			// 
			// labelHeader
			// 
			this.labelHeader.Font = new System.Drawing.Font("Microsoft Sans Serif", 10F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.labelHeader.ForeColor = System.Drawing.Color.White;
			this.labelHeader.Location = new System.Drawing.Point(6, 6);
			this.labelHeader.Name = "labelHeader";
			this.labelHeader.Size = new System.Drawing.Size(370, 17);
			this.labelHeader.TabIndex = 0;
			this.labelHeader.UseMnemonic = false;
			// 
			// flowLayoutPanelParent
			// 
			this.flowLayoutPanelParent.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.flowLayoutPanelParent.AutoScroll = true;
			this.flowLayoutPanelParent.Controls.Add(this.collapsibleSectionUpload);
			this.flowLayoutPanelParent.Controls.Add(this.collapsibleSectionFail);
			this.flowLayoutPanelParent.Location = new System.Drawing.Point(6, 50);
			this.flowLayoutPanelParent.Name = "flowLayoutPanelParent";
			this.flowLayoutPanelParent.Size = new System.Drawing.Size(386, 238);
			this.flowLayoutPanelParent.TabIndex = 6;
			// 
			// linkLableClearErrors
			// 
			this.linkLableClearErrors.BackColor = System.Drawing.Color.Transparent;
			this.linkLableClearErrors.Dock = System.Windows.Forms.DockStyle.Top;
			this.linkLableClearErrors.Location = new System.Drawing.Point(3, 0);
			this.linkLableClearErrors.Name = "linkLableClearErrors";
			this.linkLableClearErrors.Size = new System.Drawing.Size(250, 13);
			this.linkLableClearErrors.TabIndex = 3;
			this.linkLableClearErrors.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			this.linkLableClearErrors.Click += new System.EventHandler(this.link_ClearAllErrors_Click);
			// 
			// labelEmpty
			// 
			this.labelEmpty.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.labelEmpty.Font = new System.Drawing.Font("Microsoft Sans Serif", 10F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.labelEmpty.Location = new System.Drawing.Point(6, 25);
			this.labelEmpty.Name = "labelEmpty";
			this.labelEmpty.Size = new System.Drawing.Size(386, 17);
			this.labelEmpty.TabIndex = 1;
			this.labelEmpty.TextAlign = System.Drawing.ContentAlignment.TopCenter;
			this.labelEmpty.UseMnemonic = false;
			// 
			// button_ClearAll
			// 
			this.button_ClearAll.BackColor = System.Drawing.Color.Black;
			this.button_ClearAll.ForeColor = System.Drawing.Color.White;
			this.button_ClearAll.Location = new System.Drawing.Point(285, 25);
			this.button_ClearAll.Name = "button_ClearAll";
			this.button_ClearAll.Size = new System.Drawing.Size(107, 20);
			this.button_ClearAll.TabIndex = 3;
			this.button_ClearAll.UseVisualStyleBackColor = false;
			this.button_ClearAll.Visible = false;
			this.button_ClearAll.Click += new System.EventHandler(this.button_CancelAll_Click);
			// 
			// pictureBox1
			// 
			this.pictureBox1.Image = ((System.Drawing.Image)(resources.GetObject("pictureBox1.Image")));
			this.pictureBox1.Location = new System.Drawing.Point(387, 7);
			this.pictureBox1.Name = "pictureBox1";
			this.pictureBox1.Size = new System.Drawing.Size(15, 14);
			this.pictureBox1.TabIndex = 4;
			this.pictureBox1.TabStop = false;
			this.pictureBox1.Click += new System.EventHandler(this.pictureBox1_Click);
			// 
			// backPanel
			// 
			this.backPanel.BackColor = System.Drawing.SystemColors.ControlLightLight;
			this.backPanel.Controls.Add(this.lblSearchDelay);
			this.backPanel.Controls.Add(this.buttonListErrors);
			this.backPanel.Controls.Add(this.button_ClearAll);
			this.backPanel.Controls.Add(this.labelEmpty);
			this.backPanel.Controls.Add(this.flowLayoutPanelParent);
			this.backPanel.Location = new System.Drawing.Point(4, 29);
			this.backPanel.Name = "backPanel";
			this.backPanel.Size = new System.Drawing.Size(398, 288);
			this.backPanel.TabIndex = 5;
			// 
			// lblSearchDelay
			// 
			this.lblSearchDelay.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.lblSearchDelay.Location = new System.Drawing.Point(6, 7);
			this.lblSearchDelay.Name = "lblSearchDelay";
			this.lblSearchDelay.Size = new System.Drawing.Size(386, 13);
			this.lblSearchDelay.TabIndex = 5;
			this.lblSearchDelay.UseMnemonic = false;
			this.lblSearchDelay.Visible = false;
			// 
			// buttonListErrors
			// 
			this.buttonListErrors.BackColor = System.Drawing.Color.Black;
			this.buttonListErrors.ForeColor = System.Drawing.Color.White;
			this.buttonListErrors.Location = new System.Drawing.Point(172, 25);
			this.buttonListErrors.Name = "buttonListErrors";
			this.buttonListErrors.Size = new System.Drawing.Size(107, 20);
			this.buttonListErrors.TabIndex = 4;
			this.buttonListErrors.UseVisualStyleBackColor = false;
			this.buttonListErrors.Visible = false;
			this.buttonListErrors.Click += new System.EventHandler(this.buttonListErrors_click);
			// 
			// collapsibleSectionUpload
			// 
			this.collapsibleSectionUpload.AutoSize = true;
			this.collapsibleSectionUpload.Dock = System.Windows.Forms.DockStyle.Top;
			this.collapsibleSectionUpload.LabelTitle = "";
			this.collapsibleSectionUpload.Location = new System.Drawing.Point(0, 32);
			this.collapsibleSectionUpload.Name = "collapsibleSectionUpload";
			this.collapsibleSectionUpload.Padding = new System.Windows.Forms.Padding(2, 4, 2, 2);
			this.collapsibleSectionUpload.Size = new System.Drawing.Size(386, 32);
			this.collapsibleSectionUpload.TabIndex = 1;
			this.collapsibleSectionUpload.Visible = false;
			// 
			// collapsibleSectionFail
			// 
			this.collapsibleSectionFail.AutoSize = true;
			this.collapsibleSectionFail.Dock = System.Windows.Forms.DockStyle.Top;
			this.collapsibleSectionFail.LabelTitle = "";
			this.collapsibleSectionFail.Location = new System.Drawing.Point(0, 0);
			this.collapsibleSectionFail.Name = "collapsibleSectionFail";
			this.collapsibleSectionFail.Padding = new System.Windows.Forms.Padding(2, 4, 2, 2);
			this.collapsibleSectionFail.Size = new System.Drawing.Size(386, 32);
			this.collapsibleSectionFail.TabIndex = 0;
			this.collapsibleSectionFail.Visible = false;
			// 
			// NotificationBox
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.BackColor = System.Drawing.Color.Black;
			this.ClientSize = new System.Drawing.Size(408, 320);
			this.Controls.Add(this.backPanel);
			this.Controls.Add(this.pictureBox1);
			this.Controls.Add(this.labelHeader);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
			this.Name = "NotificationBox";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
			this.Text = "NotificationBox";
			this.Activated += new System.EventHandler(this.NotificationBox_Activated);
			this.flowLayoutPanelParent.ResumeLayout(false);
			this.flowLayoutPanelParent.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
			this.backPanel.ResumeLayout(false);
			this.ResumeLayout(false);

		}

		#endregion

		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.Label labelHeader;
		/// <summary>
		/// This panel's handle is the one locked during SetProgress, and it holds both collapsible
		/// sections.
		/// </summary>
		private System.Windows.Forms.Panel flowLayoutPanelParent;
		private System.Windows.Forms.Button button_ClearAll;
		private System.Windows.Forms.PictureBox pictureBox1;
		private System.Windows.Forms.Label labelEmpty;
		private System.Windows.Forms.Panel backPanel;
		private System.Windows.Forms.Button buttonListErrors;
		private CollapsibleSection collapsibleSectionFail;
		private CollapsibleSection collapsibleSectionUpload;
		private System.Windows.Forms.LinkLabel linkLableClearErrors;
		private System.Windows.Forms.Label lblSearchDelay;
	}
}
