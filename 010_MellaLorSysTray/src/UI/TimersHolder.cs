/*
 * Shows a borderless tray window that lists the user's time-and-billing timers and lets them
 * create, open and remove timers. The constructor subscribes to the static TimersCollection events
 * and starts a background load. FinishTimerSetup then creates a first timer if none exist and lays
 * out the timers recorded on earlier days. Timers raised outside a New Timer click are grouped by
 * day in _oldTimersListDictionary until AddOldTimersToUI adds them, with date sub-headers, to the
 * flow panel. Background-thread helpers marshal every control change onto the UI thread and wait
 * for it, so the panel order matches call order. ShowDetailsPage swaps the list for a TimerDetail
 * panel in the hidden panel2.
 */
using MellaLor.SysTray.BusinessLogic;
using MellaLor.SysTray.BusinessLogic.TimeAndBilling;
using MellaLor.Utilities;
using MellaLor.Utilities.ElvoLix.Calendar;
using MellaLor.Utilities.ElvoLix.FeaturesArea;
using MellaLor.Utilities.ElvoLix.Notifications;
using MellaLor.Utilities.ElvoLix.TimeAndBilling;
using MellaLor.Utilities.Services;
using MellaLor.Utilities.UI;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace MellaLor.SysTray.UI
{
    public class TimersHolder : Form
    {
        #region OnPaint-resize

        /// <summary>
        /// Height in pixels of the top and bottom strips that act as resize borders, since the form
        /// has no native frame.
        /// </summary>
        private const int cGrip = 4;
        /// <summary>
        /// Client rows below this value, and below the top grip, act as a title bar for dragging
        /// the window.
        /// </summary>
        private const int cCaption = 32;

        protected override void WndProc(ref Message m)
        {
            // The form is borderless, so answering WM_NCHITTEST is what lets Windows move and
            // resize it; width is also fixed by equal minimum and maximum widths, so only vertical
            // resizing is offered.
            if (m.Msg == 0x84)
            {   // Trap WM_NCHITTEST
                // Determine where the messages is 
                Point mouseCord;
                IntPtr mousePointer = m.LParam;
                // The low word of LParam is the screen X and the high word is the screen Y; they
                // are converted to client coordinates before testing.
                mouseCord = new Point(mousePointer.ToInt32() & 0xffff, m.LParam.ToInt32() >> 16);
                mouseCord = PointToClient(mouseCord);
                //Top of form
                if (mouseCord.Y < cGrip)
                {
                    m.Result = (IntPtr)(12);// value for top border resize
                    return;
                }
                //Form captionbar
                if (mouseCord.Y < cCaption)
                {
                    m.Result = (IntPtr)(2);// value for move form
                    return;
                }
                if (mouseCord.Y >= ClientSize.Height - cGrip)
                {
                    m.Result = (IntPtr)15;  // value for the bottom border
                    return;
                }
            }
            // Any point not in the three bands, or any other message, gets the default handling.
            base.WndProc(ref m);
        }

        #endregion

        #region Button Instantiations

        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.Button buttonNewTimer;
        private System.Windows.Forms.Label labelHeader;
        private System.Windows.Forms.Panel panelBackground;
        private System.Windows.Forms.PictureBox pictureBoxClose;
        private System.Windows.Forms.PictureBox pictureBoxMinimize; 
        private Panel panel1;
        private FlowLayoutPanel flowLayoutPanelTimersHolder;
        private Panel panel2;
        private LinkLabel linkLabelTnB;
        private LinkLabel linkLabelArrow;
        #endregion
        /// <summary>
        /// Every TimerListItem this form has created, used by removeTimer to find a control by
        /// TimerId and to number new control names.
        /// </summary>
        private List<TimerListItem> _timersList = new List<TimerListItem>();
        private SysTrayPresenter _presenter;
        private TimersCollection _timerCollection;
        /// <summary>
        /// Timers from the initial load, keyed by calendar day and sorted ascending by it; it is
        /// null except between AddTimerToList calls and the next AddOldTimersToUI.
        /// </summary>
        private SortedDictionary<DateTime, List<TimerListItem>> _oldTimersListDictionary;
        /// <summary>
        /// Date sub-header labels currently shown, checked by removeTimer to drop headers left
        /// without timers.
        /// </summary>
        private List<Label> dateSubHeaderList = new List<Label>();
        private MatterList _matterList;
        private TimeEntryPreference timeEntryPreference;
        /// <summary>
        /// Set while a background load is running so GetAllTimers does not start a second one.
        /// </summary>
        private bool _gettingTimers;

        #region Constructors
        public TimersHolder(SysTrayPresenter presenter)
        {
            _presenter = presenter;

            // The collection is built from the presenter's content service and the configured
            // timer interval multiplied by 60.
            _timerCollection = new TimersCollection(presenter.contentManagerService,
                                                    _presenter.TimeAndBillingFeatureEnabled.TimerInterval() * 60);
            InitializeComponent();
            flowLayoutPanelTimersHolder.HorizontalScroll.Maximum = 0;
            flowLayoutPanelTimersHolder.HorizontalScroll.Enabled = false;
            flowLayoutPanelTimersHolder.AutoScroll = true;
            
            ApplyTranslation();

            // The chronological firm preference chooses the entry mode passed to every
            // TimerListItem and TimerDetail this form builds.
            timeEntryPreference = _presenter.TimeAndBillingFeatureEnabled.TimerPreferenceChronological()
                              ? TimeEntryPreference.ChronologicalBased
                              : TimeEntryPreference.IntervalBased;
            
            var assembly = Assembly.GetEntryAssembly();
            var imageStream = assembly.GetManifestResourceStream("MellaLor.SysTray.UI.TR_logo.ico");

            if (imageStream != null)
                Icon = new Icon(imageStream);

            // These events are static, so every form instance must detach them again;
            // TimersHolder_FormClosed does so. Subscribing before GetAllTimers means any creation
            // raised by the load reaches OnTimerCreated.
            TimersCollection.TimerCreatedEvent += OnTimerCreated;
            TimersCollection.TimerSubmittedEvent += OnTimerSubmitted;
            TimersCollection.TimerDeletedEvent += OnTimerDeleted;
            
            // A newly created session triggers a fresh load through the same guarded path.
            _presenter.OnSessionCreated += () => GetAllTimers(true);
            GetAllTimers();
        }
        #endregion

        #region Windows Form Designer generated code

        /// <summary>
        /// The flow panel runs BottomUp without wrapping, so the first control added sits at the
        /// bottom and later ones stack above it. The form's top padding of 90 leaves room for the
        /// header panel while panel1 fills the rest, and panel2 covers the same area but stays
        /// hidden until a detail page is shown.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(TimersHolder));
            this.labelHeader = new System.Windows.Forms.Label();
            this.buttonNewTimer = new System.Windows.Forms.Button();
            this.panelBackground = new System.Windows.Forms.Panel();
            this.linkLabelArrow = new System.Windows.Forms.LinkLabel();
            this.linkLabelTnB = new System.Windows.Forms.LinkLabel();
            this.pictureBoxClose = new System.Windows.Forms.PictureBox();
            this.pictureBoxMinimize = new System.Windows.Forms.PictureBox();
            this.panel1 = new System.Windows.Forms.Panel();
            this.flowLayoutPanelTimersHolder = new System.Windows.Forms.FlowLayoutPanel();
            this.panel2 = new System.Windows.Forms.Panel();
            this.panelBackground.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBoxClose)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBoxMinimize)).BeginInit();
            this.panel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // labelHeader
            // 
            this.labelHeader.AutoSize = true;
            this.labelHeader.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(40)))), ((int)(((byte)(40)))), ((int)(((byte)(40)))));
            this.labelHeader.Font = new System.Drawing.Font("Microsoft Sans Serif", 15.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.labelHeader.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(255)))), ((int)(((byte)(144)))), ((int)(((byte)(0)))));
            this.labelHeader.Location = new System.Drawing.Point(4, 10);
            this.labelHeader.Name = "labelHeader";
            this.labelHeader.Size = new System.Drawing.Size(179, 25);
            this.labelHeader.TabIndex = 1;
            this.labelHeader.Text = "FIRM CENTRAL";
            // 
            // buttonNewTimer
            // 
            this.buttonNewTimer.BackColor = System.Drawing.SystemColors.Control;
            this.buttonNewTimer.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
            this.buttonNewTimer.Location = new System.Drawing.Point(273, 34);
            this.buttonNewTimer.Margin = new System.Windows.Forms.Padding(5);
            this.buttonNewTimer.Name = "buttonNewTimer";
            this.buttonNewTimer.Size = new System.Drawing.Size(84, 28);
            this.buttonNewTimer.TabIndex = 0;
            this.buttonNewTimer.Text = "New Timer";
            this.buttonNewTimer.UseVisualStyleBackColor = true;
            this.buttonNewTimer.Click += new System.EventHandler(this.buttonNewTimer_Click);
            // 
            // panelBackground
            // 
            this.panelBackground.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(40)))), ((int)(((byte)(40)))), ((int)(((byte)(40)))));
            this.panelBackground.Controls.Add(this.linkLabelArrow);
            this.panelBackground.Controls.Add(this.linkLabelTnB);
            this.panelBackground.Controls.Add(this.buttonNewTimer);
            this.panelBackground.Controls.Add(this.labelHeader);
            this.panelBackground.Location = new System.Drawing.Point(5, 23);
            this.panelBackground.Name = "panelBackground";
            this.panelBackground.Size = new System.Drawing.Size(373, 94);
            this.panelBackground.TabIndex = 3;
            // 
            // linkLabelArrow
            // 
            this.linkLabelArrow.ActiveLinkColor = System.Drawing.Color.FromArgb(((int)(((byte)(255)))), ((int)(((byte)(144)))), ((int)(((byte)(0)))));
            this.linkLabelArrow.AutoSize = true;
            this.linkLabelArrow.Font = new System.Drawing.Font("Microsoft Sans Serif", 15F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.linkLabelArrow.LinkArea = new System.Windows.Forms.LinkArea(0, 2);
            this.linkLabelArrow.LinkBehavior = System.Windows.Forms.LinkBehavior.HoverUnderline;
            this.linkLabelArrow.LinkColor = System.Drawing.Color.FromArgb(((int)(((byte)(255)))), ((int)(((byte)(144)))), ((int)(((byte)(0)))));
            this.linkLabelArrow.Location = new System.Drawing.Point(169, 31);
            this.linkLabelArrow.Margin = new System.Windows.Forms.Padding(0);
            this.linkLabelArrow.Name = "linkLabelArrow";
            this.linkLabelArrow.Size = new System.Drawing.Size(14, 29);
            this.linkLabelArrow.TabIndex = 4;
            this.linkLabelArrow.TabStop = true;
            this.linkLabelArrow.Text = "›";
            this.linkLabelArrow.UseCompatibleTextRendering = true;
            this.linkLabelArrow.VisitedLinkColor = System.Drawing.Color.FromArgb(((int)(((byte)(255)))), ((int)(((byte)(144)))), ((int)(((byte)(0)))));
            this.linkLabelArrow.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.linkLabelArrow_LinkClicked);
            // 
            // linkLabelTnB
            // 
            this.linkLabelTnB.ActiveLinkColor = System.Drawing.Color.White;
            this.linkLabelTnB.AutoSize = true;
            this.linkLabelTnB.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Bold);
            this.linkLabelTnB.ForeColor = System.Drawing.Color.White;
            this.linkLabelTnB.LinkBehavior = System.Windows.Forms.LinkBehavior.HoverUnderline;
            this.linkLabelTnB.LinkColor = System.Drawing.Color.White;
            this.linkLabelTnB.Location = new System.Drawing.Point(5, 35);
            this.linkLabelTnB.Margin = new System.Windows.Forms.Padding(0);
            this.linkLabelTnB.Name = "linkLabelTnB";
            this.linkLabelTnB.Size = new System.Drawing.Size(168, 20);
            this.linkLabelTnB.TabIndex = 3;
            this.linkLabelTnB.TabStop = true;
            this.linkLabelTnB.Text = "TIME AND BILLING";
            this.linkLabelTnB.VisitedLinkColor = System.Drawing.Color.White;
            this.linkLabelTnB.Click += new System.EventHandler(this.linkLabelTnB_Click);
            // 
            // pictureBoxClose
            // 
            this.pictureBoxClose.Image = ((System.Drawing.Image)(resources.GetObject("pictureBoxClose.Image")));
            this.pictureBoxClose.Location = new System.Drawing.Point(347, 2);
            this.pictureBoxClose.Name = "pictureBoxClose";
            this.pictureBoxClose.Size = new System.Drawing.Size(15, 15);
            this.pictureBoxClose.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
            this.pictureBoxClose.TabIndex = 0;
            this.pictureBoxClose.TabStop = false;
            this.pictureBoxClose.Click += new System.EventHandler(this.pictureBoxClose_click);
            // 
            // pictureBoxMinimize
            // 
            this.pictureBoxMinimize.Image = ((System.Drawing.Image)(resources.GetObject("pictureBoxMinimize.Image")));
            this.pictureBoxMinimize.Location = new System.Drawing.Point(323, 3);
            this.pictureBoxMinimize.Name = "pictureBoxMinimize";
            this.pictureBoxMinimize.Size = new System.Drawing.Size(15, 15);
            this.pictureBoxMinimize.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
            this.pictureBoxMinimize.TabIndex = 4;
            this.pictureBoxMinimize.TabStop = false;
            this.pictureBoxMinimize.Click += new System.EventHandler(this.pictureBoxMinimize_click);
            // 
            // panel1
            // 
            this.panel1.BackColor = System.Drawing.SystemColors.Window;
            this.panel1.Controls.Add(this.flowLayoutPanelTimersHolder);
            this.panel1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panel1.Location = new System.Drawing.Point(5, 90);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(373, 383);
            this.panel1.TabIndex = 0;
            // 
            // flowLayoutPanelTimersHolder
            // 
            this.flowLayoutPanelTimersHolder.BackColor = System.Drawing.SystemColors.ControlLightLight;
            this.flowLayoutPanelTimersHolder.Dock = System.Windows.Forms.DockStyle.Fill;
            this.flowLayoutPanelTimersHolder.FlowDirection = System.Windows.Forms.FlowDirection.BottomUp;
            this.flowLayoutPanelTimersHolder.Location = new System.Drawing.Point(0, 0);
            this.flowLayoutPanelTimersHolder.Margin = new System.Windows.Forms.Padding(0);
            this.flowLayoutPanelTimersHolder.Name = "flowLayoutPanelTimersHolder";
            this.flowLayoutPanelTimersHolder.Size = new System.Drawing.Size(373, 383);
            this.flowLayoutPanelTimersHolder.TabIndex = 3;
            this.flowLayoutPanelTimersHolder.WrapContents = false;
            // 
            // panel2
            // 
            this.panel2.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.panel2.AutoScroll = true;
            this.panel2.BackColor = System.Drawing.SystemColors.GradientActiveCaption;
            this.panel2.Location = new System.Drawing.Point(5, 33);
            this.panel2.Name = "panel2";
            this.panel2.Size = new System.Drawing.Size(373, 440);
            this.panel2.TabIndex = 5;
            this.panel2.Visible = false;
            // 
            // TimersHolder
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.SystemColors.GradientActiveCaption;
            this.ClientSize = new System.Drawing.Size(383, 478);
            this.Controls.Add(this.pictureBoxMinimize);
            this.Controls.Add(this.pictureBoxClose);
            this.Controls.Add(this.panel1);
            this.Controls.Add(this.panelBackground);
            this.Controls.Add(this.panel2);
            this.Cursor = System.Windows.Forms.Cursors.Arrow;
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.MaximizeBox = false;
            this.MaximumSize = new System.Drawing.Size(383, 1080);
            this.MinimumSize = new System.Drawing.Size(383, 73);
            this.Name = "TimersHolder";
            this.Padding = new System.Windows.Forms.Padding(5, 90, 5, 5);
            this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
            this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.TimersHolder_FormClosed);
            this.Load += new System.EventHandler(this.TimersHolder_Load);
            this.panelBackground.ResumeLayout(false);
            this.panelBackground.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBoxClose)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBoxMinimize)).EndInit();
            this.panel1.ResumeLayout(false);
            this.ResumeLayout(false);
        }

        #endregion

        #region Initialization

        private void TimersHolder_Load(object sender, EventArgs e)
        {
            // The matter list is later used to resolve client and matter names and is passed to
            // detail pages; if it cannot be loaded the form shows an error and closes itself.
            try
            {
                _matterList = _presenter.GetMatter();
                Activate();
            }
            catch (Exception ex)
            {
                Context.Current.Logger.Error("An error occurred trying to retrieve matters for timers.", ex);
                PaMessageBox.ShowError(Context.ResourceManager.GetResourceTranslation("DAV.SysTray.SysTrayForm.Error.TimersInitialization"));
                Close();
            }
            
        }

        #endregion

        #region Timer Creation

        public void GetAllTimers(bool isFromRefresh = false)
        {
            // Returns without doing anything when a load is already in flight or the content
            // service is not connected, so callers can invoke it freely.
            if (_gettingTimers || _presenter.contentManagerService.ConnectionStatus != ConnectionStatus.Connected)
                return;

            TimerDataList timerList = null;
            try
            {
                // The fetch runs on a pool thread; the continuation always runs FinishTimerSetup,
                // even after a logged failure, in which case timerList is still null.
                Task.Factory.StartNew(() =>
                {
                    try
                    {
                        _gettingTimers = true;
                        timerList = _timerCollection.GetAllTimers();
                    }
                    catch (Exception exc)
                    {
                        Context.Current.Logger.Error(exc.Message);
                    }
                }).ContinueWith(t => FinishTimerSetup(timerList));
            }
            catch (AggregateException exc)
            {
                Context.Current.Logger.Error("An error occurred trying to retrieve timers.", exc.InnerExceptions[0]);
            }
        }

        /// <summary>
        /// Runs on the continuation's thread rather than the UI thread, which is why the UI helpers
        /// it reaches check InvokeRequired. The busy flag is cleared only at the end, after old
        /// timers are laid out.
        /// </summary>
        private void FinishTimerSetup(TimerDataList list)
        {
            //if they dont have any timers then create new timer. A null list means the load
            //failed, so no timer is created for it.
            if (list != null && list.Count() == 0)
            {
                try
                {
                    _timerCollection.CreateNewTimer(false);
                }
                catch (Exception exc)
                {
                    // Timeouts are worded differently in the log, but the user sees the same
                    // initialization error either way.
                    String exMessage = exc is TimeoutException ? "A Timeout" : "An unexpected";
                    Context.Current.Logger.ErrorFormat("{0} exception occurred trying to create a new timer. Error: {1}", exMessage, exc);
                    PaMessageBox.ShowError(Context.ResourceManager.GetResourceTranslation("DAV.SysTray.SysTrayForm.Error.TimersInitialization"));
                }
            }

            //Add any old timers to the bottom of the list.
            AddOldTimersToUI();
            _gettingTimers = false;
        }

        /// <summary>
        /// Timers from a New Timer click go straight onto the panel; all others are held in the
        /// per-day dictionary until AddOldTimersToUI places them.
        /// </summary>
        private void OnTimerCreated(TRTimer timer)
        {
            if (timer.IsFromNewTimerClick)
                AddNewTimer(timer);
            else
                AddTimerToList(timer);
            DateTime recordDate = timer.RecordedDate;
            // A timer recorded on an earlier day that is still running is paused, with an empty
            // callback, so it stops accruing time; for example a timer recorded yesterday in Play
            // state is paused as soon as it is created here.
            if (recordDate.Date < DateTime.Today.Date && timer.State == RunState.Play)
            {
                timer.Pause((t, success) => { });
            }
        }
        private void OnTimerSubmitted(TRTimer timer)
        {
            removeTimer(timer);
        }
        private void OnTimerDeleted(TRTimer timer)
        {
            removeTimer(timer);
        }

        /// <summary>
        /// Removes the timer's control, then removes any date header whose group became empty.
        /// Controls run oldest first, each day's timers followed by its header, so a header at
        /// index 0 or directly after another DateSubHeader has no timers of its own.
        /// </summary>
        private void removeTimer(TRTimer timer)
        {
            try
            {
                // First throws when no item has this TimerId; that is logged and the header
                // cleanup still runs.
                var item = _timersList.First(item1 => item1.TimerId.Equals(timer.TimerId));
                flowLayoutPanelTimersHolder.Controls.Remove(item);
            }catch(Exception exc)
            {
                Context.Current.Logger.Error("Can't find timer to remove.", exc);
            }
            _ = dateSubHeaderList.OrderBy(item => item.Name);
            List<Label> removeHeader = new List<Label>();
            foreach (var header in dateSubHeaderList)
            {
                int index = flowLayoutPanelTimersHolder.Controls.IndexOf(header);
                if (index >= 0)
                {
                    if (index == 0 || flowLayoutPanelTimersHolder.Controls[index-1].Name.StartsWith("DateSubHeader"))
                    {
                        flowLayoutPanelTimersHolder.Controls.Remove(header);
                        removeHeader.Add(header);
                    }
                }
            }

            dateSubHeaderList = dateSubHeaderList.Except(removeHeader).ToList();

            // Once no date headers remain, the header that introduces the older timers is dropped
            // as well.
            if(dateSubHeaderList.Count == 0)
            {
                flowLayoutPanelTimersHolder.Controls.RemoveByKey("OldTimerHeader");
            }
        }

        /// <summary>
        /// Names count from the list size, so with three items already created the new control is
        /// named timerListItem4.
        /// </summary>
        private TimerListItem CreateTimerListItem(TRTimer timer)
        {
            
            return new TimerListItem(timer, timeEntryPreference)
            {
                BackColor = SystemColors.ControlDark,
                Name = "timerListItem" + (_timersList.Count + 1),
                Size = new System.Drawing.Size(352, 90)
            };
        }

        /// <summary>
        /// Fills the timer's Client and Matter from the loaded matter list. Hyphens are stripped
        /// from the timer's MatterId and compared case-insensitively, so "ab-12" matches an ID of
        /// "AB12". With no match the timer is left unchanged, and any exception is logged.
        /// </summary>
        public void GetClientMatterDisplayNameFromID(TRTimer timer)
        {
            Matter match = null;
            try
            {
                var _timerMatterId = timer.MatterId.Replace("-", string.Empty);
                match = _matterList.FirstOrDefault(m => m.ID.Equals(_timerMatterId, StringComparison.OrdinalIgnoreCase));      
                
                if (match != null) // in case match it exists
                {
                    timer.Client = match.ClientDisplayName;
                    timer.Matter = match.Name;
                }            
            }
            catch (Exception exc)
            {
                Context.Current.Logger.Error("Can't get ClientMatter DisplayName from ID", exc);
            }
            
        }
        /// <summary>
        /// Creates the dictionary lazily, because AddOldTimersToUI sets it back to null after each
        /// layout.
        /// </summary>
        private void AddTimerToList(TRTimer timer)
        {
            if(_oldTimersListDictionary == null)
            {
                _oldTimersListDictionary = new SortedDictionary<DateTime, List<TimerListItem>>();               
            }          
           
            // The control is created here but only added to the panel later by AddOldTimersToUI.
            var timerListItem = CreateTimerListItem(timer);
            //Group old timers by date
            if (_oldTimersListDictionary.ContainsKey(timer.RecordedDate.Date)) {
                    _oldTimersListDictionary[timer.RecordedDate.Date].Add(timerListItem);
            }
            else
            {
                _oldTimersListDictionary.Add(timer.RecordedDate.Date, new List<TimerListItem>() { timerListItem });
            }
            _timersList.Add(timerListItem);
        }

        /// <summary>
        /// Builds the warning-style label that separates older timers from today's; removeTimer
        /// finds it later by the key "OldTimerHeader".
        /// </summary>
        private void CreateOldTimerHeader()
        {
            if (flowLayoutPanelTimersHolder.InvokeRequired)
            {
                // BeginInvoke followed by waiting on AsyncWaitHandle blocks the background thread
                // until the UI thread has added the label, keeping the panel order the same as the
                // call order.
                flowLayoutPanelTimersHolder.BeginInvoke(new MethodInvoker(() =>
                {
                    Label item = new Label
                    {
                        Name = "OldTimerHeader",
                        Text = _presenter.GetResourceByKey("DAV.SysTray.TimeAndBillingForm.OldTimersListHeader"),
                        TextAlign = ContentAlignment.MiddleCenter,
                        Font = new Font(Font, FontStyle.Bold),
                        Size = new Size(flowLayoutPanelTimersHolder.Width - 40, 45),
                        Image = Properties.Resources.warning,
                        ImageAlign = ContentAlignment.MiddleLeft,
                        BackColor = SystemColors.Control,
                        Padding = new Padding(15, 10, 15, 10),
                        Margin = new Padding(15, 10, 15, 0)
                    };
                                        
                    flowLayoutPanelTimersHolder.Controls.Add(item);
                }
                )).AsyncWaitHandle.WaitOne();
            }
            else
            {
                Label item = new Label
                {
                    Name = "OldTimerHeader",                   
                    Text = _presenter.GetResourceByKey("DAV.SysTray.TimeAndBillingForm.OldTimersListHeader"),
                    TextAlign = ContentAlignment.MiddleCenter,
                    Font = new Font(Font, FontStyle.Bold),
                    Size = new Size(flowLayoutPanelTimersHolder.Width - 40, 45),
                    Image = Properties.Resources.warning,
                    ImageAlign = ContentAlignment.MiddleLeft,
                    BackColor = SystemColors.Control,
                    Padding = new Padding(15, 10, 15, 10),
                    Margin = new Padding(15, 10, 15, 0)
                };
                //Add it to the UI
                flowLayoutPanelTimersHolder.Controls.Add(item);
            }


        }

        /// <summary>
        /// Adds a day label above that day's timers and records it in dateSubHeaderList;
        /// removeTimer recognises these labels by the "DateSubHeader" name prefix.
        /// </summary>
        private void AddDateSubHeader(DateTime date)
        {
            if (flowLayoutPanelTimersHolder.InvokeRequired)
            {
                flowLayoutPanelTimersHolder.BeginInvoke(new MethodInvoker(() =>
                {
                    Label label = new Label
                    {
                        Name = string.Format("DateSubHeader{0:yyyymmdd}", date.ToString()),
                        Text = date.ToLongDateString().ToUpper(),
                        Size = new Size(300, 40),
                        TextAlign = System.Drawing.ContentAlignment.MiddleLeft
                    };
                    flowLayoutPanelTimersHolder.Controls.Add(label);
                    dateSubHeaderList.Add(label);
                }
                )).AsyncWaitHandle.WaitOne();
            }
            else
            {
                Label label = new Label
                {
                    Name = string.Format("DateSubHeader{0:yyyymmdd}", date.ToString()),
                    Text = date.ToLongDateString().ToUpper(),
                    Size = new Size(300, 40),
                    TextAlign = System.Drawing.ContentAlignment.MiddleLeft
                };
                flowLayoutPanelTimersHolder.Controls.Add(label);
                dateSubHeaderList.Add(label);
            }
        }

        /// <summary>
        /// Adds the timer at the top of the bottom-up panel and scrolls it into view, marshalling
        /// to the UI thread and waiting when called from elsewhere.
        /// </summary>
        private void AddNewTimer(TRTimer timer)
        {
            if (flowLayoutPanelTimersHolder.InvokeRequired)
            {
                flowLayoutPanelTimersHolder.BeginInvoke(new MethodInvoker(() =>
                {
                    TimerListItem item = CreateTimerListItem(timer);
                    flowLayoutPanelTimersHolder.Controls.Add(item);
                    flowLayoutPanelTimersHolder.ScrollControlIntoView(item);                    
                    _timersList.Add(item);
                }
                )).AsyncWaitHandle.WaitOne();
            }
            else
            {               
                TimerListItem item = CreateTimerListItem(timer);               
                flowLayoutPanelTimersHolder.Controls.Add(item);
                flowLayoutPanelTimersHolder.ScrollControlIntoView(item);               
                _timersList.Add(item);
            }
        }

        /// <summary>
        /// Walks the days in ascending order, adding each day's timers and then, for past days,
        /// that day's header, so in the bottom-up panel each header sits above its timers. The
        /// old-timer header goes after the last past day when there is no entry for today, or just
        /// before today's timers when today and older days are both present.
        /// </summary>
        private void AddOldTimersToUI()
        {
            if (_oldTimersListDictionary == null || _oldTimersListDictionary.Count < 1)
                return;
           
            int index = 1;
            foreach (KeyValuePair<DateTime, List<TimerListItem>> item in _oldTimersListDictionary)
            {            
                //Order By the time component of Date so they show in the correct order within UI.
                var orderedList = item.Value.OrderBy(x => x.RecordedDate);

                bool forToday = item.Key.Date == DateTime.Today.Date;
                if (forToday && _oldTimersListDictionary.Count > 1)
                {
                    CreateOldTimerHeader();
                }

                if (flowLayoutPanelTimersHolder.InvokeRequired)
                {
                    flowLayoutPanelTimersHolder.BeginInvoke(new MethodInvoker(() =>
                    {
                        foreach (var control in orderedList)
                            flowLayoutPanelTimersHolder.Controls.Add(control);
                    })).AsyncWaitHandle.WaitOne();
                }
                else
                {
                    foreach (var control in orderedList)
                        flowLayoutPanelTimersHolder.Controls.Add(control);
                }
                //dont show the sub header if the key is todays date.
                if (!forToday)
                {
                    AddDateSubHeader(item.Key);
                    
                    // Post-increment: the comparison uses the value before adding one. With keys
                    // Mon and Tue only, Mon compares 1 with 2 and Tue compares 2 with 2, so the
                    // old-timer header follows Tue's header. Today's key never increments index,
                    // so when today is present this branch never fires.
                    if (index++ == _oldTimersListDictionary.Count)
                    {
                        CreateOldTimerHeader();
                    }
                }
            }
            // Clearing the dictionary makes the next AddTimerToList start fresh groups, so timers
            // already shown are not added again on a later load.
            _oldTimersListDictionary = null; // this a little weird but the SortedDictionary still was holding the timer even after deleted.
        }

        /// <summary>
        /// Only asks the collection to delete; the panel is updated when TimerDeletedEvent reaches
        /// OnTimerDeleted.
        /// </summary>
        public void DeleteTimer(TRTimer timer)
        {
            _timerCollection.DeleteTimer(timer);
        }

        #endregion

        #region Helpers

        private void ApplyTranslation()
        {
            linkLabelTnB.Text = _presenter.GetResourceByKey("DAV.SysTray.TimeAndBillingForm.TnB");
            // The product name is uppercased for the header but used as-is for the window title
            // below.
            labelHeader.Text =  _presenter.GetResourceByKey("DAV.SysTray.TimeAndBillingForm.Product").ToUpper();
            buttonNewTimer.Text =  _presenter.GetResourceByKey("DAV.SysTray.TimeAndBillingForm.NewTimer");
            Text =  _presenter.GetResourceByKey("DAV.SysTray.TimeAndBillingForm.Product");
        }

        #endregion

        #region Event Handlers

        /// <summary>
        /// Hides the window instead of closing it, so FormClosed cleanup does not run and the
        /// timers keep their listeners.
        /// </summary>
        public void pictureBoxClose_click(object sender, EventArgs e)
        {
            this.Hide();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Stops every timer listening and detaches the static collection events so a closed form
        /// no longer receives timer callbacks.
        /// </summary>
        private void TimersHolder_FormClosed(object sender, FormClosedEventArgs e)
        {
            foreach(TRTimer timer in _timerCollection.Timers)
            {
                timer.StopListening();
            }
            TimersCollection.TimerCreatedEvent -= OnTimerCreated;
            TimersCollection.TimerSubmittedEvent -= OnTimerSubmitted;
            TimersCollection.TimerDeletedEvent -= OnTimerDeleted;
        }

        private void pictureBoxMinimize_click(object sender, EventArgs e)
        {
            WindowState = FormWindowState.Minimized;
        }

        private void buttonNewTimer_Click(object sender, EventArgs e)
        {
            try
            {
                // The click passes true to CreateNewTimer, unlike the automatic first timer
                // created in FinishTimerSetup.
                _timerCollection.CreateNewTimer(true);
            }
            catch(Exception exc)
            {
                String exMessage = exc is TimeoutException ? "A Timeout" : "An unexpected";
                Context.Current.Logger.ErrorFormat("{0} exception occurred trying to create a new timer. Error: {1}", exMessage, exc);
                PaMessageBox.ShowError(Context.ResourceManager.GetResourceTranslation("DAV.SysTray.TimeAndBillingForm.Error.NewTimer"));
            }
        }
        #endregion

        #region Details Page
        /// <summary>
        /// Builds the detail page for a timer after a fresh matter list is fetched. The
        /// page-building task is created unstarted and is started on the UI scheduler only after a
        /// successful fetch, so the TimerDetail control is built on the UI thread.
        /// </summary>
        public void ShowDetailsPage(TRTimer _timer)
        {

            // Captured here, on the calling thread, because the matter-list callback may run on
            // another thread.
            TaskScheduler UISyncContext = TaskScheduler.FromCurrentSynchronizationContext();
            Task createNewDetailsPage = new Task(() =>
            {

                TimerDetail timerDetailsPanel = new TimerDetail(_presenter, _timer, _matterList, timeEntryPreference);

                timerDetailsPanel.Location = new System.Drawing.Point(0, 0);
                // When the detail panel's handle is destroyed it is removed from panel2 and the
                // list view is restored.
                timerDetailsPanel.HandleDestroyed += (s, e2) =>
                {
                    panel2.Controls.Remove((Control)s);
                    toggleMainPage();
                };
                timerDetailsPanel.Dock = DockStyle.None;
                Features features = _presenter.GetFeatureInfo();
                BaseFeature timeAndBilling = features.GetFeature(FeatureType.TimeAndBilling);
                // The firm preferences come as name/value strings; a value of exactly "False"
                // hides the task or activity inputs, and any other value leaves them shown.
                foreach (FeatureItem item in timeAndBilling.FirmPrefs)
                {
                    if (item.Name.Equals("AllowPhaseTaskCodes"))
                    {
                        if (item.Value.Equals("False"))
                            timerDetailsPanel.HideTask();
                    }
                    else if (item.Name.Equals("AllowActivityCodes"))
                    {
                        if (item.Value.Equals("False"))
                            timerDetailsPanel.HideActivity();
                    }
                }
                panel2.Controls.Add(timerDetailsPanel);
                toggleMainPage();
            });
            _presenter.GetMatterList((MatterList ml) =>
            {
                // A null result is dropped with no message; a non-OK status shows and logs an
                // error and no page is opened.
                if (ml == null)
                    return;

                if (ml.StatusCode != HttpStatusCode.OK)
                {
                    PaMessageBox.ShowError(Context.ResourceManager.GetResourceTranslation("DAV.SysTray.TimerDetail.Error.MatterRetrieval"));
                    Context.Current.Logger.ErrorFormat("An error occurred trying to retrieve matters for timer detail view. Status code: {0}", ml.StatusCode.ToString());
                }
                else
                {
                    _matterList = ml;

                    //the following needs to be done on another thread, just use a task to making it available from this thread - 
                    //especially important since invoking the panel on another thread kills the UI
                    createNewDetailsPage.Start(UISyncContext);
                }
            });            
        }

        /// <summary>
        /// Switches between the list view (panel1 and the header panel) and the detail view in
        /// panel2, using panel2's visibility as the current state.
        /// </summary>
        private void toggleMainPage()
        {            
            if (!panel2.Visible)
            {
                panel1.Visible = false;
                panelBackground.Visible = false;
                panel2.Visible = true;
            }
            else
            {
                panel1.Visible = true;
                panelBackground.Visible = true;
                panel2.Visible = false;
            }
        }
        #endregion

        #region Link Label Handlers
        private void linkLabelTnB_Click(object sender, EventArgs e)
        {
            goToTimeAndBillingWeb();
        }

        private void linkLabelArrow_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            goToTimeAndBillingWeb();
        }

        /// <summary>
        /// Both header links open the web time-and-billing page through the presenter; any failure
        /// is only logged.
        /// </summary>
        private void goToTimeAndBillingWeb()
        {
            try
            {
                TargetEnvironment targetEnvironment = MellaLor.Utilities.Registry.PaProducts.GetTargetEnvironment();
                // The URL is built from the environment's AdcUrl, and the string handed to the
                // presenter still carries the literal {0} transfer-token placeholder in its query.
                var globalTimeAndBilling = new UriBuilder(targetEnvironment.AdcUrl + "/wb/TimeBilling/?transfertoken={0}");

                var transferToken = globalTimeAndBilling.Uri.ToString();
                
                _presenter.NavigateToUriWithTranferToken(transferToken);
            }
            catch(Exception exc)
            {
                Context.Current.Logger.Error("goToTimeAndBillingWeb Exception.", exc);
            }
        }
        #endregion
    }
}
