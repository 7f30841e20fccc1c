using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using CyvaVio.DesktopCosi;

namespace MellaLor.SysTray.UI
{
    /// <summary>
    /// This class is an adapter between the _mainForm and the DesktopCosi framework.
    ///  This adapter implements all of the methods required of a UI object by DesktopCosi.
    /// </summary>
    public class DesktopCosiUIAdapter:IUserInterface, IWin32Window, ISynchronizeInvoke
    {
        private readonly Form _mainForm;
        private readonly List<Form> _cosiForms;
        /// <summary>
        /// Initializes a new instance of the <see cref="DesktopCosiUIAdapter"/> class
        /// allowing DesktopCosi to use an existing UI object.
        /// </summary>
        /// <param name="form">The Windows form to wrap</param>
        public DesktopCosiUIAdapter(Form form)
        {
            _mainForm = form;
            _cosiForms = new List<Form>(); 
        }

        void IUserInterface.OnCosiFormShown(object sender, EventArgs e)
        {
            _cosiForms.Add((Form)sender);
        }

        void IUserInterface.OnCosiFormClosed(object sender, EventArgs e)
        {
            _cosiForms.Remove((Form)sender);
        }

        public void CloseCosiForms()
        {
            // Closing a form can remove it from _cosiForms through OnCosiFormClosed, so walking
            // from the end keeps the indices still to visit valid.
            for (int i = _cosiForms.Count - 1; i >= 0; i--)
            {
                try
                {
                    Form form = _cosiForms[i];
                    // Set before closing so whoever showed the form modally gets Abort as its
                    // result rather than a user choice.
                    form.DialogResult = DialogResult.Abort;
                    // A form may belong to another UI thread, and Close must run on the thread
                    // that owns it.
                    if (form.InvokeRequired)
                        form.Invoke((Action)form.Close);
                    else
                        form.Close();
                }
                catch
                {
                    // A form that fails to close is dropped here so later calls do not retry it.
                    _cosiForms.RemoveAt(i);
                }
            }
        }

        #region IWin32Window Members

        /// <summary>
        /// Lets DesktopCosi use the main form as the owner window for its dialogs.
        /// </summary>
        public IntPtr Handle
        { get { return _mainForm.Handle; } }        

        #endregion

        #region ISynchronizeInvoke Members

        /// <summary>
        /// All ISynchronizeInvoke members forward to _mainForm, so delegates run on its UI thread
        /// and need its handle to exist.
        /// </summary>
        public IAsyncResult BeginInvoke(Delegate method, object[] args)
        {
            return _mainForm.BeginInvoke(method, args);
        }

        public object EndInvoke(IAsyncResult result)
        {
            return _mainForm.EndInvoke(result);
        }

        public object Invoke(Delegate method, object[] args)
        {
            return _mainForm.Invoke(method, args);
        }

        public Boolean InvokeRequired
        { get { return _mainForm.InvokeRequired; } }

        #endregion
    }
}
