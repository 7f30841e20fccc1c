using System.Windows.Forms;

namespace CyvaVio.DesktopCosi.CosiCom.Dialogs
{
    /// <summary>
    /// Shows a web page in a window; the dialog result is OK when the user continues and Cancel
    /// when the window is closed.
    /// </summary>
    internal class WebPageViewer : Form
    {
        private readonly WebBrowser _webBrowser = new WebBrowser { Dock = DockStyle.Fill };
        private readonly Button _continue = new Button { Text = "Continue", DialogResult = DialogResult.OK, Dock = DockStyle.Bottom };

        public WebPageViewer(string url)
        {
            Controls.Add(_webBrowser);
            Controls.Add(_continue);
            Load += (s, e) => _webBrowser.Navigate(url);
        }
    }
}
