using System;
using System.Drawing;
using System.Threading.Tasks;
using System.Windows.Forms;
using log4net;
using MellaLor.QuickBooks;
using MellaLor.QuickBooks.ADC;
using MellaLor.QuickBooks.Exceptions;
using MellaLor.QuickBooks.Workflow;
using MellaLor.Utilities.UI;

namespace MellaLor.QuickBooksApp
{
    /// <summary>
    /// The sync window: a progress line, Cancel while the sync runs, then the audit report when
    /// something did not sync, and Close. The sync starts when the window is shown and runs on a
    /// worker thread; the progress line and the conflicts dialog run on this window's thread.
    /// </summary>
    public class SyncForm : Form
    {
        private readonly QBSession _session;
        private readonly ADCAdminSession _adc;
        private readonly ILog _logger;
        private readonly Label _progress = new Label { AutoSize = false, Location = new Point(12, 15), Size = new Size(360, 40) };
        private readonly Button _cancel = new Button { Text = "Cancel", Location = new Point(212, 70), Size = new Size(75, 25) };
        private readonly Button _report = new Button { Text = "Audit report", Location = new Point(112, 70), Size = new Size(95, 25), Enabled = false };
        private WorkflowContext _context;
        private QuickBooksSync _sync;
        private bool _done;

        public SyncForm(QBSession session, ADCAdminSession adc, ILog logger)
        {
            _session = session;
            _adc = adc;
            _logger = logger;
            Text = "QuickBooks Sync";
            ClientSize = new Size(384, 110);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            StartPosition = FormStartPosition.CenterScreen;
            Controls.Add(_progress);
            Controls.Add(_report);
            Controls.Add(_cancel);
            _cancel.Click += (s, e) =>
            {
                if (_done) Close();
                else if (_context != null) _context.SyncCancelled = true;
            };
            _report.Click += (s, e) => new SyncErrorReportHelper().GetErrorReport(_adc, _sync.SyncId);
            Shown += (s, e) => StartSync();
        }

        /// <summary>The run, once the sync has started (for the caller that waits on it).</summary>
        public Task SyncTask { get; private set; }

        private void StartSync()
        {
            var ui = TaskScheduler.FromCurrentSynchronizationContext();
            _context = new WorkflowContext(ui, _progress, _logger);
            _sync = new QuickBooksSync(_session, _adc, _context, ui);
            _context.SetProgressString("Synchronizing with QuickBooks...");
            SyncTask = Task.Factory.StartNew(_sync.Run, TaskCreationOptions.LongRunning);
            SyncTask.ContinueWith(t => Finish(t), ui);
        }

        private void Finish(Task run)
        {
            _done = true;
            _cancel.Text = "Close";
            if (run.IsFaulted)
            {
                var error = run.Exception.GetBaseException();
                _logger.Error("QuickBooks sync failed.", error);
                _context.SetProgressString("The sync did not finish.");
                PaMessageBox.ShowError(error is ADCAdminException || error is QBConnectionException ? error.Message : "The sync with QuickBooks failed: " + error.Message);
                return;
            }
            _context.SetProgressString(_context.SyncCancelled ? "The sync was cancelled." : "The sync is complete.");
            _report.Enabled = _sync.HasProblems;
        }
    }
}
