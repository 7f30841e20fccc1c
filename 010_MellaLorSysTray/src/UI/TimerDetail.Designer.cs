namespace MellaLor.SysTray.UI
{
    using System;
    using System.Collections.Generic;
    using System.Drawing;
    using System.Windows.Forms;

    using BL = MellaLor.SysTray.BusinessLogic.TimeAndBilling;
    using DA = MellaLor.Utilities.ElvoLix.TimeAndBilling;
    using C = MellaLor.Utilities.ElvoLix.Calendar;
    using U = MellaLor.Utilities;

    public partial class TimerDetail : UserControl
    {
        #region Declarations
        private System.ComponentModel.IContainer components;
        private Button buttonDelete;
        private Label labelBack;
        private Button buttonSubmit;
        private Button buttonSave;
        private Label labelTime;
        private ComboBox comboBoxClient;
        private Label labelMatter;
        private Label label2;
        private Label labelNarrative;
        private TextBox textBoxNarrative;
        private Label labelTotalTime;
        private Label labelActivity;
        private ComboBox comboBoxTask;
        private Label labelTask;
        private ComboBox comboBoxCodeSet;
        private Label labelNotes;
        private ComboBox comboBoxMatter;
        private TextBox textBoxNotes;
        private ComboBox comboBoxActivity;
        private Label labelRateLabel;
        private CheckBox checkBoxNonBillable;
        private Panel panelTime;
        private Panel panelClient;
        private Panel panelMatter;
        private Panel panelActivity;
        private Panel panelTask;
        private Panel panelNarrative;
        private Panel panelNotes;
        private PictureBox pictureBoxBack;
        private PictureBox pictureBoxPlay;
        private MellaLor.SysTray.BusinessLogic.SysTrayPresenter _presenter;
        private DA.PhaseTaskList _phaseTaskList;
        private FlowLayoutPanel flowLayoutPanelHolder;
        private Panel panelRate;
        private Panel panelRateOverride;
        private LinkLabel linkSaveRate;
        private RadioButton radioDefaultRate;
        private Label labelDefaultRate;
        private LinkLabel linkCancelRate;
        private Panel panelRequiredClient1;
        private Label labelRequiredClient1;
        private Label labelRequiredTime1;
        private Panel panel1;
        private Panel panel2;
        private PictureBox pictureBoxClientWarning;
        private PictureBox pictureBoxTimeWarning;
        private Panel panelRequiredMatter1;
        private Panel panelRequiredTime1;
        private Panel panel3;
        private PictureBox pictureBoxMatterWarning;
        private Label labelRequiredMatter1;
        private Panel panelRequiredNarrative1;
        private Panel panel4;
        private PictureBox pictureBoxNarrativeWarning;
        private Label labelRequiredNarrative1;
        private Panel panelInvalidForm;
        private PictureBox pictureBox1;
        private Label labelInvalidForm;
        private Panel panelRequiredClient2;
        private Label labelRequiredClient2;
        private Label label3;
        private Panel panelRequiredMatter2;
        private Panel panelRequiredTime2;
        private Label label4;
        private Label label5;
        private Label labelRequiredMatter2;
        private Label labelRequiredTime2;
        private Panel panelRequiredNarrative2;
        private Label label6;
        private Label labelRequiredNarrative2;
        private DA.RateGetResponse _rateResponse;
        private System.Windows.Forms.Timer timer1;
        private Utilities.UI.WatermarkTextBox watermarkTextBoxMin;
        private Utilities.UI.WatermarkTextBox watermarkTextBoxHour;
        private Label labelTimerPaused;
        private Utilities.UI.WatermarkTextBox watermarkTextBoxInterval;
        private Label labelNarrativeRemain;
        private Label labelNotesRemain;
        private NumericUpDown textBoxRate;
        private Label labelClient;
        private Label labelOverridden;
        private ComboBox comboBoxRateType;
        private RadioButton radioOverrideRate;
        private Label labelSelectedRate;
        private LinkLabel linkEditRate;
        private C.MatterList _matterList;
        private BL.TRTimer _timer;
        private List<DA.Activity> _activities;
        private TimeSpan _ts;
        private Panel panelFooter;
        private Panel panelHeader;
        private Rate _defaultRate;
        private Rate _overriddenRate;
        #endregion
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.Windows.Forms.Label labelSeparator;
            this.buttonDelete = new System.Windows.Forms.Button();
            this.labelBack = new System.Windows.Forms.Label();
            this.buttonSubmit = new System.Windows.Forms.Button();
            this.buttonSave = new System.Windows.Forms.Button();
            this.labelTime = new System.Windows.Forms.Label();
            this.comboBoxClient = new System.Windows.Forms.ComboBox();
            this.labelMatter = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.labelNarrative = new System.Windows.Forms.Label();
            this.textBoxNarrative = new System.Windows.Forms.TextBox();
            this.labelTotalTime = new System.Windows.Forms.Label();
            this.labelActivity = new System.Windows.Forms.Label();
            this.comboBoxTask = new System.Windows.Forms.ComboBox();
            this.labelTask = new System.Windows.Forms.Label();
            this.comboBoxCodeSet = new System.Windows.Forms.ComboBox();
            this.labelNotes = new System.Windows.Forms.Label();
            this.comboBoxMatter = new System.Windows.Forms.ComboBox();
            this.textBoxNotes = new System.Windows.Forms.TextBox();
            this.comboBoxActivity = new System.Windows.Forms.ComboBox();
            this.labelRateLabel = new System.Windows.Forms.Label();
            this.checkBoxNonBillable = new System.Windows.Forms.CheckBox();
            this.panelTime = new System.Windows.Forms.Panel();
            this.watermarkTextBoxInterval = new MellaLor.Utilities.UI.WatermarkTextBox();
            this.labelTimerPaused = new System.Windows.Forms.Label();
            this.watermarkTextBoxMin = new MellaLor.Utilities.UI.WatermarkTextBox();
            this.watermarkTextBoxHour = new MellaLor.Utilities.UI.WatermarkTextBox();
            this.pictureBoxPlay = new System.Windows.Forms.PictureBox();
            this.panelClient = new System.Windows.Forms.Panel();
            this.labelClient = new System.Windows.Forms.Label();
            this.panelMatter = new System.Windows.Forms.Panel();
            this.panelActivity = new System.Windows.Forms.Panel();
            this.panelTask = new System.Windows.Forms.Panel();
            this.panelNarrative = new System.Windows.Forms.Panel();
            this.labelNarrativeRemain = new System.Windows.Forms.Label();
            this.panelNotes = new System.Windows.Forms.Panel();
            this.labelNotesRemain = new System.Windows.Forms.Label();
            this.flowLayoutPanelHolder = new System.Windows.Forms.FlowLayoutPanel();
            this.panelInvalidForm = new System.Windows.Forms.Panel();
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            this.labelInvalidForm = new System.Windows.Forms.Label();
            this.panelRequiredClient2 = new System.Windows.Forms.Panel();
            this.label3 = new System.Windows.Forms.Label();
            this.labelRequiredClient2 = new System.Windows.Forms.Label();
            this.panelRequiredMatter2 = new System.Windows.Forms.Panel();
            this.label4 = new System.Windows.Forms.Label();
            this.labelRequiredMatter2 = new System.Windows.Forms.Label();
            this.panelRequiredTime2 = new System.Windows.Forms.Panel();
            this.label5 = new System.Windows.Forms.Label();
            this.labelRequiredTime2 = new System.Windows.Forms.Label();
            this.panelRequiredNarrative2 = new System.Windows.Forms.Panel();
            this.label6 = new System.Windows.Forms.Label();
            this.labelRequiredNarrative2 = new System.Windows.Forms.Label();
            this.panelRequiredTime1 = new System.Windows.Forms.Panel();
            this.panel2 = new System.Windows.Forms.Panel();
            this.pictureBoxTimeWarning = new System.Windows.Forms.PictureBox();
            this.labelRequiredTime1 = new System.Windows.Forms.Label();
            this.panelRequiredClient1 = new System.Windows.Forms.Panel();
            this.panel1 = new System.Windows.Forms.Panel();
            this.pictureBoxClientWarning = new System.Windows.Forms.PictureBox();
            this.labelRequiredClient1 = new System.Windows.Forms.Label();
            this.panelRequiredMatter1 = new System.Windows.Forms.Panel();
            this.panel3 = new System.Windows.Forms.Panel();
            this.pictureBoxMatterWarning = new System.Windows.Forms.PictureBox();
            this.labelRequiredMatter1 = new System.Windows.Forms.Label();
            this.panelRequiredNarrative1 = new System.Windows.Forms.Panel();
            this.panel4 = new System.Windows.Forms.Panel();
            this.pictureBoxNarrativeWarning = new System.Windows.Forms.PictureBox();
            this.labelRequiredNarrative1 = new System.Windows.Forms.Label();
            this.panelRateOverride = new System.Windows.Forms.Panel();
            this.radioDefaultRate = new System.Windows.Forms.RadioButton();
            this.labelDefaultRate = new System.Windows.Forms.Label();
            this.radioOverrideRate = new System.Windows.Forms.RadioButton();
            this.textBoxRate = new System.Windows.Forms.NumericUpDown();
            this.comboBoxRateType = new System.Windows.Forms.ComboBox();
            this.linkSaveRate = new System.Windows.Forms.LinkLabel();
            this.linkCancelRate = new System.Windows.Forms.LinkLabel();
            this.panelRate = new System.Windows.Forms.Panel();
            this.labelOverridden = new System.Windows.Forms.Label();
            this.labelSelectedRate = new System.Windows.Forms.Label();
            this.linkEditRate = new System.Windows.Forms.LinkLabel();
            this.pictureBoxBack = new System.Windows.Forms.PictureBox();
            this.timer1 = new System.Windows.Forms.Timer(this.components);
            this.panelFooter = new System.Windows.Forms.Panel();
            this.panelHeader = new System.Windows.Forms.Panel();
            labelSeparator = new System.Windows.Forms.Label();
            this.panelTime.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBoxPlay)).BeginInit();
            this.panelClient.SuspendLayout();
            this.panelMatter.SuspendLayout();
            this.panelActivity.SuspendLayout();
            this.panelTask.SuspendLayout();
            this.panelNarrative.SuspendLayout();
            this.panelNotes.SuspendLayout();
            this.flowLayoutPanelHolder.SuspendLayout();
            this.panelInvalidForm.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
            this.panelRequiredClient2.SuspendLayout();
            this.panelRequiredMatter2.SuspendLayout();
            this.panelRequiredTime2.SuspendLayout();
            this.panelRequiredNarrative2.SuspendLayout();
            this.panelRequiredTime1.SuspendLayout();
            this.panel2.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBoxTimeWarning)).BeginInit();
            this.panelRequiredClient1.SuspendLayout();
            this.panel1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBoxClientWarning)).BeginInit();
            this.panelRequiredMatter1.SuspendLayout();
            this.panel3.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBoxMatterWarning)).BeginInit();
            this.panelRequiredNarrative1.SuspendLayout();
            this.panel4.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBoxNarrativeWarning)).BeginInit();
            this.panelRateOverride.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.textBoxRate)).BeginInit();
            this.panelRate.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBoxBack)).BeginInit();
            this.panelFooter.SuspendLayout();
            this.panelHeader.SuspendLayout();
            this.SuspendLayout();
            // 
            // labelSeparator
            // 
            labelSeparator.AutoSize = true;
            labelSeparator.BorderStyle = BorderStyle.Fixed3D;
            labelSeparator.Font = new System.Drawing.Font("Microsoft Sans Serif", 10F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            labelSeparator.Location = new System.Drawing.Point(50, 63);
            labelSeparator.Name = "labelSeparator";
            labelSeparator.Size = new System.Drawing.Size(2, 19);
            labelSeparator.TabIndex = 15;
            // 
            // buttonDelete
            // 
            this.buttonDelete.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(224)))), ((int)(((byte)(224)))), ((int)(((byte)(224)))));
            this.buttonDelete.FlatStyle = FlatStyle.Popup;
            this.buttonDelete.Font = new System.Drawing.Font("Microsoft Sans Serif", 10F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.buttonDelete.Location = new System.Drawing.Point(270, 5);
            this.buttonDelete.Margin = new Padding(5);
            this.buttonDelete.Name = "buttonDelete";
            this.buttonDelete.Size = new System.Drawing.Size(75, 30);
            this.buttonDelete.TabIndex = 30;
            this.buttonDelete.Text = "Delete";
            this.buttonDelete.UseVisualStyleBackColor = false;
            this.buttonDelete.Click += new System.EventHandler(this.buttonDelete_Click);
            // 
            // labelBack
            // 
            this.labelBack.AutoSize = true;
            this.labelBack.BackColor = System.Drawing.SystemColors.Window;
            this.labelBack.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.labelBack.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(13)))), ((int)(((byte)(95)))), ((int)(((byte)(160)))));
            this.labelBack.Location = new System.Drawing.Point(26, 9);
            this.labelBack.Name = "labelBack";
            this.labelBack.Size = new System.Drawing.Size(77, 20);
            this.labelBack.TabIndex = 31;
            this.labelBack.TabStop = true;
            this.labelBack.Text = "All Timers";
            this.labelBack.Click += new System.EventHandler(this.navigateBack);
            // 
            // buttonSubmit
            // 
            this.buttonSubmit.AutoSize = true;
            this.buttonSubmit.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(13)))), ((int)(((byte)(95)))), ((int)(((byte)(160)))));
            this.buttonSubmit.FlatStyle = FlatStyle.Popup;
            this.buttonSubmit.Font = new System.Drawing.Font("Microsoft Sans Serif", 10F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.buttonSubmit.ForeColor = System.Drawing.Color.White;
            this.buttonSubmit.Location = new System.Drawing.Point(5, 5);
            this.buttonSubmit.Margin = new Padding(5);
            this.buttonSubmit.Name = "buttonSubmit";
            this.buttonSubmit.Size = new System.Drawing.Size(96, 30);
            this.buttonSubmit.TabIndex = 26;
            this.buttonSubmit.Text = "Submit Time";
            this.buttonSubmit.UseVisualStyleBackColor = false;
            this.buttonSubmit.Click += new System.EventHandler(this.buttonSubmit_Click);
            this.buttonSubmit.Anchor = AnchorStyles.Left | AnchorStyles.Bottom;
            // 
            // buttonSave
            // 
            this.buttonSave.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(224)))), ((int)(((byte)(224)))), ((int)(((byte)(224)))));
            this.buttonSave.FlatStyle = FlatStyle.Popup;
            this.buttonSave.Font = new System.Drawing.Font("Microsoft Sans Serif", 10F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.buttonSave.Location = new System.Drawing.Point(106, 5);
            this.buttonSave.Margin = new Padding(5);
            this.buttonSave.Name = "buttonSave";
            this.buttonSave.Size = new System.Drawing.Size(75, 30);
            this.buttonSave.TabIndex = 27;
            this.buttonSave.Text = "Save";
            this.buttonSave.UseVisualStyleBackColor = false;
            this.buttonSave.Click += new System.EventHandler(this.buttonSave_Click);
            // 
            // labelTime
            // 
            this.labelTime.AutoSize = true;
            this.labelTime.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(224)))), ((int)(((byte)(224)))), ((int)(((byte)(224)))));
            this.labelTime.Font = new System.Drawing.Font("Microsoft Sans Serif", 10F, System.Drawing.FontStyle.Bold);
            this.labelTime.Location = new System.Drawing.Point(10, 10);
            this.labelTime.Name = "labelTime";
            this.labelTime.Size = new System.Drawing.Size(49, 17);
            this.labelTime.TabIndex = 0;
            this.labelTime.Text = "Time*";
            // 
            // comboBoxClient
            // 
            this.comboBoxClient.AutoCompleteMode = AutoCompleteMode.Suggest;
            this.comboBoxClient.AutoCompleteSource = AutoCompleteSource.ListItems;
            this.comboBoxClient.DisplayMember = "Name";
            this.comboBoxClient.FormattingEnabled = true;
            this.comboBoxClient.Location = new System.Drawing.Point(12, 30);
            this.comboBoxClient.Name = "comboBoxClient";
            this.comboBoxClient.Size = new System.Drawing.Size(324, 21);
            this.comboBoxClient.TabIndex = 3;
            this.comboBoxClient.SelectedIndexChanged += new System.EventHandler(this.comboBoxClient_SelectedIndexChanged);
            this.comboBoxClient.TextChanged += new System.EventHandler(this.comboBoxClient_TextChanged);
            this.comboBoxClient.KeyDown += new System.Windows.Forms.KeyEventHandler(this.comboBoxClient_KeyDown);
            this.comboBoxClient.LostFocus += new System.EventHandler(this.comboBoxClient_LostFocus);
            // 
            // labelMatter
            // 
            this.labelMatter.AutoSize = true;
            this.labelMatter.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(224)))), ((int)(((byte)(224)))), ((int)(((byte)(224)))));
            this.labelMatter.Font = new System.Drawing.Font("Microsoft Sans Serif", 10F, System.Drawing.FontStyle.Bold);
            this.labelMatter.Location = new System.Drawing.Point(10, 10);
            this.labelMatter.Name = "labelMatter";
            this.labelMatter.Size = new System.Drawing.Size(60, 17);
            this.labelMatter.TabIndex = 0;
            this.labelMatter.Text = "Matter*";
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(224)))), ((int)(((byte)(224)))), ((int)(((byte)(224)))));
            this.label2.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label2.Location = new System.Drawing.Point(69, 30);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(13, 20);
            this.label2.TabIndex = 0;
            this.label2.Text = ":";
            // 
            // labelNarrative
            // 
            this.labelNarrative.AutoSize = true;
            this.labelNarrative.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(224)))), ((int)(((byte)(224)))), ((int)(((byte)(224)))));
            this.labelNarrative.Font = new System.Drawing.Font("Microsoft Sans Serif", 10F, System.Drawing.FontStyle.Bold);
            this.labelNarrative.Location = new System.Drawing.Point(10, 10);
            this.labelNarrative.Name = "labelNarrative";
            this.labelNarrative.Size = new System.Drawing.Size(145, 17);
            this.labelNarrative.TabIndex = 0;
            this.labelNarrative.Text = "External Narrative*";
            // 
            // textBoxNarrative
            // 
            this.textBoxNarrative.Location = new System.Drawing.Point(12, 30);
            this.textBoxNarrative.MaxLength = 1500;
            this.textBoxNarrative.Multiline = true;
            this.textBoxNarrative.Name = "textBoxNarrative";
            this.textBoxNarrative.ScrollBars = ScrollBars.Vertical;
            this.textBoxNarrative.Size = new System.Drawing.Size(324, 112);
            this.textBoxNarrative.TabIndex = 5;
            this.textBoxNarrative.TextChanged += new System.EventHandler(this.updateCharRemain);
            // 
            // labelTotalTime
            // 
            this.labelTotalTime.AutoSize = true;
            this.labelTotalTime.Font = new System.Drawing.Font("Microsoft Sans Serif", 10F);
            this.labelTotalTime.Location = new System.Drawing.Point(112, 30);
            this.labelTotalTime.Name = "labelTotalTime";
            this.labelTotalTime.Size = new System.Drawing.Size(56, 17);
            this.labelTotalTime.TabIndex = 0;
            this.labelTotalTime.Text = "1:30 00";
            // 
            // labelActivity
            // 
            this.labelActivity.AutoSize = true;
            this.labelActivity.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(224)))), ((int)(((byte)(224)))), ((int)(((byte)(224)))));
            this.labelActivity.Font = new System.Drawing.Font("Microsoft Sans Serif", 10F, System.Drawing.FontStyle.Bold);
            this.labelActivity.Location = new System.Drawing.Point(10, 10);
            this.labelActivity.Name = "labelActivity";
            this.labelActivity.Size = new System.Drawing.Size(102, 17);
            this.labelActivity.TabIndex = 0;
            this.labelActivity.Text = "Activity Code";
            // 
            // comboBoxTask
            // 
            this.comboBoxTask.AutoCompleteMode = AutoCompleteMode.Suggest;
            this.comboBoxTask.AutoCompleteSource = AutoCompleteSource.ListItems;
            this.comboBoxTask.DrawMode = DrawMode.OwnerDrawFixed;
            this.comboBoxTask.FlatStyle = FlatStyle.Popup;
            this.comboBoxTask.FormattingEnabled = true;
            this.comboBoxTask.Location = new System.Drawing.Point(78, 30);
            this.comboBoxTask.Name = "comboBoxTask";
            this.comboBoxTask.Size = new System.Drawing.Size(258, 21);
            this.comboBoxTask.TabIndex = 8;
            this.comboBoxTask.DrawItem += new System.Windows.Forms.DrawItemEventHandler(this.comboBoxTask_DrawItem);
            this.comboBoxTask.SelectedIndexChanged += new System.EventHandler(this.comboBoxTask_Validate);
            this.comboBoxTask.LostFocus += new System.EventHandler(this.comboBoxTask_Validate);
            // 
            // labelTask
            // 
            this.labelTask.AutoSize = true;
            this.labelTask.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(224)))), ((int)(((byte)(224)))), ((int)(((byte)(224)))));
            this.labelTask.Font = new System.Drawing.Font("Microsoft Sans Serif", 10F, System.Drawing.FontStyle.Bold);
            this.labelTask.Location = new System.Drawing.Point(10, 10);
            this.labelTask.Name = "labelTask";
            this.labelTask.Size = new System.Drawing.Size(85, 17);
            this.labelTask.TabIndex = 0;
            this.labelTask.Text = "Task Code";
            // 
            // comboBoxCodeSet
            // 
            this.comboBoxCodeSet.DropDownStyle = ComboBoxStyle.DropDownList;
            this.comboBoxCodeSet.DropDownWidth = 194;
            this.comboBoxCodeSet.FlatStyle = FlatStyle.Popup;
            this.comboBoxCodeSet.Location = new System.Drawing.Point(12, 30);
            this.comboBoxCodeSet.Name = "comboBoxCodeSet";
            this.comboBoxCodeSet.Size = new System.Drawing.Size(59, 21);
            this.comboBoxCodeSet.TabIndex = 7;
            // 
            // labelNotes
            // 
            this.labelNotes.AutoSize = true;
            this.labelNotes.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(224)))), ((int)(((byte)(224)))), ((int)(((byte)(224)))));
            this.labelNotes.Font = new System.Drawing.Font("Microsoft Sans Serif", 10F, System.Drawing.FontStyle.Bold);
            this.labelNotes.Location = new System.Drawing.Point(10, 10);
            this.labelNotes.Name = "labelNotes";
            this.labelNotes.Size = new System.Drawing.Size(110, 17);
            this.labelNotes.TabIndex = 0;
            this.labelNotes.Text = "Internal Notes";
            // 
            // comboBoxMatter
            // 
            this.comboBoxMatter.AutoCompleteMode = AutoCompleteMode.Suggest;
            this.comboBoxMatter.AutoCompleteSource = AutoCompleteSource.ListItems;
            this.comboBoxMatter.DisplayMember = "Name";
            this.comboBoxMatter.FormattingEnabled = true;
            this.comboBoxMatter.Location = new System.Drawing.Point(12, 30);
            this.comboBoxMatter.Name = "comboBoxMatter";
            this.comboBoxMatter.Size = new System.Drawing.Size(324, 21);
            this.comboBoxMatter.TabIndex = 4;
            this.comboBoxMatter.SelectedIndexChanged += new System.EventHandler(this.comboBoxMatter_SelectedIndexChanged);
            this.comboBoxMatter.KeyDown += new System.Windows.Forms.KeyEventHandler(this.comboBoxMatter_KeyDown);
            this.comboBoxMatter.LostFocus += new System.EventHandler(this.comboBoxMatter_LostFocus);
            this.comboBoxMatter.ValueMember = "Client";
            // 
            // textBoxNotes
            // 
            this.textBoxNotes.Location = new System.Drawing.Point(12, 30);
            this.textBoxNotes.MaxLength = 500;
            this.textBoxNotes.Multiline = true;
            this.textBoxNotes.Name = "textBoxNotes";
            this.textBoxNotes.ScrollBars = ScrollBars.Vertical;
            this.textBoxNotes.Size = new System.Drawing.Size(324, 112);
            this.textBoxNotes.TabIndex = 9;
            this.textBoxNotes.TextChanged += new System.EventHandler(this.updateCharRemain);
            // 
            // comboBoxActivity
            // 
            this.comboBoxActivity.AutoCompleteMode = AutoCompleteMode.Suggest;
            this.comboBoxActivity.AutoCompleteSource = AutoCompleteSource.ListItems;
            this.comboBoxActivity.DrawMode = DrawMode.OwnerDrawFixed;
            this.comboBoxActivity.FlatStyle = FlatStyle.Popup;
            this.comboBoxActivity.FormattingEnabled = true;
            this.comboBoxActivity.Location = new System.Drawing.Point(12, 30);
            this.comboBoxActivity.Name = "comboBoxActivity";
            this.comboBoxActivity.Size = new System.Drawing.Size(324, 21);
            this.comboBoxActivity.TabIndex = 6;
            this.comboBoxActivity.DrawItem += new System.Windows.Forms.DrawItemEventHandler(this.comboBoxActivity_DrawItem);
            this.comboBoxActivity.SelectedIndexChanged += new System.EventHandler(this.comboBoxActivity_Validate);
            this.comboBoxActivity.LostFocus += new System.EventHandler(this.comboBoxActivity_Validate);
            // 
            // labelRateLabel
            // 
            this.labelRateLabel.AutoSize = true;
            this.labelRateLabel.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(224)))), ((int)(((byte)(224)))), ((int)(((byte)(224)))));
            this.labelRateLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 10F, System.Drawing.FontStyle.Bold);
            this.labelRateLabel.Location = new System.Drawing.Point(10, 11);
            this.labelRateLabel.Name = "labelRateLabel";
            this.labelRateLabel.Size = new System.Drawing.Size(42, 17);
            this.labelRateLabel.TabIndex = 0;
            this.labelRateLabel.Text = "Rate";
            // 
            // checkBoxNonBillable
            // 
            this.checkBoxNonBillable.Anchor = AnchorStyles.Right | AnchorStyles.Top;
            this.checkBoxNonBillable.AutoSize = true;
            this.checkBoxNonBillable.Font = new System.Drawing.Font("Microsoft Sans Serif", 10F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.checkBoxNonBillable.Location = new System.Drawing.Point(179, 33);
            this.checkBoxNonBillable.Name = "checkBoxNonBillable";
            this.checkBoxNonBillable.Size = new System.Drawing.Size(138, 21);
            this.checkBoxNonBillable.TabIndex = 13;
            this.checkBoxNonBillable.Text = "Non-Billable Time";
            // 
            // panelTime
            // 
            this.panelTime.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(224)))), ((int)(((byte)(224)))), ((int)(((byte)(224)))));
            this.panelTime.Controls.Add(this.watermarkTextBoxInterval);
            this.panelTime.Controls.Add(this.labelTimerPaused);
            this.panelTime.Controls.Add(this.watermarkTextBoxMin);
            this.panelTime.Controls.Add(this.watermarkTextBoxHour);
            this.panelTime.Controls.Add(this.pictureBoxPlay);
            this.panelTime.Controls.Add(this.labelTotalTime);
            this.panelTime.Controls.Add(this.label2);
            this.panelTime.Controls.Add(this.labelTime);
            this.panelTime.Location = new System.Drawing.Point(0, 140);
            this.panelTime.Margin = new Padding(0);
            this.panelTime.Name = "panelTime";
            this.panelTime.Size = new System.Drawing.Size(350, 60);
            this.panelTime.TabIndex = 0;
            // 
            // watermarkTextBoxInterval
            // 
            this.watermarkTextBoxInterval.ForeColor = Color.Gray;
            this.watermarkTextBoxInterval.Location = new Point(55, 30);
            this.watermarkTextBoxInterval.MaxLength = 5;
            this.watermarkTextBoxInterval.Name = "watermarkTextBoxInterval";
            this.watermarkTextBoxInterval.Size = new Size(40, 20);
            this.watermarkTextBoxInterval.TabIndex = 1;
            this.watermarkTextBoxInterval.Text = "0.0";
            this.watermarkTextBoxInterval.TextAlign = HorizontalAlignment.Center;
            this.watermarkTextBoxInterval.Visible = false;
            this.watermarkTextBoxInterval.WatermarkActive = true;
            this.watermarkTextBoxInterval.WatermarkText = "0.0";
            this.watermarkTextBoxInterval.Enter += new EventHandler(this.timeEditStart);
            this.watermarkTextBoxInterval.LostFocus += new EventHandler(this.timeEditEnd);
            // 
            // labelTimerPaused
            // 
            this.labelTimerPaused.ForeColor = SystemColors.ControlDarkDark;
            this.labelTimerPaused.Location = new System.Drawing.Point(181, 20);
            this.labelTimerPaused.Name = "labelTimerPaused";
            this.labelTimerPaused.Size = new System.Drawing.Size(153, 30);
            this.labelTimerPaused.TabIndex = 0;
            this.labelTimerPaused.Text = "Your timer has been paused. Click play to start recording.";
            this.labelTimerPaused.Visible = false;
            // 
            // watermarkTextBoxMin
            // 
            this.watermarkTextBoxMin.ForeColor = Color.Gray;
            this.watermarkTextBoxMin.Location = new Point(80, 30);
            this.watermarkTextBoxMin.MaxLength = 2;
            this.watermarkTextBoxMin.Name = "watermarkTextBoxMin";
            this.watermarkTextBoxMin.Size = new Size(25, 20);
            this.watermarkTextBoxMin.TabIndex = 2;
            this.watermarkTextBoxMin.Text = "MM";
            this.watermarkTextBoxMin.Visible = false;
            this.watermarkTextBoxMin.WatermarkActive = true;
            this.watermarkTextBoxMin.WatermarkText = "MM";
            this.watermarkTextBoxMin.Enter += new EventHandler(this.timeEditStart);
            this.watermarkTextBoxMin.LostFocus += new EventHandler(this.timeEditEnd);
            // 
            // watermarkTextBoxHour
            // 
            this.watermarkTextBoxHour.ForeColor = Color.Gray;
            this.watermarkTextBoxHour.Location = new Point(43, 30);
            this.watermarkTextBoxHour.MaxLength = 2;
            this.watermarkTextBoxHour.Name = "watermarkTextBoxHour";
            this.watermarkTextBoxHour.Size = new Size(25, 20);
            this.watermarkTextBoxHour.TabIndex = 0;
            this.watermarkTextBoxHour.Text = "HH";
            this.watermarkTextBoxHour.Visible = false;
            this.watermarkTextBoxHour.WatermarkActive = true;
            this.watermarkTextBoxHour.WatermarkText = "HH";
            this.watermarkTextBoxHour.Enter += new EventHandler(this.timeEditStart);
            this.watermarkTextBoxHour.LostFocus += new EventHandler(this.timeEditEnd);
            // 
            // pictureBoxPlay
            // 
            this.pictureBoxPlay.Image = global::MellaLor.SysTray.Properties.Resources.timer_play_grey;
            this.pictureBoxPlay.Location = new System.Drawing.Point(14, 29);
            this.pictureBoxPlay.Name = "pictureBoxPlay";
            this.pictureBoxPlay.Size = new System.Drawing.Size(22, 22);
            this.pictureBoxPlay.TabIndex = 0;
            this.pictureBoxPlay.TabStop = false;
            this.pictureBoxPlay.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
            this.pictureBoxPlay.Click += new EventHandler(this.pictureBoxPlay_Click);
            // 
            // panelClient
            // 
            this.panelClient.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(224)))), ((int)(((byte)(224)))), ((int)(((byte)(224)))));
            this.panelClient.Controls.Add(this.labelClient);
            this.panelClient.Controls.Add(this.comboBoxClient);
            this.panelClient.Location = new System.Drawing.Point(0, 240);
            this.panelClient.Margin = new Padding(0);
            this.panelClient.Name = "panelClient";
            this.panelClient.Size = new System.Drawing.Size(350, 60);
            this.panelClient.TabIndex = 0;
            // 
            // labelClient
            // 
            this.labelClient.AutoSize = true;
            this.labelClient.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(224)))), ((int)(((byte)(224)))), ((int)(((byte)(224)))));
            this.labelClient.Font = new System.Drawing.Font("Microsoft Sans Serif", 10F, System.Drawing.FontStyle.Bold);
            this.labelClient.Location = new System.Drawing.Point(10, 10);
            this.labelClient.Name = "labelClient";
            this.labelClient.Size = new System.Drawing.Size(55, 17);
            this.labelClient.TabIndex = 0;
            this.labelClient.Text = "Client*";
            // 
            // panelMatter
            // 
            this.panelMatter.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(224)))), ((int)(((byte)(224)))), ((int)(((byte)(224)))));
            this.panelMatter.Controls.Add(this.labelMatter);
            this.panelMatter.Controls.Add(this.comboBoxMatter);
            this.panelMatter.Location = new System.Drawing.Point(0, 340);
            this.panelMatter.Margin = new Padding(0);
            this.panelMatter.Name = "panelMatter";
            this.panelMatter.Size = new System.Drawing.Size(350, 60);
            this.panelMatter.TabIndex = 0;
            // 
            // panelActivity
            // 
            this.panelActivity.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(224)))), ((int)(((byte)(224)))), ((int)(((byte)(224)))));
            this.panelActivity.Controls.Add(this.labelActivity);
            this.panelActivity.Controls.Add(this.comboBoxActivity);
            this.panelActivity.Location = new System.Drawing.Point(0, 666);
            this.panelActivity.Margin = new Padding(0);
            this.panelActivity.Name = "panelActivity";
            this.panelActivity.Size = new System.Drawing.Size(350, 60);
            this.panelActivity.TabIndex = 0;
            // 
            // panelTask
            // 
            this.panelTask.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(224)))), ((int)(((byte)(224)))), ((int)(((byte)(224)))));
            this.panelTask.Controls.Add(this.labelTask);
            this.panelTask.Controls.Add(this.comboBoxCodeSet);
            this.panelTask.Controls.Add(this.comboBoxTask);
            this.panelTask.Location = new System.Drawing.Point(0, 726);
            this.panelTask.Margin = new Padding(0);
            this.panelTask.Name = "panelTask";
            this.panelTask.Size = new System.Drawing.Size(350, 60);
            this.panelTask.TabIndex = 0;
            // 
            // panelNarrative
            // 
            this.panelNarrative.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(224)))), ((int)(((byte)(224)))), ((int)(((byte)(224)))));
            this.panelNarrative.Controls.Add(this.labelNarrativeRemain);
            this.panelNarrative.Controls.Add(this.labelNarrative);
            this.panelNarrative.Controls.Add(this.textBoxNarrative);
            this.panelNarrative.Location = new System.Drawing.Point(0, 440);
            this.panelNarrative.Margin = new Padding(0);
            this.panelNarrative.Name = "panelNarrative";
            this.panelNarrative.Size = new System.Drawing.Size(350, 170);
            this.panelNarrative.TabIndex = 0;
            // 
            // labelNarrativeRemain
            // 
            this.labelNarrativeRemain.AutoSize = true;
            this.labelNarrativeRemain.ForeColor = SystemColors.ControlDarkDark;
            this.labelNarrativeRemain.Location = new System.Drawing.Point(12, 145);
            this.labelNarrativeRemain.Name = "labelNarrativeRemain";
            this.labelNarrativeRemain.Size = new System.Drawing.Size(126, 13);
            this.labelNarrativeRemain.TabIndex = 0;
            this.labelNarrativeRemain.Text = "500 characters remaining";
            // 
            // panelNotes
            // 
            this.panelNotes.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(224)))), ((int)(((byte)(224)))), ((int)(((byte)(224)))));
            this.panelNotes.Controls.Add(this.labelNotesRemain);
            this.panelNotes.Controls.Add(this.labelNotes);
            this.panelNotes.Controls.Add(this.textBoxNotes);
            this.panelNotes.Location = new System.Drawing.Point(0, 786);
            this.panelNotes.Margin = new Padding(0);
            this.panelNotes.Name = "panelNotes";
            this.panelNotes.Size = new System.Drawing.Size(350, 170);
            this.panelNotes.TabIndex = 0;
            // 
            // labelNotesRemain
            // 
            this.labelNotesRemain.AutoSize = true;
            this.labelNotesRemain.ForeColor = SystemColors.ControlDarkDark;
            this.labelNotesRemain.Location = new System.Drawing.Point(12, 149);
            this.labelNotesRemain.Name = "labelNotesRemain";
            this.labelNotesRemain.Size = new System.Drawing.Size(126, 13);
            this.labelNotesRemain.TabIndex = 0;
            this.labelNotesRemain.Text = "500 characters remaining";
            // 
            // flowLayoutPanelHolder
            // 
            this.flowLayoutPanelHolder.AutoSize = true;
            this.flowLayoutPanelHolder.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            this.flowLayoutPanelHolder.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(224)))), ((int)(((byte)(224)))), ((int)(((byte)(224)))));
            this.flowLayoutPanelHolder.Controls.Add(this.panelInvalidForm);
            this.flowLayoutPanelHolder.Controls.Add(this.panelRequiredClient2);
            this.flowLayoutPanelHolder.Controls.Add(this.panelRequiredMatter2);
            this.flowLayoutPanelHolder.Controls.Add(this.panelRequiredTime2);
            this.flowLayoutPanelHolder.Controls.Add(this.panelRequiredNarrative2);
            this.flowLayoutPanelHolder.Controls.Add(this.panelTime);
            this.flowLayoutPanelHolder.Controls.Add(this.panelRequiredTime1);
            this.flowLayoutPanelHolder.Controls.Add(this.panelClient);
            this.flowLayoutPanelHolder.Controls.Add(this.panelRequiredClient1);
            this.flowLayoutPanelHolder.Controls.Add(this.panelMatter);
            this.flowLayoutPanelHolder.Controls.Add(this.panelRequiredMatter1);
            this.flowLayoutPanelHolder.Controls.Add(this.panelNarrative);
            this.flowLayoutPanelHolder.Controls.Add(this.panelRequiredNarrative1);
            this.flowLayoutPanelHolder.Controls.Add(this.panelActivity);
            this.flowLayoutPanelHolder.Controls.Add(this.panelTask);
            this.flowLayoutPanelHolder.Controls.Add(this.panelNotes);
            this.flowLayoutPanelHolder.Controls.Add(this.panelRateOverride);
            this.flowLayoutPanelHolder.Controls.Add(this.panelRate);
            this.flowLayoutPanelHolder.Dock = DockStyle.Fill;
            this.flowLayoutPanelHolder.FlowDirection = FlowDirection.TopDown;
            this.flowLayoutPanelHolder.Location = new System.Drawing.Point(0, 40);
            this.flowLayoutPanelHolder.Margin = new Padding(0);
            this.flowLayoutPanelHolder.Name = "flowLayoutPanelHolder";
            this.flowLayoutPanelHolder.Size = new System.Drawing.Size(350, 1140);
            this.flowLayoutPanelHolder.TabIndex = 0;
            this.flowLayoutPanelHolder.WrapContents = false;
            // 
            // panelInvalidForm
            // 
            this.panelInvalidForm.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(255)))), ((int)(((byte)(192)))), ((int)(((byte)(192)))));
            this.panelInvalidForm.Controls.Add(this.pictureBox1);
            this.panelInvalidForm.Controls.Add(this.labelInvalidForm);
            this.panelInvalidForm.Location = new System.Drawing.Point(0, 0);
            this.panelInvalidForm.Margin = new Padding(0);
            this.panelInvalidForm.Name = "panelInvalidForm";
            this.panelInvalidForm.Size = new System.Drawing.Size(350, 40);
            this.panelInvalidForm.TabIndex = 0;
            this.panelInvalidForm.Visible = false;
            // 
            // pictureBox1
            // 
            this.pictureBox1.Image = global::MellaLor.SysTray.Properties.Resources.warning;
            this.pictureBox1.InitialImage = global::MellaLor.SysTray.Properties.Resources.warning;
            this.pictureBox1.Location = new System.Drawing.Point(12, 5);
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.Size = new System.Drawing.Size(30, 30);
            this.pictureBox1.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
            this.pictureBox1.TabIndex = 0;
            this.pictureBox1.TabStop = false;
            // 
            // labelInvalidForm
            // 
            this.labelInvalidForm.AutoSize = true;
            this.labelInvalidForm.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(255)))), ((int)(((byte)(192)))), ((int)(((byte)(192)))));
            this.labelInvalidForm.Font = new System.Drawing.Font("Microsoft Sans Serif", 15F, System.Drawing.FontStyle.Bold);
            this.labelInvalidForm.Location = new System.Drawing.Point(48, 8);
            this.labelInvalidForm.Name = "labelInvalidForm";
            this.labelInvalidForm.Size = new System.Drawing.Size(217, 25);
            this.labelInvalidForm.TabIndex = 0;
            this.labelInvalidForm.Text = "Form Contains Errors";
            // 
            // panelRequiredClient2
            // 
            this.panelRequiredClient2.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(255)))), ((int)(((byte)(192)))), ((int)(((byte)(192)))));
            this.panelRequiredClient2.Controls.Add(this.label3);
            this.panelRequiredClient2.Controls.Add(this.labelRequiredClient2);
            this.panelRequiredClient2.Location = new System.Drawing.Point(0, 40);
            this.panelRequiredClient2.Margin = new Padding(0);
            this.panelRequiredClient2.Name = "panelRequiredClient2";
            this.panelRequiredClient2.Size = new System.Drawing.Size(350, 21);
            this.panelRequiredClient2.TabIndex = 0;
            this.panelRequiredClient2.Visible = false;
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.ForeColor = System.Drawing.Color.Maroon;
            this.label3.Location = new System.Drawing.Point(57, 3);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(13, 13);
            this.label3.TabIndex = 0;
            this.label3.Text = "•";
            // 
            // labelRequiredClient2
            // 
            this.labelRequiredClient2.AutoSize = true;
            this.labelRequiredClient2.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(255)))), ((int)(((byte)(192)))), ((int)(((byte)(192)))));
            this.labelRequiredClient2.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Bold);
            this.labelRequiredClient2.ForeColor = System.Drawing.Color.Maroon;
            this.labelRequiredClient2.Location = new System.Drawing.Point(76, 1);
            this.labelRequiredClient2.Name = "labelRequiredClient2";
            this.labelRequiredClient2.Size = new System.Drawing.Size(125, 16);
            this.labelRequiredClient2.TabIndex = 0;
            this.labelRequiredClient2.Text = "Client is required";
            // 
            // panelRequiredMatter2
            // 
            this.panelRequiredMatter2.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(255)))), ((int)(((byte)(192)))), ((int)(((byte)(192)))));
            this.panelRequiredMatter2.Controls.Add(this.label4);
            this.panelRequiredMatter2.Controls.Add(this.labelRequiredMatter2);
            this.panelRequiredMatter2.Location = new System.Drawing.Point(0, 61);
            this.panelRequiredMatter2.Margin = new Padding(0);
            this.panelRequiredMatter2.Name = "panelRequiredMatter2";
            this.panelRequiredMatter2.Size = new System.Drawing.Size(350, 21);
            this.panelRequiredMatter2.TabIndex = 0;
            this.panelRequiredMatter2.Visible = false;
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.ForeColor = System.Drawing.Color.Maroon;
            this.label4.Location = new System.Drawing.Point(57, 3);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(13, 13);
            this.label4.TabIndex = 0;
            this.label4.Text = "•";
            // 
            // labelRequiredMatter2
            // 
            this.labelRequiredMatter2.AutoSize = true;
            this.labelRequiredMatter2.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(255)))), ((int)(((byte)(192)))), ((int)(((byte)(192)))));
            this.labelRequiredMatter2.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Bold);
            this.labelRequiredMatter2.ForeColor = System.Drawing.Color.Maroon;
            this.labelRequiredMatter2.Location = new System.Drawing.Point(76, 1);
            this.labelRequiredMatter2.Name = "labelRequiredMatter2";
            this.labelRequiredMatter2.Size = new System.Drawing.Size(129, 16);
            this.labelRequiredMatter2.TabIndex = 0;
            this.labelRequiredMatter2.Text = "Matter is required";
            // 
            // panelRequiredTime2
            // 
            this.panelRequiredTime2.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(255)))), ((int)(((byte)(192)))), ((int)(((byte)(192)))));
            this.panelRequiredTime2.Controls.Add(this.label5);
            this.panelRequiredTime2.Controls.Add(this.labelRequiredTime2);
            this.panelRequiredTime2.Location = new System.Drawing.Point(0, 82);
            this.panelRequiredTime2.Margin = new Padding(0);
            this.panelRequiredTime2.Name = "panelRequiredTime2";
            this.panelRequiredTime2.Size = new System.Drawing.Size(350, 21);
            this.panelRequiredTime2.TabIndex = 0;
            this.panelRequiredTime2.Visible = false;
            // 
            // label5
            // 
            this.label5.AutoSize = true;
            this.label5.ForeColor = System.Drawing.Color.Maroon;
            this.label5.Location = new System.Drawing.Point(57, 3);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(13, 13);
            this.label5.TabIndex = 0;
            this.label5.Text = "•";
            // 
            // labelRequiredTime2
            // 
            this.labelRequiredTime2.AutoSize = true;
            this.labelRequiredTime2.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(255)))), ((int)(((byte)(192)))), ((int)(((byte)(192)))));
            this.labelRequiredTime2.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Bold);
            this.labelRequiredTime2.ForeColor = System.Drawing.Color.Maroon;
            this.labelRequiredTime2.Location = new System.Drawing.Point(76, 1);
            this.labelRequiredTime2.Name = "labelRequiredTime2";
            this.labelRequiredTime2.Size = new System.Drawing.Size(121, 16);
            this.labelRequiredTime2.TabIndex = 0;
            this.labelRequiredTime2.Text = "Time is required";
            // 
            // panelRequiredNarrative2
            // 
            this.panelRequiredNarrative2.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(255)))), ((int)(((byte)(192)))), ((int)(((byte)(192)))));
            this.panelRequiredNarrative2.Controls.Add(this.label6);
            this.panelRequiredNarrative2.Controls.Add(this.labelRequiredNarrative2);
            this.panelRequiredNarrative2.Location = new System.Drawing.Point(0, 103);
            this.panelRequiredNarrative2.Margin = new Padding(0);
            this.panelRequiredNarrative2.Name = "panelRequiredNarrative2";
            this.panelRequiredNarrative2.Size = new System.Drawing.Size(350, 37);
            this.panelRequiredNarrative2.TabIndex = 0;
            this.panelRequiredNarrative2.Visible = false;
            // 
            // label6
            // 
            this.label6.AutoSize = true;
            this.label6.ForeColor = System.Drawing.Color.Maroon;
            this.label6.Location = new System.Drawing.Point(57, 3);
            this.label6.Name = "label6";
            this.label6.Size = new System.Drawing.Size(13, 13);
            this.label6.TabIndex = 0;
            this.label6.Text = "•";
            // 
            // labelRequiredNarrative2
            // 
            this.labelRequiredNarrative2.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(255)))), ((int)(((byte)(192)))), ((int)(((byte)(192)))));
            this.labelRequiredNarrative2.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Bold);
            this.labelRequiredNarrative2.ForeColor = System.Drawing.Color.Maroon;
            this.labelRequiredNarrative2.Location = new System.Drawing.Point(76, 1);
            this.labelRequiredNarrative2.Name = "labelRequiredNarrative2";
            this.labelRequiredNarrative2.Size = new System.Drawing.Size(258, 32);
            this.labelRequiredNarrative2.TabIndex = 0;
            this.labelRequiredNarrative2.Text = "External Narrative or Activity or Task is required";
            // 
            // panelRequiredTime1
            // 
            this.panelRequiredTime1.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(224)))), ((int)(((byte)(224)))), ((int)(((byte)(224)))));
            this.panelRequiredTime1.Controls.Add(this.panel2);
            this.panelRequiredTime1.Location = new System.Drawing.Point(0, 200);
            this.panelRequiredTime1.Margin = new Padding(0);
            this.panelRequiredTime1.Name = "panelRequiredTime1";
            this.panelRequiredTime1.Size = new System.Drawing.Size(350, 40);
            this.panelRequiredTime1.TabIndex = 0;
            this.panelRequiredTime1.Visible = false;
            // 
            // panel2
            // 
            this.panel2.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(255)))), ((int)(((byte)(128)))), ((int)(((byte)(128)))));
            this.panel2.Controls.Add(this.pictureBoxTimeWarning);
            this.panel2.Controls.Add(this.labelRequiredTime1);
            this.panel2.Location = new System.Drawing.Point(12, 3);
            this.panel2.Name = "panel2";
            this.panel2.Size = new System.Drawing.Size(324, 34);
            this.panel2.TabIndex = 0;
            // 
            // pictureBoxTimeWarning
            // 
            this.pictureBoxTimeWarning.Image = global::MellaLor.SysTray.Properties.Resources.warning;
            this.pictureBoxTimeWarning.InitialImage = global::MellaLor.SysTray.Properties.Resources.warning;
            this.pictureBoxTimeWarning.Location = new System.Drawing.Point(3, 7);
            this.pictureBoxTimeWarning.Name = "pictureBoxTimeWarning";
            this.pictureBoxTimeWarning.Size = new System.Drawing.Size(22, 22);
            this.pictureBoxTimeWarning.SizeMode = System.Windows.Forms.PictureBoxSizeMode.AutoSize;
            this.pictureBoxTimeWarning.TabIndex = 0;
            this.pictureBoxTimeWarning.TabStop = false;
            // 
            // labelRequiredTime1
            // 
            this.labelRequiredTime1.AutoSize = true;
            this.labelRequiredTime1.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(255)))), ((int)(((byte)(128)))), ((int)(((byte)(128)))));
            this.labelRequiredTime1.Font = new System.Drawing.Font("Microsoft Sans Serif", 10F);
            this.labelRequiredTime1.Location = new System.Drawing.Point(31, 9);
            this.labelRequiredTime1.Name = "labelRequiredTime1";
            this.labelRequiredTime1.Size = new System.Drawing.Size(110, 17);
            this.labelRequiredTime1.TabIndex = 0;
            this.labelRequiredTime1.Text = "Time is required";
            // 
            // panelRequiredClient1
            // 
            this.panelRequiredClient1.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(224)))), ((int)(((byte)(224)))), ((int)(((byte)(224)))));
            this.panelRequiredClient1.Controls.Add(this.panel1);
            this.panelRequiredClient1.Location = new System.Drawing.Point(0, 300);
            this.panelRequiredClient1.Margin = new Padding(0);
            this.panelRequiredClient1.Name = "panelRequiredClient1";
            this.panelRequiredClient1.Size = new System.Drawing.Size(350, 40);
            this.panelRequiredClient1.TabIndex = 0;
            this.panelRequiredClient1.Visible = false;
            // 
            // panel1
            // 
            this.panel1.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(255)))), ((int)(((byte)(128)))), ((int)(((byte)(128)))));
            this.panel1.Controls.Add(this.pictureBoxClientWarning);
            this.panel1.Controls.Add(this.labelRequiredClient1);
            this.panel1.Location = new System.Drawing.Point(12, 3);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(324, 34);
            this.panel1.TabIndex = 0;
            // 
            // pictureBoxClientWarning
            // 
            this.pictureBoxClientWarning.Image = global::MellaLor.SysTray.Properties.Resources.warning;
            this.pictureBoxClientWarning.InitialImage = global::MellaLor.SysTray.Properties.Resources.warning;
            this.pictureBoxClientWarning.Location = new System.Drawing.Point(3, 7);
            this.pictureBoxClientWarning.Name = "pictureBoxClientWarning";
            this.pictureBoxClientWarning.Size = new System.Drawing.Size(22, 22);
            this.pictureBoxClientWarning.SizeMode = System.Windows.Forms.PictureBoxSizeMode.AutoSize;
            this.pictureBoxClientWarning.TabIndex = 0;
            this.pictureBoxClientWarning.TabStop = false;
            // 
            // labelRequiredClient1
            // 
            this.labelRequiredClient1.AutoSize = true;
            this.labelRequiredClient1.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(255)))), ((int)(((byte)(128)))), ((int)(((byte)(128)))));
            this.labelRequiredClient1.Font = new System.Drawing.Font("Microsoft Sans Serif", 10F);
            this.labelRequiredClient1.Location = new System.Drawing.Point(31, 9);
            this.labelRequiredClient1.Name = "labelRequiredClient1";
            this.labelRequiredClient1.Size = new System.Drawing.Size(114, 17);
            this.labelRequiredClient1.TabIndex = 0;
            this.labelRequiredClient1.Text = "Client is required";
            // 
            // panelRequiredMatter1
            // 
            this.panelRequiredMatter1.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(224)))), ((int)(((byte)(224)))), ((int)(((byte)(224)))));
            this.panelRequiredMatter1.Controls.Add(this.panel3);
            this.panelRequiredMatter1.Location = new System.Drawing.Point(0, 400);
            this.panelRequiredMatter1.Margin = new Padding(0);
            this.panelRequiredMatter1.Name = "panelRequiredMatter1";
            this.panelRequiredMatter1.Size = new System.Drawing.Size(350, 40);
            this.panelRequiredMatter1.TabIndex = 0;
            this.panelRequiredMatter1.Visible = false;
            // 
            // panel3
            // 
            this.panel3.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(255)))), ((int)(((byte)(128)))), ((int)(((byte)(128)))));
            this.panel3.Controls.Add(this.pictureBoxMatterWarning);
            this.panel3.Controls.Add(this.labelRequiredMatter1);
            this.panel3.Location = new System.Drawing.Point(12, 3);
            this.panel3.Name = "panel3";
            this.panel3.Size = new System.Drawing.Size(324, 34);
            this.panel3.TabIndex = 0;
            // 
            // pictureBoxMatterWarning
            // 
            this.pictureBoxMatterWarning.Image = global::MellaLor.SysTray.Properties.Resources.warning;
            this.pictureBoxMatterWarning.InitialImage = global::MellaLor.SysTray.Properties.Resources.warning;
            this.pictureBoxMatterWarning.Location = new System.Drawing.Point(3, 7);
            this.pictureBoxMatterWarning.Name = "pictureBoxMatterWarning";
            this.pictureBoxMatterWarning.Size = new System.Drawing.Size(22, 22);
            this.pictureBoxMatterWarning.SizeMode = System.Windows.Forms.PictureBoxSizeMode.AutoSize;
            this.pictureBoxMatterWarning.TabIndex = 0;
            this.pictureBoxMatterWarning.TabStop = false;
            // 
            // labelRequiredMatter1
            // 
            this.labelRequiredMatter1.AutoSize = true;
            this.labelRequiredMatter1.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(255)))), ((int)(((byte)(128)))), ((int)(((byte)(128)))));
            this.labelRequiredMatter1.Font = new System.Drawing.Font("Microsoft Sans Serif", 10F);
            this.labelRequiredMatter1.Location = new System.Drawing.Point(31, 9);
            this.labelRequiredMatter1.Name = "labelRequiredMatter1";
            this.labelRequiredMatter1.Size = new System.Drawing.Size(119, 17);
            this.labelRequiredMatter1.TabIndex = 0;
            this.labelRequiredMatter1.Text = "Matter is required";
            // 
            // panelRequiredNarrative1
            // 
            this.panelRequiredNarrative1.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(224)))), ((int)(((byte)(224)))), ((int)(((byte)(224)))));
            this.panelRequiredNarrative1.Controls.Add(this.panel4);
            this.panelRequiredNarrative1.Location = new System.Drawing.Point(0, 610);
            this.panelRequiredNarrative1.Margin = new Padding(0);
            this.panelRequiredNarrative1.Name = "panelRequiredNarrative1";
            this.panelRequiredNarrative1.Size = new System.Drawing.Size(350, 56);
            this.panelRequiredNarrative1.TabIndex = 0;
            this.panelRequiredNarrative1.Visible = false;
            // 
            // panel4
            // 
            this.panel4.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(255)))), ((int)(((byte)(128)))), ((int)(((byte)(128)))));
            this.panel4.Controls.Add(this.pictureBoxNarrativeWarning);
            this.panel4.Controls.Add(this.labelRequiredNarrative1);
            this.panel4.Location = new System.Drawing.Point(12, 3);
            this.panel4.Name = "panel4";
            this.panel4.Size = new System.Drawing.Size(324, 50);
            this.panel4.TabIndex = 0;
            // 
            // pictureBoxNarrativeWarning
            // 
            this.pictureBoxNarrativeWarning.Image = global::MellaLor.SysTray.Properties.Resources.warning;
            this.pictureBoxNarrativeWarning.InitialImage = global::MellaLor.SysTray.Properties.Resources.warning;
            this.pictureBoxNarrativeWarning.Location = new System.Drawing.Point(3, 7);
            this.pictureBoxNarrativeWarning.Name = "pictureBoxNarrativeWarning";
            this.pictureBoxNarrativeWarning.Size = new System.Drawing.Size(22, 22);
            this.pictureBoxNarrativeWarning.SizeMode = System.Windows.Forms.PictureBoxSizeMode.AutoSize;
            this.pictureBoxNarrativeWarning.TabIndex = 0;
            this.pictureBoxNarrativeWarning.TabStop = false;
            // 
            // labelRequiredNarrative1
            // 
            this.labelRequiredNarrative1.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(255)))), ((int)(((byte)(128)))), ((int)(((byte)(128)))));
            this.labelRequiredNarrative1.Font = new System.Drawing.Font("Microsoft Sans Serif", 10F);
            this.labelRequiredNarrative1.Location = new System.Drawing.Point(31, 9);
            this.labelRequiredNarrative1.Name = "labelRequiredNarrative1";
            this.labelRequiredNarrative1.Size = new System.Drawing.Size(263, 34);
            this.labelRequiredNarrative1.TabIndex = 0;
            this.labelRequiredNarrative1.Text = "External Narrative or Activity or Task is required";
            // 
            // panelRateOverride
            // 
            this.panelRateOverride.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(224)))), ((int)(((byte)(224)))), ((int)(((byte)(224)))));
            this.panelRateOverride.Controls.Add(this.radioDefaultRate);
            this.panelRateOverride.Controls.Add(this.labelDefaultRate);
            this.panelRateOverride.Controls.Add(this.radioOverrideRate);
            this.panelRateOverride.Controls.Add(this.textBoxRate);
            this.panelRateOverride.Controls.Add(this.comboBoxRateType);
            this.panelRateOverride.Controls.Add(this.linkSaveRate);
            this.panelRateOverride.Controls.Add(labelSeparator);
            this.panelRateOverride.Controls.Add(this.linkCancelRate);
            this.panelRateOverride.Location = new System.Drawing.Point(0, 956);
            this.panelRateOverride.Margin = new Padding(0);
            this.panelRateOverride.Name = "panelRateOverride";
            this.panelRateOverride.Size = new System.Drawing.Size(350, 92);
            this.panelRateOverride.TabIndex = 0;
            this.panelRateOverride.Visible = false;
            // 
            // radioDefaultRate
            // 
            this.radioDefaultRate.AutoSize = true;
            this.radioDefaultRate.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(224)))), ((int)(((byte)(224)))), ((int)(((byte)(224)))));
            this.radioDefaultRate.Checked = true;
            this.radioDefaultRate.Font = new System.Drawing.Font("Microsoft Sans Serif", 10F, System.Drawing.FontStyle.Bold);
            this.radioDefaultRate.Location = new System.Drawing.Point(10, 10);
            this.radioDefaultRate.Name = "radioDefaultRate";
            this.radioDefaultRate.Size = new System.Drawing.Size(117, 21);
            this.radioDefaultRate.TabIndex = 10;
            this.radioDefaultRate.TabStop = true;
            this.radioDefaultRate.Text = "Default Rate";
            this.radioDefaultRate.UseVisualStyleBackColor = false;
            this.radioDefaultRate.CheckedChanged += new System.EventHandler(this.radioRate_CheckedChanged);
            // 
            // labelDefaultRate
            // 
            this.labelDefaultRate.AutoSize = true;
            this.labelDefaultRate.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(224)))), ((int)(((byte)(224)))), ((int)(((byte)(224)))));
            this.labelDefaultRate.Font = new System.Drawing.Font("Microsoft Sans Serif", 10F);
            this.labelDefaultRate.Location = new System.Drawing.Point(27, 35);
            this.labelDefaultRate.Name = "labelDefaultRate";
            this.labelDefaultRate.Size = new System.Drawing.Size(61, 17);
            this.labelDefaultRate.TabIndex = 0;
            this.labelDefaultRate.Text = "$3.50/hr";
            // 
            // radioOverrideRate
            // 
            this.radioOverrideRate.AutoSize = true;
            this.radioOverrideRate.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(224)))), ((int)(((byte)(224)))), ((int)(((byte)(224)))));
            this.radioOverrideRate.Font = new System.Drawing.Font("Microsoft Sans Serif", 10F, System.Drawing.FontStyle.Bold);
            this.radioOverrideRate.Location = new System.Drawing.Point(159, 10);
            this.radioOverrideRate.Name = "radioOverrideRate";
            this.radioOverrideRate.Size = new System.Drawing.Size(128, 21);
            this.radioOverrideRate.TabIndex = 11;
            this.radioOverrideRate.Text = "Override Rate";
            this.radioOverrideRate.UseVisualStyleBackColor = false;
            this.radioOverrideRate.CheckedChanged += new System.EventHandler(this.radioRate_CheckedChanged);
            // 
            // textBoxRate
            // 
            this.textBoxRate.DecimalPlaces = 2;
            this.textBoxRate.Enabled = false;
            this.textBoxRate.Font = new System.Drawing.Font("Microsoft Sans Serif", 10F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.textBoxRate.Location = new System.Drawing.Point(179, 32);
            this.textBoxRate.Maximum = new decimal(new int[] {
            1000000,
            0,
            0,
            0});
            this.textBoxRate.Name = "textBoxRate";
            this.textBoxRate.Size = new System.Drawing.Size(100, 23);
            this.textBoxRate.TabIndex = 12;
            this.textBoxRate.TextAlign = HorizontalAlignment.Right;
            this.textBoxRate.ThousandsSeparator = true;
            // 
            // comboBoxRateType
            // 
            this.comboBoxRateType.DropDownStyle = ComboBoxStyle.DropDownList;
            this.comboBoxRateType.Enabled = false;
            this.comboBoxRateType.Font = new System.Drawing.Font("Microsoft Sans Serif", 10F);
            this.comboBoxRateType.FormattingEnabled = true;
            this.comboBoxRateType.Items.AddRange(new object[] {
            "/hr",
            "Flat"});
            this.comboBoxRateType.Location = new System.Drawing.Point(280, 31);
            this.comboBoxRateType.Name = "comboBoxRateType";
            this.comboBoxRateType.Size = new System.Drawing.Size(56, 24);
            this.comboBoxRateType.TabIndex = 0;
            this.comboBoxRateType.TabStop = false;
            // 
            // linkSaveRate
            // 
            this.linkSaveRate.AutoSize = true;
            this.linkSaveRate.Font = new System.Drawing.Font("Microsoft Sans Serif", 10F);
            this.linkSaveRate.Location = new System.Drawing.Point(10, 62);
            this.linkSaveRate.Name = "linkSaveRate";
            this.linkSaveRate.Size = new System.Drawing.Size(28, 17);
            this.linkSaveRate.TabIndex = 13;
            this.linkSaveRate.TabStop = true;
            this.linkSaveRate.Text = "OK";
            this.linkSaveRate.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.linkSaveRate_LinkClicked);
            // 
            // linkCancelRate
            // 
            this.linkCancelRate.AutoSize = true;
            this.linkCancelRate.Font = new System.Drawing.Font("Microsoft Sans Serif", 10F);
            this.linkCancelRate.Location = new System.Drawing.Point(64, 62);
            this.linkCancelRate.Name = "linkCancelRate";
            this.linkCancelRate.Size = new System.Drawing.Size(51, 17);
            this.linkCancelRate.TabIndex = 14;
            this.linkCancelRate.TabStop = true;
            this.linkCancelRate.Text = "Cancel";
            this.linkCancelRate.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.linkCancelRate_LinkClicked);
            // 
            // panelRate
            // 
            this.panelRate.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(224)))), ((int)(((byte)(224)))), ((int)(((byte)(224)))));
            this.panelRate.Controls.Add(this.labelRateLabel);
            this.panelRate.Controls.Add(this.labelOverridden);
            this.panelRate.Controls.Add(this.labelSelectedRate);
            this.panelRate.Controls.Add(this.checkBoxNonBillable);
            this.panelRate.Controls.Add(this.linkEditRate);
            this.panelRate.Location = new System.Drawing.Point(0, 1048);
            this.panelRate.Margin = new Padding(0);
            this.panelRate.Name = "panelRate";
            this.panelRate.Size = new System.Drawing.Size(350, 92);
            this.panelRate.TabIndex = 0;
            // 
            // labelOverridden
            // 
            this.labelOverridden.AutoSize = true;
            this.labelOverridden.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(224)))), ((int)(((byte)(224)))), ((int)(((byte)(224)))));
            this.labelOverridden.Font = new System.Drawing.Font("Microsoft Sans Serif", 10F, System.Drawing.FontStyle.Italic);
            this.labelOverridden.Location = new System.Drawing.Point(53, 11);
            this.labelOverridden.Name = "labelOverridden";
            this.labelOverridden.Size = new System.Drawing.Size(79, 17);
            this.labelOverridden.TabIndex = 16;
            this.labelOverridden.Text = "Overridden";
            this.labelOverridden.Visible = false;
            // 
            // labelSelectedRate
            // 
            this.labelSelectedRate.AutoSize = true;
            this.labelSelectedRate.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(224)))), ((int)(((byte)(224)))), ((int)(((byte)(224)))));
            this.labelSelectedRate.Font = new System.Drawing.Font("Microsoft Sans Serif", 10F);
            this.labelSelectedRate.Location = new System.Drawing.Point(10, 34);
            this.labelSelectedRate.Name = "labelSelectedRate";
            this.labelSelectedRate.Size = new System.Drawing.Size(61, 17);
            this.labelSelectedRate.TabIndex = 0;
            this.labelSelectedRate.Text = "$3.50/hr";
            this.labelSelectedRate.UseMnemonic = false;
            // 
            // linkEditRate
            // 
            this.linkEditRate.AutoSize = true;
            this.linkEditRate.Font = new System.Drawing.Font("Microsoft Sans Serif", 10F);
            this.linkEditRate.Location = new System.Drawing.Point(10, 62);
            this.linkEditRate.Name = "linkEditRate";
            this.linkEditRate.Size = new System.Drawing.Size(32, 17);
            this.linkEditRate.TabIndex = 14;
            this.linkEditRate.TabStop = true;
            this.linkEditRate.Text = "Edit";
            this.linkEditRate.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.linkEditRate_LinkClicked);
            // 
            // pictureBoxBack
            // 
            this.pictureBoxBack.Image = global::MellaLor.SysTray.Properties.Resources.timer_back_blue;
            this.pictureBoxBack.InitialImage = global::MellaLor.SysTray.Properties.Resources.timer_back_blue;
            this.pictureBoxBack.Location = new System.Drawing.Point(7, 9);
            this.pictureBoxBack.Name = "pictureBoxBack";
            this.pictureBoxBack.Size = new System.Drawing.Size(22, 20);
            this.pictureBoxBack.TabIndex = 0;
            this.pictureBoxBack.TabStop = false;
            this.pictureBoxBack.Click += new System.EventHandler(this.navigateBack);
            // 
            // timer1
            // 
            this.timer1.Interval = 1000;
            // 
            // panelFooter
            // 
            this.panelFooter.Controls.Add(this.buttonSubmit);
            this.panelFooter.Controls.Add(this.buttonSave);
            this.panelFooter.Dock = DockStyle.Bottom;
            this.panelFooter.Location = new System.Drawing.Point(0, 1180);
            this.panelFooter.Name = "panelFooter";
            this.panelFooter.Size = new System.Drawing.Size(350, 40);
            this.panelFooter.TabIndex = 32;
            // 
            // panelHeader
            // 
            this.panelHeader.Controls.Add(this.pictureBoxBack);
            this.panelHeader.Controls.Add(this.labelBack);
            this.panelHeader.Controls.Add(this.buttonDelete);
            this.panelHeader.Dock = DockStyle.Top;
            this.panelHeader.Location = new System.Drawing.Point(0, 0);
            this.panelHeader.Name = "panelHeader";
            this.panelHeader.Size = new System.Drawing.Size(350, 40);
            this.panelHeader.TabIndex = 0;

            // 
            // TimerDetail
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.AutoSize = true;
            this.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            this.BackColor = System.Drawing.SystemColors.Window;
            this.BorderStyle = BorderStyle.FixedSingle;
            this.Controls.Add(this.flowLayoutPanelHolder);
            this.Controls.Add(this.panelHeader);
            this.Controls.Add(this.panelFooter);
            this.Name = "TimerDetail";
            this.Size = new System.Drawing.Size(350, 1220);
            this.Load += new System.EventHandler(this.TimerDetail_Load);
            this.HandleDestroyed += new System.EventHandler(this.TimerDetail_HandleDestroyed);
            this.panelTime.ResumeLayout(false);
            this.panelTime.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBoxPlay)).EndInit();
            this.panelClient.ResumeLayout(false);
            this.panelClient.PerformLayout();
            this.panelMatter.ResumeLayout(false);
            this.panelMatter.PerformLayout();
            this.panelActivity.ResumeLayout(false);
            this.panelActivity.PerformLayout();
            this.panelTask.ResumeLayout(false);
            this.panelTask.PerformLayout();
            this.panelNarrative.ResumeLayout(false);
            this.panelNarrative.PerformLayout();
            this.panelNotes.ResumeLayout(false);
            this.panelNotes.PerformLayout();
            this.flowLayoutPanelHolder.ResumeLayout(false);
            this.panelInvalidForm.ResumeLayout(false);
            this.panelInvalidForm.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
            this.panelRequiredClient2.ResumeLayout(false);
            this.panelRequiredClient2.PerformLayout();
            this.panelRequiredMatter2.ResumeLayout(false);
            this.panelRequiredMatter2.PerformLayout();
            this.panelRequiredTime2.ResumeLayout(false);
            this.panelRequiredTime2.PerformLayout();
            this.panelRequiredNarrative2.ResumeLayout(false);
            this.panelRequiredNarrative2.PerformLayout();
            this.panelRequiredTime1.ResumeLayout(false);
            this.panel2.ResumeLayout(false);
            this.panel2.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBoxTimeWarning)).EndInit();
            this.panelRequiredClient1.ResumeLayout(false);
            this.panel1.ResumeLayout(false);
            this.panel1.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBoxClientWarning)).EndInit();
            this.panelRequiredMatter1.ResumeLayout(false);
            this.panel3.ResumeLayout(false);
            this.panel3.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBoxMatterWarning)).EndInit();
            this.panelRequiredNarrative1.ResumeLayout(false);
            this.panel4.ResumeLayout(false);
            this.panel4.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBoxNarrativeWarning)).EndInit();
            this.panelRateOverride.ResumeLayout(false);
            this.panelRateOverride.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.textBoxRate)).EndInit();
            this.panelRate.ResumeLayout(false);
            this.panelRate.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBoxBack)).EndInit();
            this.panelFooter.ResumeLayout(false);
            this.panelFooter.PerformLayout();
            this.panelHeader.ResumeLayout(false);
            this.panelHeader.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion
    }
}
