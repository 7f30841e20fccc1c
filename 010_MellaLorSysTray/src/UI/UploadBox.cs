using System;
using System.Drawing;
using System.Windows.Forms;

namespace MellaLor.SysTray.UI
{
    /// <summary>
    /// One upload row of the NotificationBox: the file name, its state and a cancel/close button.
    /// The Name is the upload's uid, because NotificationBox finds rows with Controls.Find(uid).
    /// </summary>
    public class UploadBox : UserControl
    {
        public enum Status
        {
            Queued,
            Uploading,
            Succeeded,
            Failed,
            Canceled
        }

        public delegate void UploadBoxHandler(UploadBox uploadBox);

        /// <summary>
        /// The user pressed the row's button; the owner decides whether that cancels or closes.
        /// </summary>
        public event UploadBoxHandler CancelButtonClicked;

        /// <summary>
        /// The row is done with and should be taken off the list.
        /// </summary>
        public event UploadBoxHandler OnClose;

        private Label labelFileName;
        private Label labelMessage;
        private ProgressBar progressBar;
        private Button buttonCancel;

        public UploadBox(string uid)
        {
            ItemID = uid;
            InitializeComponent();
            Name = uid;
        }

        public string ItemID { get; private set; }

        public string FileName { get; private set; }

        public string ErrorMessage { get; private set; }

        public Status ItemStatus { get; set; }

        public void ItemQueued(string fileName)
        {
            FileName = fileName;
            labelFileName.Text = fileName;
            ItemStatus = Status.Queued;
            progressBar.Style = ProgressBarStyle.Blocks;
            progressBar.Value = 0;
        }

        public void ItemProgress()
        {
            ItemStatus = Status.Uploading;
            progressBar.Style = ProgressBarStyle.Marquee;
        }

        /// <summary>
        /// A finished upload leaves the list at once.
        /// </summary>
        public void ItemSucceded()
        {
            ItemStatus = Status.Succeeded;
            progressBar.Style = ProgressBarStyle.Blocks;
            progressBar.Value = progressBar.Maximum;
            ItemClose();
        }

        public void ItemFailed(string message)
        {
            ItemStatus = Status.Failed;
            ErrorMessage = message;
            progressBar.Visible = false;
            labelMessage.Text = message;
            labelMessage.Visible = true;
        }

        public void ItemCanceled()
        {
            ItemStatus = Status.Canceled;
            progressBar.Style = ProgressBarStyle.Blocks;
            progressBar.Value = 0;
            labelFileName.ForeColor = SystemColors.GrayText;
        }

        public void ItemClose()
        {
            if (OnClose != null) OnClose(this);
        }

        public void button_Cancel_Click(object sender, EventArgs e)
        {
            if (CancelButtonClicked != null) CancelButtonClicked(this);
        }

        private void InitializeComponent()
        {
            this.labelFileName = new System.Windows.Forms.Label();
            this.labelMessage = new System.Windows.Forms.Label();
            this.progressBar = new System.Windows.Forms.ProgressBar();
            this.buttonCancel = new System.Windows.Forms.Button();
            this.SuspendLayout();
            //
            // labelFileName
            //
            this.labelFileName.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.labelFileName.AutoEllipsis = true;
            this.labelFileName.Location = new System.Drawing.Point(3, 3);
            this.labelFileName.Name = "labelFileName";
            this.labelFileName.Size = new System.Drawing.Size(320, 15);
            this.labelFileName.TabIndex = 0;
            this.labelFileName.UseMnemonic = false;
            //
            // labelMessage
            //
            this.labelMessage.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.labelMessage.AutoEllipsis = true;
            this.labelMessage.ForeColor = System.Drawing.Color.Firebrick;
            this.labelMessage.Location = new System.Drawing.Point(3, 20);
            this.labelMessage.Name = "labelMessage";
            this.labelMessage.Size = new System.Drawing.Size(320, 15);
            this.labelMessage.TabIndex = 1;
            this.labelMessage.UseMnemonic = false;
            this.labelMessage.Visible = false;
            //
            // progressBar
            //
            this.progressBar.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.progressBar.Location = new System.Drawing.Point(3, 22);
            this.progressBar.MarqueeAnimationSpeed = 50;
            this.progressBar.Name = "progressBar";
            this.progressBar.Size = new System.Drawing.Size(320, 10);
            this.progressBar.TabIndex = 2;
            //
            // buttonCancel
            //
            this.buttonCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.buttonCancel.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.buttonCancel.Location = new System.Drawing.Point(329, 6);
            this.buttonCancel.Name = "buttonCancel";
            this.buttonCancel.Size = new System.Drawing.Size(24, 24);
            this.buttonCancel.TabIndex = 3;
            this.buttonCancel.TabStop = false;
            this.buttonCancel.Text = "x";
            this.buttonCancel.UseVisualStyleBackColor = true;
            this.buttonCancel.Click += new System.EventHandler(this.button_Cancel_Click);
            //
            // UploadBox
            //
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.SystemColors.ControlLightLight;
            this.Controls.Add(this.buttonCancel);
            this.Controls.Add(this.progressBar);
            this.Controls.Add(this.labelMessage);
            this.Controls.Add(this.labelFileName);
            this.Margin = new System.Windows.Forms.Padding(0, 0, 0, 2);
            this.Size = new System.Drawing.Size(356, 38);
            this.ResumeLayout(false);
        }
    }
}
