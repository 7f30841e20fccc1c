/*
 * Holds the mutable state shared by one sync run: cancellation and progress flags, lookup lists,
 * QuickBooks ids being processed, a lazily created payment cache, and a progress label. Every
 * label change is queued as a task on the scheduler given to the constructor instead of running on
 * the calling thread. Setting RemainingItems drives the label: zero clears and hides it, and any
 * positive value shows a count built from CurrentItemType.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using log4net;
using MellaLor.QuickBooks.ADC;
using MellaLor.QuickBooks.Models;

namespace MellaLor.QuickBooks.Workflow
{
    public class WorkflowContext
    {
        /// <summary>
        /// Created by the first AddProcessedPayment call; until then, reversal lookups return an
        /// empty string.
        /// </summary>
        private QBPaymentCache _paymentsCache;

        public enum LinkStatus
        {
            None,
            Linked,
            Unlinked,
            LinkConflict
        }

        public delegate void WorkflowCancelledDelegate();

        public enum WorkflowProgessState
        {
            Starting = 0,
            ClientsDone = 1,
            MattersDone = 2,
            InvoicesDone = 3,
            PaymentsDone = 4,
            AllDone = 5
        }

        public bool DoThisForAll { get; set; }

        public List<string> conflictIds = new List<string>();

        public WorkflowProgessState CurrentState { get; set; }

        public bool SyncCancelled { get; set; }

        public bool ReverseInvoices { get; set; }

        public string QBVersion { get; set; }

        public List<AccountType> AccountTypes;

        public List<ADCItemType> LineItemTypes;

        public List<string> QbIdsProcessing;

        private int _remainingItems;

        private TaskScheduler _uiContext;

        public string CurrentItemType { get; set; }

        private Label _progressLabel;

        public ILog Logger { get; private set; }

        public int RemainingItems
        {
            get
            {
                return _remainingItems;
            }
            set
            {
                // Negative values are clamped to 0, so decrementing past zero hides the label
                // instead of showing a negative count.
                _remainingItems = value;

                if (_remainingItems < 0)
                {
                    _remainingItems = 0;
                }

                if (_remainingItems == 0)
                {
                    // Runs on the scheduler passed to the constructor, with the default factory's
                    // token, so the label is only changed where that scheduler runs its tasks.
                    Task.Factory.StartNew(() =>
                    {
                        _progressLabel.Text = "";
                        _progressLabel.Visible = false;
                    }, Task.Factory.CancellationToken, TaskCreationOptions.None, _uiContext);

                }
                else
                {
                    Task.Factory.StartNew(() =>
                    {
                        _progressLabel.Visible = true;
                        // UpdateProgressString queues a second task that reads RemainingItems when
                        // it runs, so it shows the latest value, which may differ from the one set
                        // here.
                        UpdateProgressString();
                    }, Task.Factory.CancellationToken, TaskCreationOptions.None, _uiContext);
                }
            }
        }

        public WorkflowContext(TaskScheduler uicontext, Label label, ILog logger)
        {
            Logger = logger;
            SyncCancelled = false;
            AccountTypes = new List<AccountType>();
            LineItemTypes = new List<ADCItemType>();
            QbIdsProcessing = new List<string>();
            _uiContext = uicontext;
            _progressLabel = label;
            _remainingItems = 0;
            // Clears any leftover label text at start without changing whether the label is
            // visible.
            Task.Factory.StartNew(() =>
            {
                _progressLabel.Text = "";
            }, Task.Factory.CancellationToken, TaskCreationOptions.None, _uiContext);

        }

        private void UpdateProgressString()
        {
            // With RemainingItems 3 and CurrentItemType "Invoice", the label reads "3 remaining
            // Invoice(s) to process...".
            const string format = "{0} remaining {1}(s) to process...";
            Task.Factory.StartNew(() => _progressLabel.Text = string.Format(format, RemainingItems, CurrentItemType),
                Task.Factory.CancellationToken, TaskCreationOptions.None, _uiContext);
        }

        /// <summary>
        /// Replaces the count text with a free-form message and shows the label. The next
        /// RemainingItems assignment overwrites it.
        /// </summary>
        public void SetProgressString(string value)
        {
            Task.Factory.StartNew(() => 
                {
                    _progressLabel.Text = value;
                    _progressLabel.Visible = true;
                }, 
                Task.Factory.CancellationToken, 
                TaskCreationOptions.None, 
                _uiContext);
        }

        public void AddProcessedPayment(QBPayment pmt)
        {
            if (_paymentsCache == null)
            {
                _paymentsCache = new QBPaymentCache();
            }
            _paymentsCache.AddProcessedPayment(pmt);
        }

        public string GetQBPaymentIDForReversal(QBPayment pmt)
        {
            return _paymentsCache == null ? string.Empty : _paymentsCache.GetQBPaymentIDForReversal(pmt);
        }
    }
}
