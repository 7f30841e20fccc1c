using System;
using System.Drawing;
using System.Windows.Forms;
using MellaLor.Utilities.ElvoLix.Files;

namespace MellaLor.Utilities.UI
{
    /// <summary>
    /// Asks what to do with an item dragged from one place of the drive to another: Move, Copy or
    /// Cancel, optionally for all the items of the drag. Move and Copy close with OK and set
    /// ButtonClicked; Cancel (or closing the window) closes with Cancel.
    /// </summary>
    public class MoveCopyCancelDialog : Form
    {
        private readonly CheckBox _forAll;

        public MoveCopyCancelDialog()
        {
            Text = "Move or copy";
            StartPosition = FormStartPosition.CenterScreen;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MinimizeBox = false;
            MaximizeBox = false;
            ShowInTaskbar = false;
            ClientSize = new Size(330, 110);

            var question = new Label
            {
                Text = "Do you want to move or copy the item?",
                Location = new Point(12, 12),
                Size = new Size(306, 20)
            };
            _forAll = new CheckBox
            {
                Text = "Do this for all items",
                Location = new Point(12, 40),
                Size = new Size(306, 20)
            };
            var move = new Button { Text = "Move", Location = new Point(72, 75), Size = new Size(75, 25) };
            var copy = new Button { Text = "Copy", Location = new Point(157, 75), Size = new Size(75, 25) };
            var cancel = new Button { Text = "Cancel", Location = new Point(242, 75), Size = new Size(75, 25), DialogResult = DialogResult.Cancel };

            move.Click += (sender, e) => Choose(FileAction.Move);
            copy.Click += (sender, e) => Choose(FileAction.Copy);

            Controls.AddRange(new Control[] { question, _forAll, move, copy, cancel });
            AcceptButton = copy;
            CancelButton = cancel;
        }

        /// <summary>Move or Copy, whichever button closed the dialog with OK.</summary>
        public FileAction ButtonClicked { get; private set; }

        public bool DoThisForAllItems
        {
            get { return _forAll.Checked; }
        }

        private void Choose(FileAction action)
        {
            ButtonClicked = action;
            DialogResult = DialogResult.OK;
            Close();
        }
    }
}
