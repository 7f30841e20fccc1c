using System;
using System.Collections.Specialized;
using System.Drawing;
using System.Net;
using System.Windows.Forms;

namespace CyvaVio.DesktopCosi.CosiCom.Dialogs
{
    /// <summary>
    /// The login dialog where the WebBrowser shows no page (Mono): the page's user name and
    /// password fields stand in the dialog, "Sign on" posts them to the page, and the value the page
    /// returns goes to the same ScriptObject.GetValue the page calls through external.GetValue.
    /// A page that signs on at once (with a transfer token) returns its value on loading.
    /// </summary>
    internal partial class FrmLogin
    {
        private string _pageUrl;
        private Label _pageMessage;
        private TextBox _userName;
        private TextBox _password;

        private void LoadWithoutBrowser(string url)
        {
            _pageUrl = url;
            webBrowser1.Visible = false;

            var fields = new Panel { Dock = DockStyle.Fill };
            _pageMessage = new Label { Name = "PageMessage", Location = new Point(20, 20), Size = new Size(540, 40) };
            _userName = new TextBox { Name = "UserName", Location = new Point(120, 70), Width = 300 };
            _password = new TextBox { Name = "Password", Location = new Point(120, 100), Width = 300, UseSystemPasswordChar = true };
            var signOn = new Button { Name = "SignOn", Text = "Sign on", Location = new Point(120, 135), Width = 100 };
            signOn.Click += (s, e) => SignOnWithoutBrowser();
            fields.Controls.Add(_pageMessage);
            fields.Controls.Add(new Label { Text = "User name", Location = new Point(20, 73), Width = 95 });
            fields.Controls.Add(_userName);
            fields.Controls.Add(new Label { Text = "Password", Location = new Point(20, 103), Width = 95 });
            fields.Controls.Add(_password);
            fields.Controls.Add(signOn);
            Controls.Add(fields);
            AcceptButton = signOn;

            var page = FetchPage(null);
            var value = SignOnPage.ReturnValue(page);
            if (value != null)
                BeginInvoke((Action)(() => new ScriptObject(GetValue).GetValue(value)));
        }

        private void SignOnWithoutBrowser()
        {
            var page = FetchPage(new NameValueCollection { { "username", _userName.Text }, { "password", _password.Text } });
            var value = SignOnPage.ReturnValue(page);
            if (value != null)
                new ScriptObject(GetValue).GetValue(value);
        }

        /// <summary>
        /// Shows the page's error, or why the page could not be had; the dialog stays open.
        /// </summary>
        private string FetchPage(NameValueCollection fields)
        {
            try
            {
                var page = SignOnPage.Fetch(_pageUrl, fields);
                _pageMessage.Text = SignOnPage.ElementText(page, "error") ?? string.Empty;
                return page;
            }
            catch (WebException ex)
            {
                _pageMessage.Text = "The sign-on page could not be opened: " + ex.Message;
                return null;
            }
        }
    }
}
