/*
 * Provides the WinForms side of IUIProvider: the login or key-selection dialog, a web page viewer
 * for registration, and a small "Disconnected" notice. The constructor resolves the sign-on host
 * and UI URL for the environment once. ShowCosiUI records the step and profile, runs
 * ShowCosiDialog on the parent's UI thread when needed, and maps the DialogResponse to a token, a
 * null or an exception. The viewer and the notice are kept in fields so only one of each is open
 * at a time; when the viewer closes, an open notice is closed and shown again.
 */
using System;
using System.Threading;
using System.Windows.Forms;
using CyvaVio.DesktopCosi.CosiCom.Dialogs;
using CyvaVio.DesktopCosi.Core;
using CyvaVio.DesktopCosi.Exceptions;
using CyvaVio.DesktopCosi.Services;
using System.Drawing;

namespace CyvaVio.DesktopCosi.CosiCom
{
    internal class WinFormsUIProvider : IUIProvider
    {
        private readonly IUserInterface _parentForm;
        private readonly Uri OnepassUIUrl;
        private readonly Uri OnePassSignonHost;
        private OnePassEnvironment _onePassEnvironment;
        public delegate void OnWebPageResult(string results, bool canceled);
        /// <summary>
        /// Set while a viewer is open so later ShowWebPage calls reuse it; cleared in
        /// WebpageViewerClosed.
        /// </summary>
        private WebPageViewer _webpageViewer;
        /// <summary>
        /// Non-null only while the Disconnected notice is open; its Closed handler and
        /// WebpageViewerClosed clear it.
        /// </summary>
        private Form _disconnectedDialog;
        /// <summary>
        /// Set by ShowCosiUI and read by ShowCosiDialog to pick the dialog, and by ShowCosiUI again
        /// to decide whether Cancel throws.
        /// </summary>
        private AuthenticationStep _step;
        private Profile _profile;

        public WinFormsUIProvider(IUserInterface parentForm, OnePassEnvironment onePassEnvironment)
        {
            if (parentForm == null) throw new ArgumentNullException("parentForm");

            _parentForm = parentForm;
            _step = AuthenticationStep.Login;
            _onePassEnvironment = onePassEnvironment;
            OnePassSignonHost = GetOnePassSignonHost(_onePassEnvironment);
            OnepassUIUrl = GetOnepassUIUrl(_onePassEnvironment);
        }
        
        /// <summary>
        /// Gets the URL for the library Onepass app.
        /// </summary>
        /// <param name="onePassEnvironment">The Onepass environment.</param>
        /// <returns>Onepass App URL</returns>
        public static Uri GetOnepassUIUrl(OnePassEnvironment onePassEnvironment)
        {
            // The third argument depends on the environment: QA gets the QA address, every other
            // environment the other one.
            return Helpers.OnePassHosts.Get("UIURL", onePassEnvironment, onePassEnvironment == OnePassEnvironment.QA ? "https://signin-ui-qa.example" : "https://signin-ui.example");
        }

        /// <summary>
        /// Gets the OnePass host.
        /// </summary>
        /// <param name="onePassEnvironment">The Onepass environment.</param>
        /// <returns></returns>
        public static Uri GetOnePassSignonHost(OnePassEnvironment onePassEnvironment)
        {
            // Same pattern as GetOnepassUIUrl with the "SignonURL" key and sign-on addresses.
            return Helpers.OnePassHosts.Get("SignonURL", onePassEnvironment, onePassEnvironment == OnePassEnvironment.QA ? "https://signon-qa.example" : "https://signon.example");
        }

        public DialogResult RedirectToRegistrationPage(string productName, string email, string returnURL)
        {
            if (string.IsNullOrEmpty(productName)) throw new ArgumentNullException("productName");
            
            // Example: product "P", email "e" and return URL "r" give
            // ".../new?productid=P&email=e&returnto=r"; the values are inserted as given.
            var remediationUrl = $"{OnepassUIUrl}/new?productid={productName}&email={email}&returnto={returnURL}";

            // Passing -1 for both sizes makes ShowWebPage maximize the viewer.
            var result = LaunchWebPage(remediationUrl, -1, -1);

            // Cancel becomes an exception, so callers only get other results back.
            if (result == DialogResult.Cancel)
                throw new UserCancelledException("User cancelled request.");
            
            return result;
        }
        
        private DialogResult LaunchWebPage(string url, int width, int height, int sleepTime = 1)
        {
            try
            {
                return ShowWebPage(url, width, height);
            }
            catch (Exception ex)
            {
                // Retries with doubling waits: failures sleep 1, 2, 4 and 8 seconds and retry; the
                // fifth failure has sleepTime 16, which is over 8, so the loop stops after five
                // attempts and 15 seconds of waiting.
                if (sleepTime <= 8)
                {
                    Thread.Sleep(sleepTime * 1000);
                    sleepTime *= 2;
                    return LaunchWebPage(url, width, height, sleepTime);
                }
            }
            // Reached only when all retries failed; RedirectToRegistrationPage passes None through
            // unchanged.
            return DialogResult.None;
        }

        public virtual DialogResult ShowWebPage(string url, int width, int height)
        {
            // Size arguments apply only when a new viewer is created: 0 keeps the default, -1
            // maximizes, anything else sets that exact size.
            if (_webpageViewer == null)
            {
                _webpageViewer = new WebPageViewer(url);
                _webpageViewer.TopMost = true;
                _webpageViewer.StartPosition = FormStartPosition.CenterScreen;
                _webpageViewer.Closed += WebpageViewerClosed;
                // Default height is 725 capped to the working area, matching FrmLogin's clamp.
                _webpageViewer.Size = new Size(600, Math.Min(725, Screen.PrimaryScreen.WorkingArea.Height));
                if ((width == 0) || (height == 0)) { /* no change intended, stay at initial size */ }
                else if ((width == -1) || (height == -1))
                {
                    _webpageViewer.WindowState = FormWindowState.Maximized;
                }
                else
                {
                    _webpageViewer.Size = new Size(width, height);
                }
            }

            // Blocks until the viewer closes, modal over the parent.
            return _webpageViewer.ShowDialog(_parentForm);
        }

        private void WebpageViewerClosed(object sender, EventArgs e)
        {
            // Unhooking and clearing the field makes the next ShowWebPage create a fresh viewer.
            _webpageViewer.Closed -= WebpageViewerClosed;
            _webpageViewer = null;
            if (_disconnectedDialog != null)
            {
                // The field must be nulled before ShowDisconnectedDialog, which only opens a
                // notice when the field is null, so the notice is recreated after the viewer.
                _disconnectedDialog.Close();
                _disconnectedDialog = null;
                ShowDisconnectedDialog();
            }
        }

        public void ShowDisconnectedDialog()
        {
            if (_disconnectedDialog == null)
            {
                _disconnectedDialog = new Form { Text = "Disconnected" };
                _disconnectedDialog.TopMost = true;
                // Clears the field when the user closes the notice so a later call can open a new
                // one.
                _disconnectedDialog.Closed += (s, ev) => _disconnectedDialog = null;
                // Places the notice at the bottom-right of the primary screen's working area using
                // the form's default size.
                _disconnectedDialog.Location = new Point(Screen.PrimaryScreen.WorkingArea.Width - _disconnectedDialog.Width, Screen.PrimaryScreen.WorkingArea.Height - _disconnectedDialog.Height);
                _disconnectedDialog.Show();
            }
        }

        public string ShowCosiUI(string productName, string viewProduct, string transferToken, AuthenticationStep step = AuthenticationStep.Login, Profile profile = null)
        {
            if (string.IsNullOrEmpty(productName)) throw new ArgumentNullException("productName");

            _step = step;
            _profile = profile;

            DialogResponse res;

            // Invoke runs ShowCosiDialog synchronously on the parent's thread and returns its
            // DialogResponse as an object.
            if (_parentForm.InvokeRequired)
            {
                var delg = new CosiUIInvoker(ShowCosiDialog);
                res = (DialogResponse)_parentForm.Invoke(delg, new object[] { _parentForm, productName, viewProduct, transferToken });
            }
            else
            {
                res = ShowCosiDialog(_parentForm, productName, viewProduct, transferToken);
            }

            // OK returns the token or key; Cancel throws only at the Login step and returns null
            // otherwise; Abort throws; every other result, including None, becomes an
            // InternalException.
            switch (res.Result)
            {
                case DialogResult.OK:
                    return res.Data as string;
                case DialogResult.Cancel:
                    if (_step == AuthenticationStep.Login)
                    {
                        throw new UserCancelledException("User canceled request.");
                    }
                    
                    return null;
                case DialogResult.Abort:
                    throw new UserCancelledException("User aborted request.");
                default:
                    throw new InternalException("Error getting sign-on token from OnePass.");
            }
        }

        [System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
        public virtual DialogResponse ShowCosiDialog(IUserInterface parentForm, string productName, string viewProduct, string transferToken)
        {
            DialogResponse dialogResponse = null;
            // Steps other than Login and SelectKey show nothing and return null.
            switch (_step)
            {
                case AuthenticationStep.Login:
                    var dialog = new FrmLogin(OnePassSignonHost, productName, viewProduct, transferToken, _onePassEnvironment, _step);
                    // The parent's Shown and Closed handlers are attached only for this modal call
                    // and removed after it.
                    dialog.Shown += parentForm.OnCosiFormShown;
                    dialog.Closed += parentForm.OnCosiFormClosed;
                    // SignonToken is read after ShowDialog returns and before Dispose; it is null
                    // unless the page delivered a token.
                    dialogResponse = new DialogResponse(dialog.ShowDialog(parentForm), dialog.SignonToken);
                    dialog.Shown -= parentForm.OnCosiFormShown;
                    dialog.Closed -= parentForm.OnCosiFormClosed;
                    // A form shown with ShowDialog is not disposed when it closes, so it is
                    // disposed here.
                    dialog.Dispose();
                    break;
                case AuthenticationStep.SelectKey:
                    // Receives the profile stored by ShowCosiUI.
                    var keyDialog = new FrmSelectKey(viewProduct, productName,_profile);
                    keyDialog.Shown += parentForm.OnCosiFormShown;
                    keyDialog.Closed += parentForm.OnCosiFormClosed;
                    dialogResponse = new DialogResponse(keyDialog.ShowDialog(parentForm), keyDialog.Key);
                    keyDialog.Shown -= parentForm.OnCosiFormShown;
                    keyDialog.Closed -= parentForm.OnCosiFormClosed;
                    keyDialog.Dispose();
                    break;
                default:
                    break;
            }
            return dialogResponse;
        }

        /// <summary>
        /// Pairs a dialog result with its payload: the sign-on token for Login, the selected key
        /// for SelectKey.
        /// </summary>
        public class DialogResponse
        {
            public DialogResult Result { get; private set; }
            public Object Data { get; private set; }
            public DialogResponse(DialogResult result, Object data)
            {
                Result = result;
                Data = data;
            }
        }
        /// <summary>
        /// Matches ShowCosiDialog's signature so it can be passed to the parent's Invoke.
        /// </summary>
        private delegate DialogResponse CosiUIInvoker(IUserInterface parentForm, string productName, string viewProduct, string transferToken);
    }
}
