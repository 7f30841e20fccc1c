/*
 * Fetches a sync's error report through an admin session and lets the user save it to disk and
 * then open it. GetErrorReport starts the request and passes HandleResponseCallback as the reply
 * handler. The callback stops with a message on a failed or empty reply. Otherwise it asks for a
 * target path, copies the body into the file and offers to launch the file through OpenFile. Any
 * save or launch error becomes a message box.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using MellaLor.Utilities.UI;

namespace MellaLor.QuickBooks.ADC
{
    public class SyncErrorReportHelper
    {
        private ADCAdminSession _session;

        public void GetErrorReport(ADCAdminSession session, string syncId)
        {
            _session = session;
            var request = _session.CreateGetSyncErrorReportRequest(syncId);
            request.Send(HandleResponseCallback);
        }

        private void HandleResponseCallback(WebServiceCallResponse response)
        {
            if (response == null || !response.IsSuccessful)
            {
                PaMessageBox.ShowError("Sorry, could not retrieve the audit report at this time.");
                return;
            }

            if (!response.HasBody)
            {
                PaMessageBox.ShowInfo("There was no content in the audit report.");
                return;
            }

            var save = new SaveFileDialog
                           {
                               InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal),
                               FileName = "QuickBooksAuditReport",
                               DefaultExt = "csv",
                               Filter = "csv files (*.csv)|*.csv|txt files (*.txt)|*.txt|All files (*.*)|*.*"
                           };

            // Cancelling the dialog drops the report without saving it.
            if (save.ShowDialog() != DialogResult.OK)
                return;

            try
            {
                using (var targetStream = save.OpenFile())
                {
                    using (Stream sourceStream = response.GetResponseBodyStream())
                    {
                        // The bytes are copied as received, so the .txt and .csv choices produce
                        // identical content.
                        sourceStream.CopyTo(targetStream);
                    }
                }

                if (MessageBox.Show("Would you like to open the file?", "Audit Report", MessageBoxButtons.YesNo) == DialogResult.Yes)
                {
                    // OpenFile throws for extensions listed in PATHEXT, and the general catch
                    // below shows that as, e.g., "Invalid file type .bat".
                    OpenFile(save.FileName);
                }
            }
            catch (IOException)
            {
                // An IOException here usually comes from opening a target that another program
                // holds open.
                PaMessageBox.ShowError("An error occurred trying to save the audit report.  The file may already be open.");
            }
            catch (Exception ex)
            {
                PaMessageBox.ShowError(string.Format("An error occurred trying to save the audit report.  {0}", ex.Message));
            }
        }

        public static void OpenFile(string filename)
        {
            var extension = Path.GetExtension(filename);

            // If PATHEXT is unset, the literal text "%PATHEXT%" is returned, and it matches no
            // extension.
            var pathExt = Environment.ExpandEnvironmentVariables("%PATHEXT%");

            if(!String.IsNullOrEmpty(pathExt))
            {
                // The match ignores case and keeps the leading dot, e.g. "report.Bat" gives
                // ".Bat", which matches ".BAT" in ".COM;.EXE;.BAT".
                if (pathExt.Split(';').Contains(extension, StringComparer.OrdinalIgnoreCase))
                {
                    throw new Exception(string.Format("Invalid file type {0}", extension));
                }
            }

            var startInfo = new ProcessStartInfo(filename);
            Process.Start(startInfo);
        }
    }
}
