using System;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace CyvaVio.DesktopCosi.Tests
{
    /// <summary>
    /// What a user does with the sign-on dialogs: waits for one to open, types into its fields,
    /// presses its buttons, closes it. Each action runs on the dialog's own UI thread.
    /// </summary>
    internal static class AtTheScreen
    {
        /// <summary>
        /// The open dialog of the type (by class name), once shown and, when named, with the control.
        /// </summary>
        public static Form WaitForDialog(string typeName, string controlName = null, int seconds = 30)
        {
            var until = DateTime.UtcNow.AddSeconds(seconds);
            while (DateTime.UtcNow < until)
            {
                foreach (var form in OpenForms().Where(f => f.GetType().Name == typeName))
                {
                    try
                    {
                        if (form.IsHandleCreated && !form.IsDisposed
                            && (bool)form.Invoke((Func<bool>)(() => form.Visible && (controlName == null || form.Controls.Find(controlName, true).Any()))))
                            return form;
                    }
                    catch (InvalidOperationException)
                    {
                        // The dialog is still adding its controls, or closed meanwhile: look again.
                    }
                }
                Thread.Sleep(50);
            }
            throw new TimeoutException("no " + typeName + " opened");
        }

        public static bool IsOpen(string typeName)
        {
            return OpenForms().Any(f => f.GetType().Name == typeName && f.Visible);
        }

        public static void Type(Form form, string controlName, string text)
        {
            form.Invoke((Action)(() => form.Controls.Find(controlName, true).Single().Text = text));
        }

        public static string Read(Form form, string controlName)
        {
            return (string)form.Invoke((Func<string>)(() => form.Controls.Find(controlName, true).Single().Text));
        }

        public static void Press(Form form, string controlName)
        {
            form.BeginInvoke((Action)(() => ((Button)form.Controls.Find(controlName, true).Single()).PerformClick()));
        }

        public static void Close(Form form)
        {
            form.BeginInvoke((Action)form.Close);
        }

        /// <summary>
        /// Signs on in the login dialog's fields.
        /// </summary>
        public static void SignOn(string userName, string password)
        {
            var login = WaitForDialog("FrmLogin", "UserName");
            Type(login, "UserName", userName);
            Type(login, "Password", password);
            Press(login, "SignOn");
        }

        /// <summary>
        /// Picks a registration key in the key dialog and presses OK.
        /// </summary>
        public static void SelectKey(string registrationKey)
        {
            var dialog = WaitForDialog("FrmSelectKey");
            dialog.Invoke((Action)(() =>
            {
                var keys = dialog.Controls.OfType<ListBox>().Single();
                Assert.Contains(registrationKey, keys.Items.Cast<string>());
                keys.SelectedItem = registrationKey;
                dialog.Controls.OfType<Button>().Single().PerformClick();
            }));
        }

        /// <summary>
        /// Waits until the text of the dialog's control is the one given.
        /// </summary>
        public static void WaitForText(Form form, string controlName, Func<string, bool> expected, int seconds = 20)
        {
            var until = DateTime.UtcNow.AddSeconds(seconds);
            string text = null;
            while (DateTime.UtcNow < until)
            {
                text = Read(form, controlName);
                if (expected(text))
                    return;
                Thread.Sleep(50);
            }
            throw new TimeoutException(controlName + " shows: " + text);
        }

        private static Form[] OpenForms()
        {
            for (var attempt = 0; ; attempt++)
            {
                try
                {
                    return Application.OpenForms.Cast<Form>().ToArray();
                }
                catch (InvalidOperationException) when (attempt < 10)
                {
                    // The collection changed while it was read.
                }
            }
        }
    }
}
