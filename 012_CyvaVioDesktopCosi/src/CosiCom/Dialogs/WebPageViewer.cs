using System.Collections.Specialized;
using System.Net;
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
            if (SignOnPage.WithoutBrowser)
                Load += (s, e) => LoadWithoutBrowser(url);
            else
                Load += (s, e) => _webBrowser.Navigate(url);
        }

        /// <summary>
        /// Where the WebBrowser shows no page (Mono): the page's text and the button of its form,
        /// which posts the form; a page answering that the product is registered ends the viewer
        /// with OK, as Continue does.
        /// </summary>
        private void LoadWithoutBrowser(string url)
        {
            _webBrowser.Visible = false;
            var text = new Label { Name = "PageMessage", Dock = DockStyle.Fill, Padding = new Padding(20) };
            var submit = new Button { Name = "Submit", Text = "Register", Dock = DockStyle.Bottom };
            Controls.Add(text);
            Controls.Add(submit);
            AcceptButton = submit;

            ShowPage(text, url, null);
            submit.Click += (s, e) =>
            {
                if (ShowPage(text, url, new NameValueCollection()))
                    DialogResult = DialogResult.OK;
            };
        }

        /// <summary>
        /// True when the page says the product is registered.
        /// </summary>
        private static bool ShowPage(Label text, string url, NameValueCollection fields)
        {
            try
            {
                var page = SignOnPage.Fetch(url, fields);
                var registered = SignOnPage.ElementText(page, "registered");
                text.Text = registered ?? SignOnPage.ElementText(page, "message") ?? SignOnPage.ElementText(page, "error") ?? string.Empty;
                return registered != null;
            }
            catch (WebException ex)
            {
                text.Text = "The page could not be opened: " + ex.Message;
                return false;
            }
        }
    }
}
