/*
 * Shows the sign-on web page in an embedded browser and waits for the page to hand back a sign-on
 * token through the browser's scripting bridge. The constructor only stores the host, product and
 * token values. Load builds the sign-on URL, installs a ScriptObject wired to GetValue, then
 * navigates or loads without a browser, sets the title and clamps the height. When the page calls
 * external.GetValue, ScriptObject parses the JSON reply and GetValue stores SignonToken, sets
 * DialogResult to OK and closes, so a caller of ShowDialog reads SignonToken after it returns.
 * Shown pulls the dialog to the front when another window has focus.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using CyvaVio.DesktopCosi.Core;
using CyvaVio.DesktopCosi.Properties;
using CyvaVio.DesktopCosi.Exceptions;

namespace CyvaVio.DesktopCosi.CosiCom.Dialogs
{
    [System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
    internal partial class FrmLogin : Form
    {
        /// <summary>
        /// Win32 call used by FrmLogin_Shown to learn which window currently holds the foreground.
        /// </summary>
        [DllImport("user32.dll")]
        private static extern IntPtr GetForegroundWindow();

        private readonly string _product;
        private readonly string _viewProduct;
        /// <summary>
        /// Filled only by GetValue, so it stays null when the dialog closes any other way, such as
        /// the user closing the window.
        /// </summary>
        public string SignonToken;
        public string SelectedKey;
        private readonly string _transferToken;
        private readonly Uri _onePassSignonHost;
        private readonly OnePassEnvironment _onePassEnvironment;
        private readonly AuthenticationStep _authenticationStep;


        [System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
        public FrmLogin(Uri onePassSignonHost, string productName, string viewProduct, string transferToken, OnePassEnvironment onePassEnvironment, AuthenticationStep step = AuthenticationStep.Login)
        {
            // Runs first so webBrowser1 exists and the Load and Shown handlers are attached before
            // the form is shown.
            InitializeComponent();
            _onePassSignonHost = onePassSignonHost;
            _transferToken = transferToken;
            _product = productName;
            _viewProduct = viewProduct;
            _onePassEnvironment = onePassEnvironment;
            _authenticationStep = step;
        }

        private void FrmLogin_Load(object sender, EventArgs e)
        {
            // Example: a view product of "V" gives "&viewproductid=V"; null or empty adds nothing
            // to the query.
            string viewProduct = string.IsNullOrEmpty(_viewProduct) ? string.Empty : "&viewproductid=" + _viewProduct;
            string url = string.Format("{0}?productid={1}{2}&desktop=true&returnfunction=external.GetValue&bhcp=1", _onePassSignonHost.AbsoluteUri, _product, viewProduct);

            if (!string.IsNullOrEmpty(_transferToken))
            {
                url += "&transferToken=" + _transferToken;
            }

            // The bridge is installed before navigation so the page can call back as soon as it
            // loads.
            webBrowser1.ObjectForScripting = new ScriptObject(GetValue);
            if (SignOnPage.WithoutBrowser)
                LoadWithoutBrowser(url);
            else
                webBrowser1.Navigate(url);
            // Empty when the product lookup fails or has no entry for the view product.
            Text = GetFormTitleName();

            var workingAreaSize = Screen.PrimaryScreen.WorkingArea;

            // Shrinks the fixed-border dialog to the primary screen's working area so its bottom
            // is not cut off.
            if (workingAreaSize.Height < this.Height)
            {
                this.Height = workingAreaSize.Height;
            }
        }

        private void GetValue(String signonToken)
        {
            // An empty token is not accepted as a login; the dialog stays open.
            if (string.IsNullOrEmpty(signonToken))
                throw new InternalException("Null or empty signon token returned from OnePass.");

            SignonToken = signonToken;
            // Setting OK before Close makes ShowDialog return OK, which ShowCosiDialog pairs with
            // SignonToken.
            DialogResult = DialogResult.OK;
            Close();
        }

        private void FrmLogin_Shown(object sender, EventArgs e)
        {
            // On Windows NT the OS is asked for the foreground window; elsewhere the application's
            // active form is used, or zero when none is active.
            var foregroundWindow = Environment.OSVersion.Platform == PlatformID.Win32NT ? GetForegroundWindow() : (ActiveForm != null ? ActiveForm.Handle : IntPtr.Zero);
            if (foregroundWindow != this.Handle)
            {
                //Force dialog to the front
                WindowState = FormWindowState.Minimized;
                // Minimizing then restoring the window state brings the dialog in front of the
                // window that had focus.
                Show();
                WindowState = FormWindowState.Normal;
            }
        }

        private string GetFormTitleName()
        {
            string title = string.Empty;
            try
            {
                // An ArgumentException from this lookup is caught below and leaves the title
                // empty.
                var result = TRProducts.GetProducts(_viewProduct);
                if (result != null && result.ContainsKey(_viewProduct))
                {
                    title = result[_viewProduct].DisplayName;
                }
            }
            catch (ArgumentException)
            {
                // Only written to the console; the form still loads with an empty title.
                Console.WriteLine("'{0}' is not a member of the ProductFamily enumeration.", _viewProduct);
            }

            return title;
        }
    }
}
