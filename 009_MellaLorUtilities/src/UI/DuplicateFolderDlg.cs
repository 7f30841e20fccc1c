/*
 * Shows a fixed-size, topmost dialog telling the user that a folder name already exists, and
 * offers to rename it or skip it. The constructor builds the controls, replaces their designer
 * text with translated strings, shows the folder name, and sets the skip button's caption from the
 * transfer action. Clicking rename sets DuplicateAction to Rename and closes the dialog with OK.
 * Skipping closes it with Cancel and leaves DuplicateAction unchanged.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using MellaLor.Utilities.ElvoLix.Files;
using MellaLor.Utilities.ElvoLix.Resources;

namespace MellaLor.Utilities.UI
{
    public class DuplicateFolderDlg : Form
    {
        private System.ComponentModel.IContainer components;
        private Button buttonRename;
        private Button buttonCancel;
        private Label labelLine1;
        private Label labelFilename;
        private ToolTip toolTipFilename;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }

            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
            buttonRename = new Button();
            buttonCancel = new Button();
            labelLine1 = new Label();
            labelFilename = new Label();
            toolTipFilename = new ToolTip(components);
            SuspendLayout();
            //
            // buttonRename
            //
            buttonRename.DialogResult = DialogResult.OK;
            buttonRename.Location = new System.Drawing.Point(202, 108);
            buttonRename.Name = "buttonRename";
            buttonRename.Size = new System.Drawing.Size(80, 23);
            buttonRename.TabIndex = 2;
            buttonRename.Text = "rename";
            buttonRename.UseVisualStyleBackColor = true;
            buttonRename.Click += new System.EventHandler(buttonRename_Click);
            //
            // buttonCancel
            //
            buttonCancel.DialogResult = DialogResult.Cancel;
            buttonCancel.Location = new System.Drawing.Point(298, 108);
            buttonCancel.Name = "buttonCancel";
            buttonCancel.Size = new System.Drawing.Size(80, 23);
            buttonCancel.TabIndex = 3;
            buttonCancel.Text = "don't copy";
            buttonCancel.UseVisualStyleBackColor = true;
            //
            // labelLine1
            //
            labelLine1.AutoSize = true;
            labelLine1.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            labelLine1.Location = new System.Drawing.Point(19, 22);
            labelLine1.Name = "labelLine1";
            labelLine1.Size = new System.Drawing.Size(153, 15);
            labelLine1.TabIndex = 4;
            labelLine1.Text = "folder name already exists.";
            //
            // labelFilename
            //
            labelFilename.AutoEllipsis = true;
            labelFilename.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Italic, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            labelFilename.Location = new System.Drawing.Point(19, 46);
            labelFilename.Name = "labelFilename";
            labelFilename.Size = new System.Drawing.Size(354, 39);
            labelFilename.TabIndex = 6;
            labelFilename.Text = "file";
            //
            // DuplicateFolderDlg
            //
            AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            ClientSize = new System.Drawing.Size(390, 148);
            Controls.Add(labelFilename);
            Controls.Add(labelLine1);
            Controls.Add(buttonCancel);
            Controls.Add(buttonRename);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "DuplicateFolderDlg";
            StartPosition = FormStartPosition.CenterScreen;
            Text = "northwind - duplicate folder detected";
            TopMost = true;
            ResumeLayout(false);
            PerformLayout();
        }

        /// <summary>
        /// The attribute does not assign the property, so until rename is clicked it holds the enum
        /// type's default value.
        /// </summary>
        [DefaultValue(DuplicacteFolderOption.None)]
        public DuplicacteFolderOption DuplicateAction { get; set; }

        public DuplicateFolderDlg(string sFoldername, FileAction action)
        {
            InitializeComponent();

            // Runs after InitializeComponent so the translated texts overwrite the designer
            // literals.
            ApplyTranslation();

            labelFilename.Text = sFoldername;
            // Long names are cut off with an ellipsis in the label, so the tooltip shows the full
            // name.
            toolTipFilename.SetToolTip(labelFilename, sFoldername);

            // Pressing Enter clicks rename, which also runs the handler that sets DuplicateAction.
            AcceptButton = buttonRename;
            buttonCancel.Focus();
            // Any action other than the three below leaves the skip button with an empty caption.
            string sDontTransfer = "";
            switch (action)
            {
            case FileAction.Move:
                sDontTransfer = ResourceMessagesManager.Instance().GetResourceTranslation("DAV.Utilities.UI.DuplicateFileDialog.ButtonDontMove");
                break;
            case FileAction.Upload:
                sDontTransfer = ResourceMessagesManager.Instance().GetResourceTranslation("DAV.Utilities.UI.DuplicateFileDialog.ButtonDontUpload");
                break;
            case FileAction.Copy:
                sDontTransfer = ResourceMessagesManager.Instance().GetResourceTranslation("DAV.Utilities.UI.DuplicateFileDialog.ButtonDontCopy");
                break;
            }
            buttonCancel.Text = sDontTransfer;
        }

        private void ApplyTranslation()
        {
            buttonRename.Text = ResourceMessagesManager.Instance().GetResourceTranslation("DAV.Utilities.UI.DuplicateFileDialog.ButtonRename");
            this.labelLine1.Text = ResourceMessagesManager.Instance().GetResourceTranslation("DAV.Utilities.UI.DuplicateFolderDialog.Label");
            this.Text = ResourceMessagesManager.Instance().GetResourceTranslation("DAV.Utilities.UI.DuplicateFolderDialog.FormTitle");

        }

        /// <summary>
        /// Because the button's DialogResult is OK, the form closes after this handler has set the
        /// choice.
        /// </summary>
        private void buttonRename_Click(object sender, EventArgs e)
        {
            DuplicateAction = DuplicacteFolderOption.Rename;
        }
    }
}
