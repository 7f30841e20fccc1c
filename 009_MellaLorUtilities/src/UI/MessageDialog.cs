using System.Drawing;
using System.Windows.Forms;

namespace MellaLor.Utilities.UI
{
    /// <summary>
    /// A small top-most form that owns message boxes shown by hosts without a window of their
    /// own, so the box comes up in front of other applications.
    /// </summary>
    public class MessageDialog : Form
    {
        public MessageDialog()
        {
            FormBorderStyle = FormBorderStyle.None;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterScreen;
            Size = new Size(1, 1);
            TopMost = true;
        }
    }
}
