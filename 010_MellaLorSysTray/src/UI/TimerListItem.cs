/*
 * A WinForms list row for one TRTimer. It shows the timer's client, matter and narrative, or an
 * "Add Details" prompt, along with an elapsed-time readout, an optional interval figure, and
 * play/pause and delete controls. On Load it fills the labels, seeds the local TimeSpan _ts from
 * ElapsedDuration and subscribes to the timer's run-state and property events; Disposed pauses a
 * running timer and unsubscribes. While running, the one-second timer1 advances _ts locally, and
 * StopTimer writes those seconds back to ElapsedDuration. Opening details and deleting go through
 * the parent form, which is cast to TimersHolder.
 */
using System;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.Windows.Forms;
using MellaLor.SysTray.BusinessLogic.TimeAndBilling;
using MellaLor.SysTray.Properties;
using MellaLor.Utilities;
using MellaLor.Utilities.UI;
using TimeEntryPreference = MellaLor.SysTray.BusinessLogic.TimeAndBilling.TimeEntryPreference;
using TRTimer = MellaLor.SysTray.BusinessLogic.TimeAndBilling.TRTimer;

namespace MellaLor.SysTray.UI
{
    [SuppressMessage("Microsoft.Design", "CA1001:TypesThatOwnDisposableFieldsShouldBeDisposable")]
    public class TimerListItem : UserControl
    {
        public string TimerId => _timer.TimerId;
        public DateTime RecordedDate => _timer.RecordedDate;

        private IContainer components;
        private Panel panel1;
        private Label labelMatter;
        private Label labelClient;
        private Label labelNarrative;
        private Panel panel2;
        private PictureBox pictureBoxClose;
        private PictureBox pictBoxPlayPause;
        private Label labelAddDetails;
        private Panel panelDelete;
        private Label labelDelete;
        private Button buttonCancel;
        private Button buttonDelete;
        private Panel panel3;
        private Label labelUnitTime;
        private Label labelSec;
        private Label labelHrMin;
        private Timer timer1;
        private Panel panelClose;
        /// <summary>
        /// The business timer this row mirrors, fixed at construction.
        /// </summary>
        private readonly TRTimer _timer;
        /// <summary>
        /// Locally counted elapsed time that drives the display; ElapsedDuration only catches up
        /// when StopTimer runs.
        /// </summary>
        private TimeSpan _ts;


        /// <summary>
        /// timer1 was created with components as its container, so disposing components also
        /// releases the tick timer.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            components = new Container();
            var resources = new ComponentResourceManager(typeof(TimerListItem));
            panel1 = new Panel();
            pictureBoxClose = new PictureBox();
            panelClose = new Panel();
            panelDelete = new Panel();
            labelDelete = new Label();
            buttonCancel = new Button();
            buttonDelete = new Button();
            labelAddDetails = new Label();
            labelMatter = new Label();
            labelClient = new Label();
            labelNarrative = new Label();
            panel2 = new Panel();
            panel3 = new Panel();
            labelUnitTime = new Label();
            labelSec = new Label();
            labelHrMin = new Label();
            pictBoxPlayPause = new PictureBox();
            timer1 = new Timer(components);
            panel1.SuspendLayout();
            ((ISupportInitialize)pictureBoxClose).BeginInit();
            panelDelete.SuspendLayout();
            panel2.SuspendLayout();
            panel3.SuspendLayout();
            ((ISupportInitialize)pictBoxPlayPause).BeginInit();
            SuspendLayout();
            //
            // panel1
            //
            panel1.BackColor = SystemColors.ControlLightLight;
            panel1.Controls.Add(pictureBoxClose);
            panel1.Controls.Add(panelClose);
            panel1.Controls.Add(panelDelete);
            panel1.Controls.Add(labelAddDetails);
            panel1.Controls.Add(labelMatter);
            panel1.Controls.Add(labelClient);
            panel1.Controls.Add(labelNarrative);
            panel1.Location = new Point(2, 2);
            panel1.Name = "panel1";
            panel1.Size = new Size(348, 86);
            panel1.TabIndex = 1;
            panel1.Click += panel1_Click;
            //
            // pictureBoxClose
            //
            pictureBoxClose.ErrorImage = null;
            pictureBoxClose.Image = (Image)resources.GetObject("pictureBoxClose.Image");
            pictureBoxClose.Location = new Point(324, 11);
            pictureBoxClose.Name = "pictureBoxClose";
            pictureBoxClose.Padding = new Padding(10);
            pictureBoxClose.Size = new Size(10, 10);
            pictureBoxClose.SizeMode = PictureBoxSizeMode.StretchImage;
            pictureBoxClose.TabIndex = 3;
            pictureBoxClose.TabStop = false;
            pictureBoxClose.Click += pictureBoxClose_Click;
            //
            // panelClose
            //
            panelClose.Location = new Point(315, 1);
            panelClose.Name = "panelClose";
            panelClose.Size = new Size(33, 25);
            panelClose.TabIndex = 3;
            panelClose.Click += pictureBoxClose_Click;
            //
            // panelDelete
            //
            panelDelete.BackColor = Color.Transparent;
            panelDelete.Controls.Add(labelDelete);
            panelDelete.Controls.Add(buttonCancel);
            panelDelete.Controls.Add(buttonDelete);
            panelDelete.Location = new Point(3, 2);
            panelDelete.Name = "panelDelete";
            panelDelete.Size = new Size(345, 82);
            panelDelete.TabIndex = 5;
            panelDelete.Visible = false;
            //
            // labelDelete
            //
            labelDelete.AutoSize = true;
            labelDelete.BackColor = Color.Transparent;
            labelDelete.Font = new Font("Microsoft Sans Serif", 9F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(0)));
            labelDelete.Location = new Point(119, 16);
            labelDelete.Name = "labelDelete";
            labelDelete.Size = new Size(121, 15);
            labelDelete.TabIndex = 2;
            labelDelete.Text = "Delete this timer?";
            //
            // buttonCancel
            //
            buttonCancel.BackColor = SystemColors.ButtonFace;
            buttonCancel.ForeColor = SystemColors.HotTrack;
            buttonCancel.Location = new Point(177, 44);
            buttonCancel.Name = "buttonCancel";
            buttonCancel.Size = new Size(65, 30);
            buttonCancel.TabIndex = 1;
            buttonCancel.Text = "Cancel";
            buttonCancel.UseVisualStyleBackColor = false;
            buttonCancel.Click += buttonCancel_Click;
            //
            // buttonDelete
            //
            buttonDelete.BackColor = SystemColors.ButtonFace;
            buttonDelete.Location = new Point(108, 44);
            buttonDelete.Name = "buttonDelete";
            buttonDelete.Size = new Size(63, 30);
            buttonDelete.TabIndex = 0;
            buttonDelete.Text = "Delete";
            buttonDelete.UseVisualStyleBackColor = false;
            buttonDelete.Click += buttonDelete_Click;
            //
            // labelAddDetails
            //
            labelAddDetails.AutoSize = true;
            labelAddDetails.Font = new Font("Microsoft Sans Serif", 9.75F, FontStyle.Bold | FontStyle.Italic, GraphicsUnit.Point, ((byte)(0)));
            labelAddDetails.Location = new Point(122, 33);
            labelAddDetails.Name = "labelAddDetails";
            labelAddDetails.Size = new Size(89, 16);
            labelAddDetails.TabIndex = 4;
            labelAddDetails.Text = "Add Details";
            labelAddDetails.Click += labelAddDetails_Click;
            //
            // labelMatter
            //
            labelMatter.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            labelMatter.AutoEllipsis = true;
            labelMatter.Font = new Font("Microsoft Sans Serif", 10F);
            labelMatter.Location = new Point(104, 57);
            labelMatter.Name = "labelMatter";
            labelMatter.Size = new Size(240, 17);
            labelMatter.TabIndex = 2;
            labelMatter.UseMnemonic = false;
            labelMatter.Click += labelAddDetails_Click;
            //
            // labelClient
            //
            labelClient.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            labelClient.AutoEllipsis = true;
            labelClient.Font = new Font("Microsoft Sans Serif", 10F);
            labelClient.Location = new Point(104, 33);
            labelClient.Name = "labelClient";
            labelClient.Size = new Size(240, 17);
            labelClient.TabIndex = 1;
            labelClient.UseMnemonic = false;
            labelClient.Click += labelAddDetails_Click;
            //
            // labelNarrative
            //
            labelNarrative.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            labelNarrative.Font = new Font("Microsoft Sans Serif", 10F);
            labelNarrative.Location = new Point(104, 9);
            labelNarrative.Name = "labelNarrative";
            labelNarrative.Size = new Size(240, 17);
            labelNarrative.TabIndex = 0;
            labelNarrative.UseMnemonic = false;
            labelNarrative.Click += labelAddDetails_Click;
            //
            // panel2
            //
            panel2.BackColor = SystemColors.Control;
            panel2.Controls.Add(panel3);
            panel2.Controls.Add(pictBoxPlayPause);
            panel2.Location = new Point(2, 2);
            panel2.Name = "panel2";
            panel2.Size = new Size(98, 86);
            panel2.TabIndex = 0;
            //
            // panel3
            //
            panel3.Controls.Add(labelUnitTime);
            panel3.Controls.Add(labelSec);
            panel3.Controls.Add(labelHrMin);
            panel3.Location = new Point(18, 56);
            panel3.Margin = new Padding(0);
            panel3.Name = "panel3";
            panel3.Size = new Size(62, 28);
            panel3.TabIndex = 1;
            //
            // labelUnitTime
            //
            labelUnitTime.AutoSize = true;
            labelUnitTime.Font = new Font("Microsoft Sans Serif", 7F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            labelUnitTime.Location = new Point(17, 14);
            labelUnitTime.Margin = new Padding(0);
            labelUnitTime.Name = "labelUnitTime";
            labelUnitTime.Size = new Size(28, 13);
            labelUnitTime.TabIndex = 2;
            labelUnitTime.Text = "  0.0";
            labelUnitTime.Visible = false;
            //
            // labelSec
            //
            labelSec.AutoSize = true;
            labelSec.Font = new Font("Microsoft Sans Serif", 7F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            labelSec.Location = new Point(40, 2);
            labelSec.Margin = new Padding(0);
            labelSec.Name = "labelSec";
            labelSec.Size = new Size(19, 13);
            labelSec.TabIndex = 1;
            labelSec.Text = "00";
            //
            // labelHrMin
            //
            labelHrMin.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            labelHrMin.AutoSize = true;
            labelHrMin.Font = new Font("Microsoft Sans Serif", 10F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            labelHrMin.Location = new Point(1, -1);
            labelHrMin.Margin = new Padding(0);
            labelHrMin.Name = "labelHrMin";
            labelHrMin.Size = new Size(44, 17);
            labelHrMin.TabIndex = 0;
            labelHrMin.Text = "  0:00";
            //
            // pictBoxPlayPause
            //
            pictBoxPlayPause.Image = Resources.timer_play_grey2;
            pictBoxPlayPause.ImageLocation = "";
            pictBoxPlayPause.InitialImage = Resources.timer_play_grey;
            pictBoxPlayPause.Location = new Point(32, 10);
            pictBoxPlayPause.Margin = new Padding(0);
            pictBoxPlayPause.Name = "pictBoxPlayPause";
            pictBoxPlayPause.Size = new Size(34, 34);
            pictBoxPlayPause.SizeMode = PictureBoxSizeMode.StretchImage;
            pictBoxPlayPause.TabIndex = 0;
            pictBoxPlayPause.TabStop = false;
            pictBoxPlayPause.Click += pictBoxPlayPause_Click;
            //
            // timer1
            //
            timer1.Interval = 1000;
            //
            // TimerListItem
            //
            AutoScaleDimensions = new SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            BackColor = Color.FromArgb(125, 125, 125);
            Controls.Add(panel2);
            Controls.Add(panel1);
            Name = "TimerListItem";
            Size = new Size(352, 86);
            Load += TimerListItem_Load;
            Disposed += TimerListItem_Disposed;
            panel1.ResumeLayout(false);
            panel1.PerformLayout();
            ((ISupportInitialize)pictureBoxClose).EndInit();
            panelDelete.ResumeLayout(false);
            panelDelete.PerformLayout();
            panel2.ResumeLayout(false);
            panel3.ResumeLayout(false);
            panel3.PerformLayout();
            ((ISupportInitialize)pictBoxPlayPause).EndInit();
            ResumeLayout(false);
        }

        /// <summary>
        /// _timer is assigned before InitializeComponent; the interval label stays hidden unless
        /// the preference is IntervalBased.
        /// </summary>
        public TimerListItem(TRTimer timer, TimeEntryPreference pref)
        {
            _timer = timer;

            InitializeComponent();

            if (pref == TimeEntryPreference.IntervalBased)
            {
                labelUnitTime.Visible = true;
            }
        }

        private void TimerListItem_Load(object sender, EventArgs e)
        {
            DisplayDetails();
            // Seeding _ts must come before DisplayTime so the first readout shows the stored
            // duration rather than zero.
            SetTimeFromElapsedDuration();
            DisplayTime();
            SetPlayPauseControls();
            // Subscribing after the first paint means the handlers only react to later changes.
            _timer.RunStateChangedEvent += OnRunStateChanged;
            _timer.PropertyChangedEvent += OnPropertyChanged;
        }

        private void TimerListItem_Disposed(object sender, EventArgs e)
        {
            if (_timer.State == RunState.Play)
            {
                // Counted seconds are written into ElapsedDuration before pausing, and the pause
                // result is ignored.
                StopTimer();
                _timer.Pause((TRTimer t, bool success) => { });
            }
            // Unsubscribing keeps the timer object from calling into this disposed control.
            _timer.RunStateChangedEvent -= OnRunStateChanged;
            _timer.PropertyChangedEvent -= OnPropertyChanged;
        }

        private void OnRunStateChanged(TRTimer timer)
        {
            SetPlayPauseControls();
        }

        private void OnPropertyChanged()
        {
            DisplayDetails();
            // Reseeding replaces _ts with ElapsedDuration, dropping any seconds counted locally
            // but not yet written back.
            SetTimeFromElapsedDuration();
            DisplayTime();
        }

        private void labelAddDetails_Click(object sender, EventArgs e)
        {
            // Stopping first writes the counted seconds into the timer before the details page
            // reads it.
            StopTimer();
            ((TimersHolder)ParentForm).ShowDetailsPage(_timer);
        }

        private void panel1_Click(object sender, EventArgs e)
        {
            StopTimer();
            ((TimersHolder)ParentForm).ShowDetailsPage(_timer);
        }

        private void pictBoxPlayPause_Click(object sender, EventArgs eventArgs)
        {
            try
            {
                // Starting is refused once 86400 seconds (24 hours) have been counted; a paused
                // timer at that cap ignores the click.
                if (_timer.State == RunState.Pause && _ts.TotalSeconds < 86400)
                {
                    _timer.Run((TRTimer t, bool success) =>
                    {
                        if (success)
                        {
                            // The local tick only starts after the business timer confirms it is
                            // running.
                            StartTimer();
                        }
                        else
                        {
                            PaMessageBox.ShowError(Context.ResourceManager.GetResourceTranslation("DAV.SysTray.TimerDetail.Error.Start"));
                            Context.Current.Logger.Error("An exception occurred trying to start a timer.");
                        }
                    });                    
                }
                else if (_timer.State == RunState.Play)
                {
                    _timer.Pause((TRTimer t, bool success) =>
                    {
                        if (success)
                        {
                            StopTimer();
                        }
                        else
                        {
                            PaMessageBox.ShowError(Context.ResourceManager.GetResourceTranslation("DAV.SysTray.TimerDetail.Error.Stop"));
                            Context.Current.Logger.Error("An exception occurred trying to stop a timer.");
                        }
                    });                    
                }
            }
            catch (Exception ex)
            {
                // Timeouts are logged with their own wording; no message is shown to the user on
                // this path.
                var exception = ex is System.TimeoutException ? "A Timeout" : "An unexpected";
                Context.Current.Logger.ErrorFormat("{0} exception occurred trying to start or stop a timer.  Error: {1}", exception, ex);
            }
        }

        private void pictureBoxClose_Click(object sender, EventArgs e)
        {
            // A timer with no stored or counted time and every detail field empty is deleted
            // without asking; anything else gets the confirmation overlay.
            if (_timer.ElapsedDuration == 0 && _ts.TotalSeconds < 1 && 
                String.IsNullOrEmpty(_timer.Matter) && String.IsNullOrEmpty(_timer.Client) && 
                String.IsNullOrEmpty(_timer.Narrative) && String.IsNullOrEmpty(_timer.ActivityId) && 
                String.IsNullOrEmpty(_timer.TaskId) && String.IsNullOrEmpty(_timer.PhaseId) && 
                String.IsNullOrEmpty(_timer.Note))
            {
                try
                {
                    ((TimersHolder)ParentForm).DeleteTimer(_timer);
                }
                catch (Exception ex)
                {
                    var exception = ex is System.TimeoutException ? "A Timeout" : "An unexpected";
                    Context.Current.Logger.ErrorFormat("{0} exception occurred trying to delete a timer.  Error: {1}", exception, ex);
                }
            }
            else
            {
                // The overlay covers the row's labels until Delete or Cancel is clicked.
                panelDelete.Visible = true;
            }
        }

        private void buttonCancel_Click(object sender, EventArgs e)
        {
            panelDelete.Visible = false;
        }

        private void buttonDelete_Click(object sender, EventArgs e)
        {
            try
            {
                ((TimersHolder)ParentForm).DeleteTimer(_timer);                                
            }
            catch (Exception ex)
            {
                var exception = ex is System.TimeoutException ? "A Timeout" : "An unexpected";
                Context.Current.Logger.ErrorFormat("{0} exception occurred trying to delete a timer.  Error: {1}", exception, ex);
                // Unlike the unconfirmed delete, this path also tells the user about the failure.
                PaMessageBox.ShowError(Context.ResourceManager.GetResourceTranslation("DAV.SysTray.TimerDetail.Error.Delete"));
            }
        }

        private void StartTimer()
        {
            // The handler is added here and removed in StopTimer, which is why
            // SetTimeFromElapsedDuration checks timer1.Enabled before starting.
            timer1.Tick += timer1_Tick;
            timer1.Start();            
        }

        private void StopTimer()
        {
            // Truncates to whole seconds; ticks only add whole seconds, so nothing is lost.
            _timer.ElapsedDuration = (int)_ts.TotalSeconds;
            timer1.Tick -= timer1_Tick;
            timer1.Stop();
        }

        private void SetTimeFromElapsedDuration()
        {
            _ts = TimeSpan.FromSeconds(_timer.ElapsedDuration);
            // Resumes local counting when the timer is already in Play, for example a row loaded
            // for a timer that is running.
            if (_timer.State == RunState.Play && !timer1.Enabled)
            {
                StartTimer();
            }
        }

        private void timer1_Tick(object sender, EventArgs e)
        {
            // Example: at 86399 seconds a tick reaches 86400 and shows "24:00"; the next tick
            // takes the else branch.
            if (_ts.TotalSeconds < 86400)
            {
               _ts = _ts.Add(TimeSpan.FromSeconds(1));
            }
            else //Max time = 24 hours = 86400 seconds
            {
                _ts = new TimeSpan(24, 0, 0);
                // The capped 86400 seconds are stored as the overridden duration before pausing
                // and saving.
                _timer.OverriddenDuration = (int)_ts.TotalSeconds;
                // The state is Play here, so calling the click handler with null arguments pauses
                // through the same path a user click takes.
                pictBoxPlayPause_Click(null, null);
                _timer.Save((TRTimer t, bool success) => { });
            }
            DisplayTime();
        }

        private void DisplayTime()
        {
            // Hours come from TotalHours, so they do not wrap at a day; for example, 3725 seconds
            // shows "1:02" with "05" in labelSec.
            labelHrMin.Text = string.Format("{0}:{1:mm}", (int)_ts.TotalHours, _ts);
            labelSec.Text = string.Format("{0:ss}", _ts);
            var interval = _timer.CalculateInterval(_ts.TotalHours);
            // Zero or negative intervals display as "0.0".
            labelUnitTime.Text = interval > 0 ? interval.ToString() : "0.0";
        }

        private void SetPlayPauseControls()
        {
            // Timers from before today lose the play/pause button entirely (it is removed, not
            // hidden) and get a white panel.
            if (_timer.IsOlderThanToday)
            {
                panel2.Controls.Remove(pictBoxPlayPause);
                panel2.BackColor = Color.White;
            }
            else
            {
                // Pause gets the grey play icon and black text; every other state gets a blue
                // panel with white text.
                pictBoxPlayPause.Image = _timer.State == RunState.Pause ? Resources.timer_play_grey : Resources.timer_pause_white;
                panel2.BackColor = _timer.State == RunState.Pause ? SystemColors.Control : Color.FromArgb(13, 95, 160);
                labelHrMin.ForeColor = _timer.State == RunState.Pause ? Color.Black : Color.White;
                labelSec.ForeColor = _timer.State == RunState.Pause ? Color.Black : Color.White;
                labelUnitTime.ForeColor = _timer.State == RunState.Pause ? Color.Black : Color.White;

                // Any state other than Play stops local counting, which also writes _ts back to
                // ElapsedDuration.
                if (_timer.State != RunState.Play)
                {
                    StopTimer();
                }
            }
        }

        private void DisplayDetails()
        {
            // The prompt test checks ClientId, not Client, so a timer with an ID but no resolved
            // name still shows the labels.
            if (string.IsNullOrEmpty(_timer.ClientId) && string.IsNullOrEmpty(_timer.Narrative)
                && string.IsNullOrEmpty(_timer.Note))
            {
                labelClient.Visible = labelMatter.Visible = labelNarrative.Visible = false;
                labelAddDetails.Visible = true;
            }
            else
            {
                labelClient.Visible = labelMatter.Visible = labelNarrative.Visible = true;
                labelAddDetails.Visible = false;
                // When the client name is missing, the parent form is asked to resolve display
                // names from the IDs; this is skipped before the control has a parent form.
                if (string.IsNullOrEmpty(_timer.Client) && ParentForm != null)
                {
                    ((TimersHolder)ParentForm).GetClientMatterDisplayNameFromID(_timer);
                }
                labelClient.Text = _timer.Client;
                labelMatter.Text = _timer.Matter;
                labelNarrative.Text = _timer.Narrative;
            }
        }
    }
}
