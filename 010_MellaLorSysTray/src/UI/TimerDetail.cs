/*
 * Drives the detail view for one time-entry timer. It fills the client, matter, activity, task and
 * rate controls from the presenter and the matter list, runs a one-second UI clock while the timer
 * plays, and copies edited values back into the shared TRTimer before save, submit or delete. Load
 * fills the lists in a fixed order and then restores any overridden rate, because the list
 * selection events recompute the rate and clear the override. Elapsed time lives in _ts; the clock
 * tick and the hour/minute or interval boxes all update _ts and the total label, and manual edits
 * are also pushed to OverriddenDuration. Pause, run, save and submit report back through callbacks
 * on the timer, and a static submitted event closes the view by destroying its handle.
 */
namespace MellaLor.SysTray.UI
{
    using MellaLor.SysTray.Properties;
    using System;
    using System.Collections.Generic;
    using System.Drawing;
    using System.Linq;
    using System.Windows.Forms;

    using BL = MellaLor.SysTray.BusinessLogic.TimeAndBilling;
    using DA = MellaLor.Utilities.ElvoLix.TimeAndBilling;
    using C = MellaLor.Utilities.ElvoLix.Calendar;
    using U = MellaLor.Utilities;

    public partial class TimerDetail : UserControl
    {
        #region Constructor, Destructor, Load

        /// <summary>
        /// Builds the view around an existing timer. The Rate objects need only the presenter for
        /// their currency formats, so they are created before InitializeComponent. Translation and
        /// the elapsed-time setup touch controls, so they come after it. pref picks which time
        /// inputs become visible.
        /// </summary>
        public TimerDetail(MellaLor.SysTray.BusinessLogic.SysTrayPresenter presenter, BL.TRTimer timer, C.MatterList matterList, BL.TimeEntryPreference pref)
        {
            _timer = timer;
            _defaultRate = new Rate(presenter);
            _overriddenRate = new Rate(presenter);
            _overriddenRate.SetValue(timer.OverriddenRate, timer.RateBillingType);
            _presenter = presenter;
            _matterList = matterList;
            InitializeComponent();
            ApplyTranslation();

            // Loads _ts from the stored seconds and may start the UI clock, so it has to run after
            // InitializeComponent has created timer1, the labels and the time boxes.
            SetTimeFromElapsedDuration();
            // Play is hidden for timers recorded before today. SetTimeFromElapsedDuration also
            // refuses to auto-start such timers, so past entries can be edited but not run.
            if (_timer.RecordedDate.Date < DateTime.Today.Date)
            {
                pictureBoxPlay.Visible = false;
            }

            switch (pref)
            {
                case BL.TimeEntryPreference.ChronologicalBased:
                    watermarkTextBoxHour.Visible = true;
                    watermarkTextBoxMin.Visible = true;
                    break;
                case BL.TimeEntryPreference.IntervalBased:
                    watermarkTextBoxInterval.Visible = true;
                    labelTotalTime.Visible = true;
                    break;
                // Any other preference leaves the hour, minute and interval boxes hidden; nothing
                // follows the switch, so returning here skips nothing.
                default:
                    return;
            }
        }

        /// <summary>
        /// Fills the editable fields once the control loads. Client and matter come before the
        /// first rate load because matter selection events reload the rate. The activity list comes
        /// after it because SetRateUI reads the selected activity's own rate.
        /// </summary>
        private void TimerDetail_Load(object sender, EventArgs e)
        {
            textBoxNarrative.Text = _timer.Narrative;
            textBoxNotes.Text = _timer.Note;
            // Called directly because assigning unchanged text, such as an empty narrative, raises
            // no TextChanged, and the counters would otherwise keep their designer captions.
            updateCharRemain();
            initializePhaseTask();
            initializeClientMatter();
            initializeRate(_timer.MatterId, _timer.ClientId);
            initializeActivity();
            // Selecting the matter and the activity above runs SetRateUI with its default
            // argument, which empties the override. Restoring the override from the timer and
            // redrawing with SetRateUI(false) keeps a saved override on screen.
            _overriddenRate.SetValue(_timer.OverriddenRate, _timer.RateBillingType);
            if (!_overriddenRate.IsEmpty())
            {
                SetRateUI(false);
            }
            // Subscribes to a static event shared by every timer view. The matching unsubscribe in
            // TimerDetail_HandleDestroyed stops the static event from holding this control after
            // Close destroys its handle.
            BL.TimersCollection.TimerSubmittedEvent += OnTimerSubmitted;
        }

        /// <summary>
        /// Runs when Close calls DestroyHandle, so every close path drops the submitted-event
        /// subscription.
        /// </summary>
        private void TimerDetail_HandleDestroyed(object sender, EventArgs e)
        {
            BL.TimersCollection.TimerSubmittedEvent -= OnTimerSubmitted;
        }

        #endregion

        #region Common Helpers

        /// <summary>
        /// Performs UI translation
        /// </summary>
        private void ApplyTranslation()
        {
            // Replaces the designer captions with presenter resources. Each required-field message
            // uses the same key for both copies, so the inline warning and the top banner read
            // alike.
            buttonDelete.Text = _presenter.GetResourceByKey("DAV.SysTray.TimerDetail.Delete");
            labelBack.Text = _presenter.GetResourceByKey("DAV.SysTray.TimerDetail.Back");
            labelTime.Text = _presenter.GetResourceByKey("DAV.SysTray.TimerDetail.Time");
            labelClient.Text = _presenter.GetResourceByKey("DAV.SysTray.TimerDetail.Client");
            labelMatter.Text = _presenter.GetResourceByKey("DAV.SysTray.TimerDetail.Matter");
            labelNarrative.Text = _presenter.GetResourceByKey("DAV.SysTray.TimerDetail.Narrative");
            labelActivity.Text = _presenter.GetResourceByKey("DAV.SysTray.TimerDetail.Activity");
            labelTask.Text = _presenter.GetResourceByKey("DAV.SysTray.TimerDetail.Task");
            labelNotes.Text = _presenter.GetResourceByKey("DAV.SysTray.TimerDetail.Notes");
            labelRateLabel.Text = _presenter.GetResourceByKey("DAV.SysTray.TimerDetail.Rate");
            checkBoxNonBillable.Text = _presenter.GetResourceByKey("DAV.SysTray.TimerDetail.NonBillable");
            linkEditRate.Text = _presenter.GetResourceByKey("DAV.SysTray.TimerDetail.Edit");
            labelOverridden.Text = _presenter.GetResourceByKey("DAV.SysTray.TimerDetail.Overridden");
            buttonSubmit.Text = _presenter.GetResourceByKey("DAV.SysTray.TimerDetail.Submit");
            buttonSave.Text = _presenter.GetResourceByKey("DAV.SysTray.TimerDetail.Save");
            labelTimerPaused.Text = _presenter.GetResourceByKey("DAV.SysTray.TimerDetail.TimerPaused");
            labelInvalidForm.Text = _presenter.GetResourceByKey("DAV.SysTray.TimerDetail.InvalidForm");
            labelRequiredClient1.Text = _presenter.GetResourceByKey("DAV.SysTray.TimerDetail.RequiredClient");
            labelRequiredClient2.Text = _presenter.GetResourceByKey("DAV.SysTray.TimerDetail.RequiredClient");
            labelRequiredMatter1.Text = _presenter.GetResourceByKey("DAV.SysTray.TimerDetail.RequiredMatter");
            labelRequiredMatter2.Text = _presenter.GetResourceByKey("DAV.SysTray.TimerDetail.RequiredMatter");
            labelRequiredTime1.Text = _presenter.GetResourceByKey("DAV.SysTray.TimerDetail.RequiredTime");
            labelRequiredTime2.Text = _presenter.GetResourceByKey("DAV.SysTray.TimerDetail.RequiredTime");
            labelRequiredNarrative1.Text = _presenter.GetResourceByKey("DAV.SysTray.TimerDetail.RequiredNarrative");
            labelRequiredNarrative2.Text = _presenter.GetResourceByKey("DAV.SysTray.TimerDetail.RequiredNarrative");
        }

        /// <summary>
        /// Each counter shows MaxLength minus the current length, so the narrative counts down from
        /// 1500 and the notes from 500; 1,200 narrative characters leave 300. Both counters are
        /// rewritten whichever box raised TextChanged, and the optional parameters let Load call
        /// this with no arguments.
        /// </summary>
        private void updateCharRemain(object sender = null, EventArgs e = null)
        {
            labelNotesRemain.Text = string.Format("{0} {1}", textBoxNotes.MaxLength - textBoxNotes.Text.Length, _presenter.GetResourceByKey("DAV.SysTray.TimerDetail.CharRemain"));
            labelNarrativeRemain.Text = string.Format("{0} {1}", textBoxNarrative.MaxLength - textBoxNarrative.Text.Length, _presenter.GetResourceByKey("DAV.SysTray.TimerDetail.CharRemain"));
        }

        #endregion

        #region Task Codes

        /// <summary>
        /// Initializes Task / Activity Code
        /// </summary>
        private void initializePhaseTask()
        {
            // Codes load only while the task panel is shown. When the panel is hidden, the
            // code-set and task combo boxes stay unbound.
            if (panelTask.Visible)
            {
                try
                {
                    // A zero count is only logged; the method still builds the All entry and the
                    // blank row, so the combo boxes always have an empty choice.
                    _phaseTaskList = _presenter.GetTaskCodes();
                    if (_phaseTaskList.Count == 0)
                    {
                        U.Context.Current.Logger.Warn("TnB: Task codes returned with a count of zero.");
                    }

                    // Only display active codesets
                    var codeSetList = _phaseTaskList.Where(e => e.IsActive).ToList();

                    // Create one list out of all code sets
                    List<DA.PhaseTaskInfo> taskActivityList = codeSetList.SelectMany(i => i.TaskList).ToList();
                    // Puts a synthetic set holding every active task at the front of the code-set
                    // list. For example, active sets A with tasks a1 and a2 and B with task b1
                    // give the code-set list All, A, B, and comboBoxTask shows blank, a1, a2, b1.
                    DA.PhaseTask codeSetItem = new DA.PhaseTask("", "", true, taskActivityList, "All");
                    codeSetList.Insert(0, codeSetItem);
                    // The blank row at index 0 is the "no task" choice. IsTaskSet treats it as
                    // unset because its text is blank, and the index > 0 checks below never select
                    // it from saved IDs.
                    taskActivityList.Insert(0, new DA.PhaseTaskInfo("", "", "", "", ""));

                    comboBoxCodeSet.DataSource = codeSetList;
                    comboBoxCodeSet.DisplayMember = "Display";
                    // SelectionChangeCommitted fires only for user choices, so
                    // comboBoxTask_Validate can set the code-set index without rebinding the task
                    // list. The lambda reads from the captured codeSetList by position.
                    comboBoxCodeSet.SelectionChangeCommitted += (s, e) =>
                    {
                        comboBoxTask.DataSource = codeSetList[comboBoxCodeSet.SelectedIndex].TaskList;
                    };

                    comboBoxTask.DataSource = taskActivityList;
                    comboBoxTask.DisplayMember = "Display";

                    // Restores the saved selection by ID. The phase lookup runs second, so when
                    // both IDs match rows the phase row ends up selected; a result of 0 or -1
                    // leaves the blank row.
                    if (!string.IsNullOrEmpty(_timer.TaskId))
                    {
                        int index = taskActivityList.FindIndex(p => p.ID.Equals(_timer.TaskId));
                        if (index > 0)
                        {
                            comboBoxTask.SelectedIndex = index;
                        }
                    }
                    if (!string.IsNullOrEmpty(_timer.PhaseId))
                    {
                        int index = taskActivityList.FindIndex(p => p.ID.Equals(_timer.PhaseId));
                        if (index > 0)
                        {
                            comboBoxTask.SelectedIndex = index;
                        }
                    }
                }
                catch (Exception ex)
                {
                    U.Context.Current.Logger.Error("initializePhaseTask Exception.", ex);
                }
            }
        }

        /// <summary>
        /// Owner-draw for the task list. Rows whose Code equals PhaseCode are phase rows and are
        /// drawn bold; all other rows are drawn regular. Any exception while drawing, for example
        /// from an index outside Items, is logged and that row is not drawn.
        /// </summary>
        private void comboBoxTask_DrawItem(object sender, DrawItemEventArgs e)
        {
            try
            {
                var item = (DA.PhaseTaskInfo)comboBoxTask.Items[e.Index];
                Font font = item.Code.Equals(item.PhaseCode) ?
                    new Font(e.Font.FontFamily, (float)e.Font.Size, FontStyle.Bold) :
                    new Font(e.Font.FontFamily, (float)e.Font.Size);
                e.DrawBackground();
                e.Graphics.DrawString(item.Display, font, Brushes.Black, new RectangleF(e.Bounds.X, e.Bounds.Y, e.Bounds.Width, e.Bounds.Height));
                e.DrawFocusRectangle();
            }
            catch (Exception ex)
            {
                U.Context.Current.Logger.Error("DrawItem Exception.", ex);
            }
        }

        #endregion

        #region Rate

        /// <summary>
        /// Initializes Rate
        /// </summary>
        private void initializeRate(string sMatterId, string sClientId)
        {
            try
            {
                // Fetches the rate for the matter and client ID pair and redraws with SetRateUI's
                // default argument, which clears any override when overrides are enabled. On
                // failure the error is logged and an error box is shown, and _rateResponse keeps
                // whatever it held before.
                _rateResponse = _presenter.GetRate(sMatterId, sClientId);
                SetRateUI();

            }
            catch (Exception ex)
            {
                U.Context.Current.Logger.Error("Failed to initialize rate.", ex);
                U.UI.PaMessageBox.ShowError(U.Context.ResourceManager.GetResourceTranslation("DAV.SysTray.SysTrayForm.Error.TimersInitialization"));
            }
        }

        /// <summary>
        /// Redraws the rate area from _rateResponse. A dropdownChanged value of true means a matter
        /// or activity change, which drops the override. Only Load passes false, so that a restored
        /// override is kept.
        /// </summary>
        private void SetRateUI(bool dropdownChanged = true)
        {
            // The Edit link appears only when the rate response allows overrides. When overrides
            // are not allowed, labelSelectedRate shows the default rate.
            linkEditRate.Visible = _rateResponse.OverrideEnabled;
            // The non-billable box is shown only when the response allows it. updateTimer stores
            // IsNonBillable as false whenever the box is hidden, even if Checked was restored
            // here.
            checkBoxNonBillable.Visible = _rateResponse.AllowNonBillableSelection;
            checkBoxNonBillable.Checked = _timer.IsNonBillable;

            // The response rate is the baseline. When overrides are enabled, a real activity with
            // its own rate replaces it; for example, a response of 150 hourly and an activity rate
            // of 300 Flat make the default 300 Flat.
            _defaultRate.SetValue(_rateResponse.Rate, _rateResponse.RateBillingType);
            if (_rateResponse.OverrideEnabled)
            {
                // Match up the selected activity to see if there is a rate
                var selectedActivity = (DA.Activity)comboBoxActivity.SelectedItem;
                // The empty-Id test excludes the blank row and any row without an ID, so only a
                // real activity that carries a Rate changes the default.
                if (selectedActivity != null && !string.IsNullOrEmpty(selectedActivity.Id) && selectedActivity.Rate.HasValue)
                {
                    _defaultRate.SetValue(selectedActivity.Rate, selectedActivity.BillingType);
                }

                if (dropdownChanged)
                {
                    _overriddenRate.Empty();
                }
                // With an override present, the label shows the override plus the Overridden tag;
                // otherwise it shows the default rate.
                labelOverridden.Visible = !_overriddenRate.IsEmpty();
                labelSelectedRate.Text = labelOverridden.Visible ? _overriddenRate.ToString() : _defaultRate.ToString();
            }
            else
            {
                labelOverridden.Visible = false;
                labelSelectedRate.Text = _defaultRate.ToString();
            }

            // Matter-level fee types replace both the selected and default labels with a fixed
            // caption, so no number is shown for flat-fee, pro bono or contingent matters even
            // when an override exists. UserHourly, Matter and unknown types keep the numeric
            // default text.
            switch (_rateResponse.Type)
            {
                case "MatterFlatFee":
                    labelSelectedRate.Text = labelDefaultRate.Text = _presenter.GetResourceByKey("DAV.SysTray.TimerDetail.MatterFlatFee");
                    break;
                case "MatterProBono":
                    labelSelectedRate.Text = labelDefaultRate.Text = _presenter.GetResourceByKey("DAV.SysTray.TimerDetail.MatterProBono");
                    break;
                case "MatterContingent":
                    labelSelectedRate.Text = labelDefaultRate.Text = _presenter.GetResourceByKey("DAV.SysTray.TimerDetail.MatterContingent");
                    break;
                case "UserHourly":
                case "Matter":
                default:
                    labelDefaultRate.Text = _defaultRate.ToString();
                    break;
            }
        }

        #endregion

        #region Activity Code

        /// <summary>
        /// Initializes Activity Code
        /// </summary>
        private void initializeActivity()
        {
            // Loads activities only while the panel is shown. It keeps the active ones and inserts
            // a header row before each run of entries that share an ActivityTypeDescription.
            if (panelActivity.Visible)
            {
                //Only display active activities
                _activities = _presenter.GetActivities().Where(e => e.IsActive).ToList();

                string type = string.Empty;
                // Inserting at i pushes the current activity to i + 1, which the loop visits next.
                // Its type then equals type, so no second header is added; X1, X2, Y1 becomes
                // headerX, X1, X2, headerY, Y1. Runs follow list order, so a type that reappears
                // after a different type gets another header.
                for (int i = 0; i < _activities.Count; i++)
                {
                    DA.Activity activity = _activities[i];
                    if (!activity.ActivityTypeDescription.Equals(type))
                    {
                        // The header is an Activity built from the type description alone;
                        // comboBoxActivity_DrawItem bolds rows whose Id is empty.
                        DA.Activity newType = new DA.Activity("", "", activity.ActivityTypeDescription, true, "", activity.ActivityTypeDescription);
                        _activities.Insert(i, newType);
                        type = activity.ActivityTypeDescription;
                    }
                }
                // Checked after the headers are added, so the count is zero only when no active
                // activity came back.
                if (_activities.Count == 0)
                {
                    U.Context.Current.Logger.Warn("TnB: Activities returned with a count of zero.");
                }
                // The blank entry at index 0 is the "no activity" choice and the fallback used by
                // SetSelectedActivity.
                _activities.Insert(0, new DA.Activity(string.Empty, string.Empty, string.Empty, true, string.Empty, string.Empty));

                comboBoxActivity.DataSource = _activities;

                // Get the activity Index to set it in the dropdown
                var index = _activities.FindIndex(a => a.Id.Equals(_timer.ActivityId));

                // A saved ID that is not found gives -1, and a match at 0 is the blank row, so a
                // saved activity is selected only when it sits past index 0. Setting SelectedIndex
                // raises comboBoxActivity_Validate, which reruns SetRateUI.
                comboBoxActivity.SelectedIndex = index > 0 ? index : 0;
                comboBoxActivity.DisplayMember = "Label";
                comboBoxActivity.AutoCompleteSource = AutoCompleteSource.ListItems;
                comboBoxActivity.AutoCompleteMode = AutoCompleteMode.Suggest;
            }
        }

        /// <summary>
        /// Owner-draw for the activity list. Rows with an empty Id are drawn bold and the rest
        /// regular; errors while drawing are logged and that row is not drawn.
        /// </summary>
        private void comboBoxActivity_DrawItem(object sender, DrawItemEventArgs e)
        {
            try
            {
                var item = (DA.Activity)comboBoxActivity.Items[e.Index];

                Font font = string.IsNullOrEmpty(item.Id) ?
                    new Font(e.Font.FontFamily, (float)e.Font.Size, FontStyle.Bold) :
                    new Font(e.Font.FontFamily, (float)e.Font.Size);
                e.DrawBackground();
                e.Graphics.DrawString(item.Label, font, Brushes.Black, new RectangleF(e.Bounds.X, e.Bounds.Y, e.Bounds.Width, e.Bounds.Height));
                e.DrawFocusRectangle();
            }
            catch (Exception ex)
            {
                U.Context.Current.Logger.Error("DrawItem Exception.", ex);
            }
        }

        #endregion

        #region Timer

        /// <summary>
        /// Shows the pause image, hides the paused notice and starts one-second ticks. StopTimer
        /// detaches the same handler, so each start is meant to be paired with a stop.
        /// </summary>
        private void StartTimer()
        {
            labelTimerPaused.Visible = false;
            pictureBoxPlay.Image = global::MellaLor.SysTray.Properties.Resources.timer_pause_white;
            timer1.Tick += new System.EventHandler(timer1_Tick);
            timer1.Start();
        }

        /// <summary>
        /// Swaps back to the play image and stops the ticks. It does not change the timer's
        /// RunState; callers pair it with _timer.Pause where the state must change.
        /// </summary>
        private void StopTimer()
        {
            pictureBoxPlay.Image = global::MellaLor.SysTray.Properties.Resources.timer_play_grey;
            timer1.Tick -= new System.EventHandler(timer1_Tick);
            timer1.Stop();
        }

        /// <summary>
        /// Starts the UI clock only for a playing timer recorded today. The boxes are rewritten
        /// only when some time exists, so a zero timer keeps the HH, MM and 0.0 watermarks.
        /// </summary>
        private void SetTimeFromElapsedDuration()
        {
            _ts = TimeSpan.FromSeconds(_timer.ElapsedDuration);

            if (_timer.State == BL.RunState.Play && _timer.RecordedDate.Date == DateTime.Today.Date)
            {
                StartTimer();
            }

            // The total label reads whole hours, a colon, minutes, a space, then seconds, and the
            // hours can go past 23; for example, 5,430 seconds shows as 1:30 30.
            labelTotalTime.Text = string.Format("{0}:{1:mm} {1:ss}", (int)_ts.TotalHours, _ts);
            if (_ts.TotalSeconds > 0)
            {
                watermarkTextBoxHour.RemoveWatermak();
                watermarkTextBoxMin.RemoveWatermak();
                watermarkTextBoxHour.Text = string.Format("{0}", (int)_ts.TotalHours);
                watermarkTextBoxMin.Text = string.Format("{0:mm}", _ts);

                // The interval text is whatever CalculateInterval returns for the total hours,
                // shown with two decimals, or 0.0 when that result is zero or negative.
                double interval = _timer.CalculateInterval(_ts.TotalHours);
                watermarkTextBoxInterval.Text = interval > 0 ? interval.ToString("F2") : "0.0";
            }
        }

        /// <summary>
        /// Main timer
        /// </summary>
        private void timer1_Tick(object sender, EventArgs e)
        {
            // Adds one second per tick up to 24 hours. At 86,399 seconds the tick reaches 86,400;
            // the next tick finds that not below the limit, pins _ts at 24:00:00, records it as
            // OverriddenDuration, and stops the UI clock without pausing the timer itself.
            if (_ts.TotalSeconds < 86400/*24 hrs*/)
            {
                _ts = _ts.Add(TimeSpan.FromSeconds(1));
            }
            else
            {
                _ts = new TimeSpan(24, 0, 0);
                _timer.OverriddenDuration = (int)_ts.TotalSeconds;
                StopTimer();
            }
            labelTotalTime.Text = string.Format("{0}:{1:mm} {1:ss}", (int)_ts.TotalHours, _ts);
            // RemoveWatermak is called only while WatermarkActive is true, and always before the
            // time values are written.
            if (watermarkTextBoxHour.WatermarkActive)
                watermarkTextBoxHour.RemoveWatermak();
            if (watermarkTextBoxMin.WatermarkActive)
                watermarkTextBoxMin.RemoveWatermak();
            if (watermarkTextBoxInterval.WatermarkActive)
                watermarkTextBoxInterval.RemoveWatermak();
            // pictureBoxPlay_Click detaches the manual-edit TextChanged handlers before running,
            // so these ticking writes are not fed back into OverriddenDuration.
            watermarkTextBoxHour.Text = string.Format("{0}", (int)_ts.TotalHours);
            watermarkTextBoxMin.Text = string.Format("{0:mm}", _ts);
            double interval = _timer.CalculateInterval(_ts.TotalHours);
            watermarkTextBoxInterval.Text = interval > 0 ? interval.ToString("F2") : "0.0";
        }

        /// <summary>
        /// Toggle button for Start/Stop timer
        /// </summary>
        private void pictureBoxPlay_Click(object sender, EventArgs e)
        {
            // Toggles between pause and run. The UI clock changes only inside the callback when
            // the timer reports success, so a failed pause or run leaves the display as it was.
            if (_timer.State == BL.RunState.Play)
            {
                _timer.Pause((t, success) =>
                {
                    if (success)
                    {
                        StopTimer();
                    }
                });
            }
            else if (_timer.State == BL.RunState.Pause && _ts.TotalSeconds < 86400/*24 hrs*/)
            {
                // Moving focus to the client box raises LostFocus on the focused time box, so
                // timeEditEnd detaches the edit handlers and rewrites all three boxes from _ts
                // before the run starts.
                if (watermarkTextBoxHour.Focused || watermarkTextBoxMin.Focused || watermarkTextBoxInterval.Focused)
                {
                    comboBoxClient.Focus();
                }
                // Detached again for the case where no time box had focus, so tick updates cannot
                // reach the manual-edit handlers. At 24 hours or more, a click on a paused timer
                // does nothing.
                watermarkTextBoxHour.TextChanged -= timeEditChronological;
                watermarkTextBoxMin.TextChanged -= timeEditChronological;
                watermarkTextBoxInterval.TextChanged -= timeEditInterval;
                _timer.Run((t, success) =>
                {
                    if (success)
                    {
                        StartTimer();
                    }
                });
            }
        }

        /// <summary>
        /// Set up UI for time edit
        /// </summary>
        private void timeEditStart(object sender, EventArgs e)
        {
            // Runs when any time box gets focus. Each handler is removed before it is added, so
            // repeated Enter events leave exactly one subscription of each.
            Action setup_to_edit = () =>
            {
                U.UI.WatermarkTextBox me = (U.UI.WatermarkTextBox)sender;
                me.RemoveWatermak();
                watermarkTextBoxInterval.TextChanged -= timeEditInterval;
                watermarkTextBoxHour.TextChanged -= timeEditChronological;
                watermarkTextBoxMin.TextChanged -= timeEditChronological;
                watermarkTextBoxInterval.TextChanged += timeEditInterval;
                watermarkTextBoxHour.TextChanged += timeEditChronological;
                watermarkTextBoxMin.TextChanged += timeEditChronological;
            };

            try
            {
                // Pause the timer when editing
                if (_timer.State == BL.RunState.Play)
                {
                    // A playing timer has its clock stopped at once, so _ts stops moving during
                    // the edit, and then the timer is paused. Only a successful pause shows the
                    // paused notice and attaches the edit handlers; a failed pause leaves the
                    // boxes without them.
                    StopTimer();
                    _timer.Pause((t, success) =>
                    {
                        if (success)
                        {
                            StopTimer();
                            labelTimerPaused.Visible = true;
                            setup_to_edit();
                        }
                    });
                }
                else
                {
                    setup_to_edit();
                }
            }
            catch (Exception ex)
            {
                U.Context.Current.Logger.Error("TimeEditStart Exception.", ex);
            }
        }

        /// <summary>
        /// Chrono time set up UI
        /// </summary>
        private void timeEditChronological(object sender, EventArgs e)
        {
            // Rebuilds _ts from both boxes on every change in either one. Text that does not parse
            // counts as 0, and minutes above 59 roll into hours through the TimeSpan constructor.
            // Anything past 24 hours is capped: hour 25 with minute 30 gives 91,800 seconds,
            // stored as 86,400.
            try
            {
                int temp;
                U.UI.WatermarkTextBox me = (U.UI.WatermarkTextBox)sender;
                int.TryParse(me.Text, out temp);
                int min, hour;
                int.TryParse(watermarkTextBoxMin.Text, out min);
                int.TryParse(watermarkTextBoxHour.Text, out hour);
                _ts = new TimeSpan(hour, min, 0);
                if (_ts.TotalSeconds > 86400)
                {
                    _ts = new TimeSpan(24, 0, 0);
                }
                labelTotalTime.Text = string.Format("{0}:{1:mm} {1:ss}", (int)_ts.TotalHours, _ts);
                // OverriddenDuration records the manual value on the timer; ElapsedDuration is
                // written only by updateTimer and navigateBack.
                _timer.OverriddenDuration = (int)_ts.TotalSeconds;
            }
            catch (Exception ex)
            {
                U.Context.Current.Logger.Error("timeEditChronological Exception.", ex);
            }
        }

        /// <summary>
        /// Interval time set up UI
        /// </summary>
        private void timeEditInterval(object sender, EventArgs e)
        {
            // Parses the interval box, with unparsable text counting as 0, and passes the number
            // through _timer.CalculateInterval. The result is read as hours, clamped to 0 below
            // and to 24 hours above, and written to _ts, the total label and OverriddenDuration.
            try
            {
                double interval;
                double.TryParse(watermarkTextBoxInterval.Text, out interval);
                double hour = _timer.CalculateInterval(interval);
                _ts = TimeSpan.FromHours(hour > 0 ? hour : 0);
                if (_ts.TotalSeconds > 86400 /*24 hrs*/)
                {
                    _ts = new TimeSpan(24, 0, 0);
                }
                labelTotalTime.Text = string.Format("{0}:{1:mm} {1:ss}", (int)_ts.TotalHours, _ts);
                _timer.OverriddenDuration = (int)_ts.TotalSeconds;
            }
            catch (Exception ex)
            {
                U.Context.Current.Logger.Error("timeEditInterval Exception.", ex);
            }
        }

        /// <summary>
        /// Runs when any time box loses focus. It detaches the edit handlers first, so the rewrites
        /// below do not re-enter them, and then normalises all three boxes from _ts.
        /// </summary>
        private void timeEditEnd(object sender, EventArgs e)
        {
            try
            {
                watermarkTextBoxInterval.TextChanged -= timeEditInterval;
                watermarkTextBoxHour.TextChanged -= timeEditChronological;
                watermarkTextBoxMin.TextChanged -= timeEditChronological;
                // Hours are rounded to two decimals: 5,400 seconds gives 540,000 / 3,600 = 150,
                // then 1.50. Minutes come from _ts.Minutes without zero padding, so 1:05 is
                // written as 1 and 5.
                watermarkTextBoxInterval.Text = (Math.Round(_ts.TotalSeconds * 100 / 3600) / 100).ToString("F2");
                watermarkTextBoxHour.Text = ((int)_ts.TotalHours).ToString();
                watermarkTextBoxMin.Text = _ts.Minutes.ToString();
            }
            catch (Exception ex)
            {
                U.Context.Current.Logger.Error("timeEditEnd Exception.", ex);
            }
        }

        #endregion

        /// <summary>
        /// Stops the ticks and destroys the handle. Destroying the handle raises HandleDestroyed,
        /// which unsubscribes from the submitted event.
        /// </summary>
        private void Close()
        {
            StopTimer();
            this.DestroyHandle();
        }

        #region Validation / UI Translation

        /// <summary>
        /// Hides the activity section. When the task section is also hidden, the narrative label
        /// switches to the NarrativeAsterick caption, matching validateTimer, which then relies on
        /// the narrative alone.
        /// </summary>
        public void HideActivity()
        {
            panelActivity.Visible = false;
            if (!panelTask.Visible)
            {
                labelNarrative.Text = _presenter.GetResourceByKey("DAV.SysTray.TimerDetail.NarrativeAsterick");
            }
        }

        /// <summary>
        /// Mirror of HideActivity for the task section; only the last of the two hidden sections
        /// changes the narrative caption.
        /// </summary>
        public void HideTask()
        {
            panelTask.Visible = false;
            if (!panelActivity.Visible)
            {
                labelNarrative.Text = _presenter.GetResourceByKey("DAV.SysTray.TimerDetail.NarrativeAsterick");
            }
        }

        #endregion

        #region Submit/Save/Navigation

        /// <summary>
        /// Saves the timers
        /// </summary>
        private void buttonSubmit_Click(object sender, EventArgs e)
        {
            // updateTimer runs first because validateTimer reads the copied values on _timer, not
            // the controls. A playing timer is paused, and its clock stopped, before submitting.
            // The callbacks are empty; the view closes through OnTimerSubmitted.
            updateTimer();
            if (validateTimer())
            {
                if (_timer.State == BL.RunState.Play)
                {
                    _timer.Pause((t, success) =>
                    {
                        if (success)
                        {
                            StopTimer();
                            _timer.Submit((t1, success1) =>
                            {
                            });
                        }
                    });
                }
                else
                {
                    _timer.Submit((t, success) =>
                    {
                    });
                }
            }
        }

        /// <summary>
        /// The submitted event is static and raised for any timer, so the reference check makes
        /// only the view showing that timer close.
        /// </summary>
        private void OnTimerSubmitted(BL.TRTimer timer)
        {
            if (timer != _timer)
            {
                return;
            }
            Close();
        }

        /// <summary>
        /// Applies the override panel's choice. The rate-type index maps onto Rate.RateBillingType
        /// by position (index 0, "/hr", is Hourly; index 1, "Flat", is Flat), so reordering either
        /// list breaks the mapping. Choosing the default rate empties the override and copies the
        /// default caption.
        /// </summary>
        private void linkSaveRate_LinkClicked(object sender, EventArgs e)
        {
            if (radioOverrideRate.Checked)
            {
                _overriddenRate.Value = textBoxRate.Value;
                _overriddenRate.BillingType = (Rate.RateBillingType)comboBoxRateType.SelectedIndex;
                labelSelectedRate.Text = _overriddenRate.ToString();
                labelOverridden.Visible = true;
            }
            else
            {
                _overriddenRate.Empty();
                labelSelectedRate.Text = labelDefaultRate.Text;
                labelOverridden.Visible = false;
            }
            ToggleRateDisplay(false);
        }

        /// <summary>
        /// Based on the &quot;show override rate UI&quot; boolean, will determine whether or not to close the override rate panel and show the rate panel or close the rate panel and show the override panel.
        /// </summary>
        /// <param name="showOverride"></param>
        private void ToggleRateDisplay(bool showOverride)
        {
            // The two rate panels sit in the flow layout and only one is visible at a time; they
            // are swapped inside a suspended layout.
            this.SuspendLayout();
            panelRate.Visible = !showOverride;
            panelRateOverride.Visible = showOverride;
            this.ResumeLayout();
        }

        /// <summary>
        /// Prefills the override editor from the current override. An empty override shows 0 and
        /// Hourly, with the default radio checked.
        /// </summary>
        private void linkEditRate_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            radioOverrideRate.Checked = !_overriddenRate.IsEmpty();
            textBoxRate.Value = _overriddenRate.Value ?? 0;
            comboBoxRateType.SelectedIndex = (int)_overriddenRate.BillingType;
            radioDefaultRate.Checked = !radioOverrideRate.Checked;
            ToggleRateDisplay(true);
        }

        private void linkCancelRate_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            ToggleRateDisplay(false);
        }

        /// <summary>
        /// Fires for both radio buttons; the rate inputs are enabled only when the raising button
        /// is radioOverrideRate.
        /// </summary>
        private void radioRate_CheckedChanged(object sender, EventArgs e)
        {
            textBoxRate.Enabled = sender == radioOverrideRate;
            comboBoxRateType.Enabled = sender == radioOverrideRate;
        }

        /// <summary>
        /// Called from both the back label and the back image. The elapsed seconds are copied to
        /// the timer before asking, so they stay on the in-memory timer even when the answer is No.
        /// </summary>
        private void navigateBack(object sender, EventArgs e)
        {
            // Save old values before navigating back
            _timer.ElapsedDuration = (int)_ts.TotalSeconds;
            // The Yes/No/Cancel prompt appears only when DetailsChanged finds a difference; with
            // no changes the result is No and the view closes. Cancel leaves the view open.
            DialogResult result = DetailsChanged() ? MessageBox.Show(_presenter.GetResourceByKey("DAV.SysTray.TimerDetail.SaveWarning"), "CyvaVio", MessageBoxButtons.YesNoCancel) : DialogResult.No;

            if (result == DialogResult.Yes)
            {
                updateTimer();
                // Close runs only on a successful save, so a failed save keeps the user in the
                // form.
                _timer.Save((t, success) =>
                {
                    if (success)
                        Close();
                });
            }
            else if (result == DialogResult.No)
            {
                Close();
            }
        }

        /// <summary>
        /// Saves the timer
        /// </summary>
        private void buttonSave_Click(object sender, EventArgs e)
        {
            // Copies the form into the timer and saves; the view closes only when the save
            // callback reports success.
            updateTimer();
            _timer.Save((t, success) =>
            {
                if (success)
                    Close();
            });
        }

        /// <summary>
        /// Deletes the timer
        /// </summary>
        private void buttonDelete_Click(object sender, EventArgs e)
        {
            // Asks for confirmation only when the stored timer or the form holds anything: time,
            // names, texts, codes, the non-billable flag, an override or a non-zero clock. A
            // completely empty timer is deleted without asking.
            if (_timer.ElapsedDuration != 0 || !string.IsNullOrEmpty(_timer.Matter) || !string.IsNullOrEmpty(_timer.Client)
                || !string.IsNullOrEmpty(_timer.Narrative) || !string.IsNullOrEmpty(_timer.ActivityId)
                || !string.IsNullOrEmpty(_timer.TaskId) || !string.IsNullOrEmpty(_timer.PhaseId) || !string.IsNullOrEmpty(_timer.Note)
                || !string.IsNullOrEmpty(comboBoxClient.Text) || !string.IsNullOrEmpty(comboBoxMatter.Text) || !string.IsNullOrEmpty(textBoxNarrative.Text)
                || checkBoxNonBillable.Checked || comboBoxActivity.SelectedItem != null && !string.IsNullOrEmpty(((DA.Activity)comboBoxActivity.SelectedItem).Label)
                || comboBoxTask.SelectedItem != null && !string.IsNullOrEmpty(((DA.PhaseTaskInfo)comboBoxTask.SelectedItem).Description)
                || !string.IsNullOrEmpty(textBoxNotes.Text) || !_overriddenRate.IsEmpty() || _ts.TotalSeconds != 0)
            {
                if (MessageBox.Show(_presenter.GetResourceByKey("DAV.SysTray.TimerDetail.ConfirmDelete"), "CyvaVio", MessageBoxButtons.YesNo) == DialogResult.No)
                {
                    return;
                }
            }
            // Deletion goes through the parent form, which must be a TimersHolder. Any failure is
            // logged, with timeouts named separately, and reported to the user. Close runs after
            // the try either way, so the view also closes when deletion failed.
            try
            {
                ((TimersHolder)ParentForm).DeleteTimer(_timer);
            }
            catch (Exception ex)
            {
                var errorPrefix = ex is TimeoutException ? "A Timeout" : "An unexpected";
                U.Context.Current.Logger.ErrorFormat("{0} exception occurred trying to delete a timer. Error: {1}", errorPrefix, ex);
                U.UI.PaMessageBox.ShowError(U.Context.ResourceManager.GetResourceTranslation("DAV.SysTray.TimerDetail.Error.Delete"));
            }
            Close();
        }

        /// <summary>
        /// Updates the current timer before submit/save
        /// </summary>
        private void updateTimer()
        {
            // A blank client or matter is stored as a single space; validateTimer uses
            // IsNullOrWhiteSpace, so a space still counts as missing.
            _timer.Client = string.IsNullOrWhiteSpace(comboBoxClient.Text) ? " " : comboBoxClient.Text;
            _timer.Matter = string.IsNullOrWhiteSpace(comboBoxMatter.Text) ? " " : comboBoxMatter.Text;
            _timer.Narrative = textBoxNarrative.Text.Trim();

            // Activity and task IDs are touched only while their panel is visible, and each first
            // resolves partly typed text to a list item.
            if (panelActivity.Visible)
            {
                SetSelectedActivity();
                if (comboBoxActivity.SelectedItem != null)
                {
                    var activity = (DA.Activity)comboBoxActivity.SelectedItem;
                    _timer.ActivityId = activity.Id;
                }
                else
                {
                    _timer.ActivityId = string.Empty;
                }
            }
            if (panelTask.Visible)
            {
                SetSelectedTask();
                if (comboBoxTask.SelectedItem != null)
                {
                    var task = (DA.PhaseTaskInfo)comboBoxTask.SelectedItem;
                    // Phase rows have Code equal to PhaseCode. The chosen row sets exactly one of
                    // PhaseId and TaskId and clears the other.
                    if (task.PhaseCode == task.Code)
                    {
                        _timer.PhaseId = task.ID;
                        _timer.TaskId = string.Empty;
                    }
                    else
                    {
                        _timer.TaskId = task.ID;
                        _timer.PhaseId = string.Empty;
                    }
                }
            }
            // IDs are looked up from the display names. A matched matter gives both IDs; otherwise
            // MatterId is empty and ClientId comes from the client name alone.
            var matter = _matterList.Find(_timer.Client, _timer.Matter);
            _timer.MatterId = matter != null ? matter.ID : string.Empty;
            _timer.ClientId = matter != null ? matter.ClientID : _matterList.ClientId(_timer.Client);
            _timer.OverriddenRate = _overriddenRate.Value;
            // RateBillingType is null whenever there is no override, and DetailsChanged reads a
            // null back as Hourly.
            _timer.RateBillingType = _overriddenRate.IsEmpty() ? null : _overriddenRate.BillingType.ToString();
            _timer.Note = textBoxNotes.Text.Trim();
            _timer.IsNonBillable = checkBoxNonBillable.Visible && checkBoxNonBillable.Checked;
            _timer.ElapsedDuration = (int)_ts.TotalSeconds;
        }

        /// <summary>
        /// Checks to see if any changes have been made to refresh the data grid
        /// </summary>
        /// <returns></returns>
        private bool DetailsChanged()
        {
            // Compares the timer's stored values with the controls, treating null stored text as
            // empty, and returns true at the first difference.
            if (!string.Equals(_timer.Client ?? string.Empty, comboBoxClient.Text)
                || !string.Equals(_timer.Matter ?? string.Empty, comboBoxMatter.Text)
                || !string.Equals(_timer.Narrative ?? string.Empty, textBoxNarrative.Text)
                || !string.Equals(_timer.Note ?? string.Empty, textBoxNotes.Text))
            {
                return true;
            }

            // Activity and task comparisons apply only to visible panels that have a selection,
            // and use the same phase-or-task split as updateTimer.
            if (panelActivity.Visible && comboBoxActivity.SelectedItem != null && _timer.ActivityId != ((DA.Activity)comboBoxActivity.SelectedItem).Id)
            {
                return true;
            }
            if (panelTask.Visible && comboBoxTask.SelectedItem != null)
            {
                var phaseTask = (DA.PhaseTaskInfo)comboBoxTask.SelectedItem;
                if (phaseTask.PhaseCode == phaseTask.Code)
                {
                    if (_timer.PhaseId != phaseTask.ID)
                    {
                        return true;
                    }
                }
                else if (_timer.TaskId != phaseTask.ID)
                {
                    return true;
                }
            }

            // A null RateBillingType compares as Hourly, the type Empty() leaves behind, so an
            // empty override matches a timer with no rate type. The non-billable flag counts only
            // while its box is visible.
            if (_overriddenRate.Value != _timer.OverriddenRate
                || !_overriddenRate.BillingType.ToString().Equals(_timer.RateBillingType ?? Rate.RateBillingType.Hourly.ToString())
                || _timer.IsNonBillable != (checkBoxNonBillable.Visible && checkBoxNonBillable.Checked))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Validates the timer
        /// </summary>
        /// <returns>Bool if the form validates</returns>
        private bool validateTimer()
        {
            // Clears earlier warnings, then fails when the client or matter is blank, or when none
            // of narrative, activity or task is set. A zero elapsed time alone does not fail
            // validation; its warning appears only alongside another error.
            hideErrorMessages();
            var isNarrativeSet = !string.IsNullOrWhiteSpace(_timer.Narrative);
            if (string.IsNullOrWhiteSpace(_timer.Client) || string.IsNullOrWhiteSpace(_timer.Matter)
                || (!isNarrativeSet && !IsActivitySet() && !IsTaskSet()))
            {
                this.SuspendLayout();
                panelInvalidForm.Visible = true;
                if (string.IsNullOrWhiteSpace(_timer.Client))
                {
                    panelRequiredClient1.Visible = true;
                    panelRequiredClient2.Visible = true;
                }
                if (string.IsNullOrWhiteSpace(_timer.Matter))
                {
                    panelRequiredMatter1.Visible = true;
                    panelRequiredMatter2.Visible = true;
                }
                if (_timer.ElapsedDuration == 0)
                {
                    panelRequiredTime1.Visible = true;
                    panelRequiredTime2.Visible = true;
                }
                if (!isNarrativeSet)
                {
                    // The narrative message names only the alternatives whose panels are visible;
                    // with a visible panel whose item is set, no narrative message is shown.
                    if (panelTask.Visible && panelActivity.Visible && !IsActivitySet() && !IsTaskSet())
                    {
                        ShowNarrativeError(_presenter.GetResourceByKey("DAV.SysTray.TimerDetail.RequiredNarrativeActivityTask"));
                    }
                    else if (panelTask.Visible && !panelActivity.Visible && !IsTaskSet())
                    {
                        ShowNarrativeError(_presenter.GetResourceByKey("DAV.SysTray.TimerDetail.RequiredNarrativeTask"));
                    }
                    else if (panelActivity.Visible && !panelTask.Visible && !IsActivitySet())
                    {
                        ShowNarrativeError(_presenter.GetResourceByKey("DAV.SysTray.TimerDetail.RequiredNarrativeActivity"));
                    }
                    else if (!panelActivity.Visible && !panelTask.Visible)
                    {
                        // The narrative-only message gets shorter panel heights in place of the
                        // taller designer heights.
                        SetNarrativeErrorHeight();
                        ShowNarrativeError(_presenter.GetResourceByKey("DAV.SysTray.TimerDetail.RequiredNarrative"));
                    }
                }
                // After layout resumes, the parent, which must be a ScrollableControl, is scrolled
                // to the top so the error banner is in view.
                this.ResumeLayout();
                ((ScrollableControl)this.Parent).AutoScrollPosition = Point.Empty;
                return false;
            }
            return true;
        }

        private void ShowNarrativeError(string sError)
        {
            labelRequiredNarrative1.Text = labelRequiredNarrative2.Text = sError;
            panelRequiredNarrative1.Visible = panelRequiredNarrative2.Visible = true;
        }

        /// <summary>
        /// The blank first row has blank text, so selecting it counts as no task.
        /// </summary>
        private bool IsTaskSet()
        {
            if (comboBoxTask.SelectedItem != null && !string.IsNullOrWhiteSpace(comboBoxTask.Text))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Same rule as IsTaskSet: the blank row or blank typed text counts as no activity.
        /// </summary>
        private bool IsActivitySet()
        {
            if (comboBoxActivity.SelectedItem != null && !string.IsNullOrWhiteSpace(comboBoxActivity.Text))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Heights for the single-line narrative message: outer panel 40, inner panel 34, banner
        /// 21.
        /// </summary>
        private void SetNarrativeErrorHeight()
        {
            panelRequiredNarrative1.Height = 40;
            panel4.Height = 34;
            panelRequiredNarrative2.Height = 21;
        }

        /// <summary>
        /// Hides every warning panel. The narrative panels keep any height that
        /// SetNarrativeErrorHeight has set.
        /// </summary>
        private void hideErrorMessages()
        {
            this.SuspendLayout();
            panelInvalidForm.Visible = false;
            panelRequiredClient1.Visible = false;
            panelRequiredTime1.Visible = false;
            panelRequiredClient2.Visible = false;
            panelRequiredMatter1.Visible = false;
            panelRequiredMatter2.Visible = false;
            panelRequiredTime2.Visible = false;
            panelRequiredNarrative1.Visible = false;
            panelRequiredNarrative2.Visible = false;
            this.ResumeLayout();
        }
        #endregion

        #region Client / Matter
        /// <summary>
        /// Initializes the Client/Matter combo boxes with data from the MatterList passed to the timer.
        /// </summary>
        private void initializeClientMatter()
        {
            // Binds the lists first so the names set below can be matched. Names are dropped when
            // their IDs are missing; when either name is then empty, the parent TimersHolder, if
            // one hosts the control, is asked to fill the names from the IDs on _timer.
            SetClientMatterDropdowns();

            if (string.IsNullOrEmpty(_timer.ClientId)) { _timer.Client = null; };
            if (string.IsNullOrEmpty(_timer.MatterId)) { _timer.Matter = null; };

            if (string.IsNullOrEmpty(_timer.Client) || string.IsNullOrEmpty(_timer.Matter))
            {
                if (this.ParentForm != null) { ((TimersHolder)this.ParentForm).GetClientMatterDisplayNameFromID(_timer); }
            }

            //Select the matter and client from the combo boxes
            SetClientText = _timer.Client;
            // MatterText selects by _timer.MatterId rather than by name, so the matter shown
            // depends on that ID being in the bound list.
            MatterText = _timer.Matter;
        }

        /// <summary>
        /// Adds the matter and client lists to the combo boxes.
        /// </summary>
        private bool SetClientMatterDropdowns()
        {
            //Populate Client Dropdown
            var clientList = _matterList.GetDistinctClientList();
            // Client names are sorted, with an empty entry first as the no-client choice. The
            // matter dictionary gets an empty entry under key "0", and Add throws if a matter
            // already uses that ID. The method always returns true.
            clientList.Sort();
            clientList.Insert(0, string.Empty);
            comboBoxClient.Items.AddRange(clientList.ToArray());

            Dictionary<string, string> matterItems = GetFullMatterList();
            matterItems.Add("0", string.Empty);
            SetMatterComboBox(matterItems);
            return true;
        }

        /// <summary>
        /// Sets the DataSource, Display Member, and Value Member of the Matter drop down.
        /// </summary>
        /// <param name="matterItems">Dictionary where Key = Matter ID and Value = Matter Display Name</param>
        private void SetMatterComboBox(Dictionary<string, string> matterItems)
        {
            // Both SelectedIndexChanged handlers are detached while rebinding; otherwise binding
            // and resetting the selection would run client reselection and a rate reload. The
            // matter is left with no selection and empty text, and callers reselect afterwards.
            comboBoxMatter.SelectedIndexChanged -= this.comboBoxMatter_SelectedIndexChanged;
            comboBoxClient.SelectedIndexChanged -= this.comboBoxClient_SelectedIndexChanged;
            comboBoxMatter.DataSource = new BindingSource(matterItems, null);
            comboBoxMatter.DisplayMember = "Value";
            comboBoxMatter.ValueMember = "Key";
            comboBoxMatter.SelectedIndex = -1;
            comboBoxMatter.Text = string.Empty;
            comboBoxMatter.SelectedIndexChanged += this.comboBoxMatter_SelectedIndexChanged;
            comboBoxClient.SelectedIndexChanged += this.comboBoxClient_SelectedIndexChanged;
        }

        /// <summary>
        /// Sets the selected item and text in the client drop down.
        /// </summary>
        private string SetClientText
        {
            set
            {
                // An empty value clears the client. Otherwise the text is set, and if the combo
                // box does not keep it exactly, it is replaced with WindowsOSHelper.CleanName of
                // the value.
                if (string.IsNullOrEmpty(value))
                {
                    comboBoxClient.SelectedIndex = -1;
                    comboBoxClient.Text = string.Empty;
                }
                else
                {
                    comboBoxClient.Text = value;
                    if (comboBoxClient.Text.Equals(value) == false) { comboBoxClient.Text = U.Helpers.WindowsOSHelper.CleanName(value); }
                }
            }
        }

        #region Helpers
        /// <summary>
        /// Gets or Sets the selected item and text in the matter drop down.
        /// </summary>
        public string MatterText
        {
            get
            {
                // Returns the selected matter's display text with any " | " suffix removed by
                // getMatterName, or empty when nothing is selected or the selected item cannot be
                // read as a KeyValuePair.
                try
                {
                    var selection = comboBoxMatter.SelectedItem;
                    return (selection != null ? getMatterName(((KeyValuePair<string, string>)selection).Value) : string.Empty);
                }
                catch (Exception ex)
                {
                    U.Context.Current.Logger.Error("Get MatterText Exception.", ex);
                    return string.Empty;
                }
            }
            set
            {
                if (string.IsNullOrEmpty(value))
                {
                    comboBoxMatter.SelectedIndex = -1;
                    comboBoxMatter.Text = string.Empty;
                }
                else
                {
                    // Pairs each bound item with its position for the ID lookup below, which
                    // ignores case.
                    var results = comboBoxMatter.Items.OfType<KeyValuePair<string, string>>().Select((item, index) => new { item, index });
                    // The matter is selected by _timer.MatterId, not by the name passed in. If
                    // that ID is not in the current items, no item is selected.
                    var index = (from x in results
                                 where x.item.Key.Equals(_timer.MatterId, StringComparison.InvariantCultureIgnoreCase)
                                 select x.index).DefaultIfEmpty(-1).First();
                    comboBoxMatter.SelectedIndex = index;
                    // When the resulting text differs from value, including when no item was
                    // selected, the text is set to CleanName of value.
                    if (comboBoxMatter.Text.Equals(value) == false) { comboBoxMatter.Text = U.Helpers.WindowsOSHelper.CleanName(value); }
                }
            }
        }
        #endregion

        #region UI Events
        /// <summary>
        /// When the dropdown changes and a valid selection is present, this function will attempt to determine the matching client.
        /// </summary>
        private void comboBoxMatter_SelectedIndexChanged(object sender, EventArgs e)
        {
            //Set the matter combo selection
            if (comboBoxMatter.SelectedItem != null)
            {
                // Picking a matter selects its client, which can in turn raise
                // comboBoxClient_SelectedIndexChanged and rebind the matter list.
                var selection = (KeyValuePair<string, string>)comboBoxMatter.SelectedItem;

                SetClientSelection(selection);
            }

            //Update the rate UI
            if (!string.IsNullOrEmpty(comboBoxMatter.Text) && !string.IsNullOrEmpty(comboBoxClient.Text))
            {
                // An override belongs to the client and matter it was saved with, so choosing a
                // different pair empties it before the rate reloads. When the matter is not found,
                // the rate is loaded with an empty matter ID and the client ID looked up from the
                // timer's saved client name.
                if (comboBoxMatter.Text != _timer.Matter || comboBoxClient.Text != _timer.Client)
                {
                    _overriddenRate.Empty();
                }
                var m = _matterList.Find(comboBoxClient.Text, comboBoxMatter.Text);
                initializeRate(m != null ? m.ID : string.Empty, m != null ? m.ClientID : _matterList.ClientId(_timer.Client));
            }
            // Any open override editor closes whenever the matter selection changes.
            ToggleRateDisplay(false);
        }

        /// <summary>
        /// Selects the proper client from the list matching the input value.
        /// </summary>
        /// <param name="matterSelection"></param>
        /// <returns></returns>
        private string SetClientSelection(KeyValuePair<string, string> matterSelection)
        {
            //setting the client dropdown based off the selected Matter name/client name. Set each time because it can be set from other areas (via the outlook add-in)
            var matterName = getMatterName(matterSelection.Value);
            // Finds the clients that have a matter with this name. A single client is selected
            // directly; several are told apart by the matter ID key. FindStringExact returns -1
            // for a name not in the list, which clears the client selection, and an unknown matter
            // name changes nothing and returns empty.
            var foundClients = _matterList.GetDistinctClientList(matterName);
            if (foundClients.Count <= 0)
            {
                return string.Empty;
            }

            if (foundClients.Count == 1)
            {
                comboBoxClient.SelectedIndex = comboBoxClient.FindStringExact(foundClients.FirstOrDefault());
                return foundClients.FirstOrDefault();
            }
            else
            {
                var clientDisplayName = _matterList.FindClient(matterSelection.Key, matterName);
                comboBoxClient.SelectedIndex = comboBoxClient.FindStringExact(clientDisplayName);
                return clientDisplayName;
            }
        }

        /// <summary>
        /// When the client dropdown changes, this function will update the matter dropdown with the appropriate matters.
        /// </summary>
        private void comboBoxClient_SelectedIndexChanged(object sender, EventArgs e)
        {
            MellaLor.Utilities.ElvoLix.Resources.ResourceMessagesManager resMessageMgr = MellaLor.Utilities.ElvoLix.Resources.ResourceMessagesManager.Instance();
            string noMattersString = resMessageMgr.GetResourceTranslation("DAV.Calendar.FormRegion.NoMatters");
            // The current matter name is read before rebinding, because SetMatterComboBox clears
            // the matter selection.
            string currentMatter = MatterText;

            // No client, or the blank client row, restores the full matter list without trying to
            // reselect the previous matter.
            if (comboBoxClient.SelectedItem == null || string.IsNullOrEmpty(comboBoxClient.SelectedItem.ToString()))
            {
                SetMatterComboBox(GetFullMatterList());
            }
            else
            {
                //Filter the drop down by the client
                var sClient = (string)comboBoxClient.SelectedItem;
                Dictionary<string, string> distMatters = GetDistinctMatterList(sClient);
                // A client with no matters leaves the matter box unbound and empty. GetMatterIndex
                // then fails its cast, logs it and returns -1, so the selection is cleared below.
                if (!distMatters.Any())
                {
                    // Clear data source and matter object.
                    comboBoxMatter.DataSource = null;
                    comboBoxMatter.Text = string.Empty;
                }
                else
                {
                    SetMatterComboBox(distMatters);
                }

                if (!string.IsNullOrEmpty(currentMatter))
                {
                    //Try to select the existing matter item.
                    if (GetMatterIndex(currentMatter) != -1)
                    {
                        // The previous matter stays selected when the filtered list still holds
                        // its display name; otherwise the matter box is left with no selection.
                        int matterIndex = GetMatterIndex(currentMatter);
                        comboBoxMatter.SelectedIndex = matterIndex;
                    }
                    else
                    {
                        comboBoxMatter.SelectedIndex = -1;
                    }
                    ToggleRateDisplay(false);
                }
            }
        } //fnEnd

        private string getMatterName(string matterSelection)
        {
            // Cuts at the first " | " separator, so "Matter A | Client B" gives "Matter A". A
            // separator at position 0 is not cut, because the test is > 0.
            return matterSelection.IndexOf(" | ") > 0 ?
                matterSelection.Substring(0, matterSelection.IndexOf(" | ")) : matterSelection; //Strip Client name
        }

        /// <summary>
        /// When the user inputs something in the Client combobox that doesn't match a client, this event will reset the matter combobox to a list of all matters.
        /// This also verifies that the input corresponds to a client in the list if not, it marks the combobox as empty.
        /// </summary>
        private void comboBoxClient_TextChanged(object sender, EventArgs e)
        {
            //if user removed client selection, reset Matter DropDown to All
            if (string.IsNullOrEmpty(comboBoxClient.Text))
            {
                // Clearing the client text restores the full matter list, so any matter can be
                // picked again.
                comboBoxClient.SelectedItem = -1;
                SetMatterComboBox(GetFullMatterList());
            }//fi
        }//fnEnd

        /// <summary>
        /// Loops through all items in the matter dropdown looking for the matching matter referenced by the sMatterDisplayName
        /// </summary>
        /// <param name="sMatterDisplayName">String name of the matter to get index of</param>
        /// <returns>Index of the matter in the dropdown</returns>
        private int GetMatterIndex(string sMatterDisplayName)
        {
            // Reads the dictionary behind the matter BindingSource and returns the Items index of
            // the first entry whose display value equals the text exactly. It returns -1 when
            // nothing matches, or when the matter box is not bound to a BindingSource over a
            // dictionary, in which case the cast failure is logged.
            try
            {
                var matterListBound = (Dictionary<string, string>)((BindingSource)comboBoxMatter.DataSource).DataSource;    //returns all the items bound to the matter dropdown

                //iterate through all of the items checking to see if the current item is the one we are looking for.
                foreach (KeyValuePair<string, string> item in matterListBound)
                {
                    if (item.Value == sMatterDisplayName) //if this is a match
                    {
                        return comboBoxMatter.Items.IndexOf(item);   //return its index
                    }
                }
            }
            catch (Exception e)
            {
                U.Context.Current.Logger.Error("GetMatterIndex Exception.", e);
            }
            return -1;
        }//fnEnd

        /// <summary>
        /// When the Client Box loses focus, make sure the selected item is valid. If not, set the Box to a blank state and reset the Matter combobox to show all the Selections.
        /// </summary>
        private void comboBoxClient_LostFocus(object sender, EventArgs e)
        {
            // Free text that is not one of the client names is cleared, and the full matter list
            // is restored.
            if (comboBoxClient.Text != string.Empty && !comboBoxClient.Items.Contains(comboBoxClient.Text))
            {
                comboBoxClient.SelectedItem = -1;
                comboBoxClient.Text = string.Empty;
                SetMatterComboBox(GetFullMatterList());
            }
        }//fnEnd

        /// <summary>
        /// Fires when the matter combobox loses focus and checks to see if there is a valid matter selection.
        /// If there is not a matter found, it will clear the textbox and set the timer matter property to an empty string.
        /// </summary>
        private void comboBoxMatter_LostFocus(object sender, EventArgs e)
        {
            // When MatterText is not found among the bound display values, both the matter text
            // and the timer's matter name are cleared.
            if (GetMatterIndex(MatterText) == -1)
            {
                comboBoxMatter.Text = _timer.Matter = string.Empty;
            }
        }//fnEnd

        private void comboBoxClient_KeyDown(object sender, KeyEventArgs e)
        {
            // Any key press closes an open client drop-down list; the matter box below does the
            // same.
            comboBoxClient.DroppedDown = false;
        }

        private void comboBoxMatter_KeyDown(object sender, KeyEventArgs e)
        {
            comboBoxMatter.DroppedDown = false;
        }

        /// <summary>
        /// Runs on selection change and on lost focus. It resolves typed text to a task, then
        /// points the code-set box at the first set whose TaskList contains that task, skipping the
        /// set whose Code is "All". The code-set change is not user-committed, so the task list is
        /// not rebound.
        /// </summary>
        private void comboBoxTask_Validate(object sender, EventArgs e)
        {
            try
            {
                SetSelectedTask();

                if (comboBoxTask.SelectedItem != null)
                {
                    var matterItem = (DA.PhaseTaskInfo)comboBoxTask.SelectedItem;
                    var phaseTaskList = (List<DA.PhaseTask>)comboBoxCodeSet.DataSource;
                    var taskItem = phaseTaskList.FirstOrDefault(item => !item.Code.Equals("All") && item.TaskList.IndexOf(matterItem) >= 0);

                    if (taskItem != null)
                    {
                        comboBoxCodeSet.SelectedIndex = comboBoxCodeSet.FindStringExact(taskItem.Display);
                    }
                }
            }
            catch (Exception ex)
            {
                U.Context.Current.Logger.Error("comboBoxTask validation Exception.", ex);
            }
        }

        private void SetSelectedTask()
        {
            // This runs only when the text matches no item. The first task whose Display
            // contains the text is used; no match falls back to the blank row.
            if (panelTask.Visible && comboBoxTask.SelectedItem == null) // Autocomplete
            {
                try
                {
                    // Matches against the rows currently bound, which depend on the chosen code
                    // set. For example, typing "draft" picks the first task whose Display contains
                    // "draft" in any case; empty text is contained in every Display, so the first
                    // row is picked.
                    var phaseTaskList = comboBoxTask.Items.OfType<DA.PhaseTaskInfo>().ToList();
                    var resultTask = phaseTaskList.Where(e => e.Display.IndexOf(comboBoxTask.Text, StringComparison.OrdinalIgnoreCase) >= 0);

                    if (resultTask.Count() > 0)
                    {
                        comboBoxTask.SelectedItem = resultTask.First();
                    }
                    else
                    {
                        comboBoxTask.SelectedIndex = 0;
                    }
                }
                catch (Exception ex)
                {
                    U.Context.Current.Logger.Error("Can't determine Task.", ex);
                }
            }
        }

        /// <summary>
        /// Each activity change resolves typed text, closes the override editor and recalculates
        /// the rate with the default argument, which empties any override when overrides are
        /// enabled.
        /// </summary>
        private void comboBoxActivity_Validate(object sender, EventArgs e)
        {
            SetSelectedActivity();
            ToggleRateDisplay(false);
            SetRateUI();
        }

        // Try to autocomplete partially typed code
        private void SetSelectedActivity()
        {
            if (panelActivity.Visible && comboBoxActivity.SelectedItem == null) // Autocomplete
            {
                try
                {
                    // Searches _activities, header rows included, for the first Label that
                    // contains the typed text in any case; no match selects the blank row at index
                    // 0.
                    var resultActivity = _activities.Where(e => e.Label.IndexOf(comboBoxActivity.Text, StringComparison.OrdinalIgnoreCase) >= 0);

                    if (resultActivity.Count() > 0)
                    {
                        comboBoxActivity.SelectedItem = resultActivity.First();
                    }
                    else
                    {
                        comboBoxActivity.SelectedIndex = 0;
                    }
                }
                catch (Exception ex)
                {
                    U.Context.Current.Logger.Error("Can't determine Activity.", ex);
                }
            }
        }
        #endregion

        #region Data Source Methods
        /// <summary>
        /// Turns the matterList in the current timer into a Dictionary with the key as the ID and value as the display Name
        /// </summary>
        /// <returns>Dictionary of IDs and display names of Matters</returns>
        private Dictionary<string, string> GetFullMatterList()
        {
            //return the whole matterlist based on key value pairs of MatterID to Matter Name
            return _matterList.Where(matter => !string.IsNullOrEmpty(matter.ID) && !string.IsNullOrEmpty(matter.Name))
                .ToDictionary(matter => matter.ID, matter => matter.Name);
        }//fnEnd

        /// <summary>
        /// Creates a dictionary containing the MatterID to display name for all matters associated with the given client name
        /// </summary>
        /// <param name="sClient">Client name to find associated matters of</param>
        /// <returns></returns>
        private Dictionary<string, string> GetDistinctMatterList(string sClient)
        {
            //Create and initialize local variables.
            var distinctList = new Dictionary<string, string>();
            // Matter names for the client are mapped to IDs through _matterList.Find. A failure on
            // one matter, such as a name Find cannot resolve or a repeated ID, is logged and that
            // matter is left out while the rest are kept.
            var currentClientMatters = _matterList.GetDistinctMatterList(sClient);

            // iterate through the found matters and adding them to the distinctList
            foreach (string sMatter in currentClientMatters)
            {
                //create a dictionary item with the key being the matterID and the value being the display name of the matter.
                try
                {
                    if (!string.IsNullOrEmpty(sClient) && !string.IsNullOrEmpty(sMatter))
                    {
                        distinctList.Add(_matterList.Find(sClient, sMatter).ID, sMatter);
                    }
                }
                catch (Exception e)
                {
                    U.Context.Current.Logger.Error("Get distinct MatterList Exception.", e);
                }
            }//foreach

            //return the dictionary
            return distinctList;
        }//fnEnd
        #endregion
        #endregion

        #region Rate Class

        /// <summary>
        /// This class is used to simulate rate structure for display purposes and does not match server structure
        /// </summary>
        private class Rate
        {
            /// <summary>
            /// Currency formats are read once from the presenter's resources and used by ToString
            /// as composite format strings, with the value as argument 0.
            /// </summary>
            private string _curencyRateSymbol;
            private string _curencyFlatSymbol;

            /// <summary>
            /// A null Value means no rate. IsEmpty reads only this, and Empty also resets the
            /// billing type to Hourly.
            /// </summary>
            public decimal? Value { get; set; }
            public RateBillingType BillingType { get; set; }

            public Rate(MellaLor.SysTray.BusinessLogic.SysTrayPresenter presenter)
            {
                _curencyRateSymbol = presenter.GetResourceByKey("DAV.SysTray.TimerDetail.CurrencyRateSymbol");
                _curencyFlatSymbol = presenter.GetResourceByKey("DAV.SysTray.TimerDetail.CurrencyFlatSymbol");
            }

            public void Empty()
            {
                Value = null;
                BillingType = RateBillingType.Hourly;
            }

            public bool IsEmpty()
            {
                return !Value.HasValue;
            }

            /// <summary>
            /// A null value empties the rate. Otherwise a type string that does not parse as a
            /// RateBillingType falls back to Hourly: "Flat" gives Flat, while null or "Daily" gives
            /// Hourly.
            /// </summary>
            public void SetValue(decimal? value, string billingType)
            {
                if (value.HasValue)
                {
                    RateBillingType type;
                    BillingType = Enum.TryParse(billingType, out type) ? type : RateBillingType.Hourly;
                    Value = value;
                }
                else
                {
                    Empty();
                }
            }

            #region Common Functions and Types
            /// <summary>
            /// Overriden Equals operator
            /// </summary>
            /// <param name="obj">object to compare to</param>
            /// <returns></returns>
            public override bool Equals(object obj)
            {
                // Rates are equal when both the types and the values match, with two null values
                // counting as equal.
                if (obj == null || GetType() != obj.GetType()) { return false; }
                Rate comparer = (Rate)obj;

                return Value == comparer.Value && Value.HasValue == comparer.Value.HasValue && BillingType == comparer.BillingType;
            }

            /// <summary>
            /// Formats the rate value with the currency symbol matching its billing type.
            /// </summary>
            /// <returns></returns>
            public override string ToString()
            {
                // An empty rate prints as empty text; otherwise the Flat or hourly resource format
                // is filled with the value.
                if (Value == null) { return string.Empty; }
                else { return string.Format(BillingType == RateBillingType.Flat ? _curencyFlatSymbol : _curencyRateSymbol, Value.Value); };
            }

            /// <summary>
            /// Hash code built from the value and billing type
            /// </summary>
            /// <returns></returns>
            public override int GetHashCode()
            {
                // Hashes the same two members that Equals compares, so equal rates hash alike.
                return new { Value, BillingType }.GetHashCode();
            }//fnEnd

            /// <summary>
            /// Member order matters: linkSaveRate and linkEditRate convert between these values and
            /// comboBoxRateType indexes, and Hourly is the type that Empty assigns.
            /// </summary>
            public enum RateBillingType
            {
                Hourly,
                Flat
            }
            #endregion
        }
        #endregion
    }
}
