using System;
using System.ComponentModel;
using System.Windows.Forms;

namespace CyvaVio.DesktopCosi
{
    /// <summary>
    /// The window that owns the sign-in form, which can also marshal calls onto its UI thread.
    /// </summary>
    public interface IUserInterface : IWin32Window, ISynchronizeInvoke
    {
        /// <summary>
        /// Called after the Cosi form has been shown
        /// </summary>
        void OnCosiFormShown(object sender, EventArgs e);

        /// <summary>
        /// Called after the Cosi form is closed
        /// </summary>
        void OnCosiFormClosed(object sender, EventArgs e);
    }
}
