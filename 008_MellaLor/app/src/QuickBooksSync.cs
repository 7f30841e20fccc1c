using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using MellaLor.QuickBooks;
using MellaLor.QuickBooks.Models;
using MellaLor.QuickBooks.Workflow;

namespace MellaLor.QuickBooksApp
{
    /// <summary>
    /// One sync run: clients, matters, invoices and payments from the web service into QuickBooks,
    /// then the reversals (payments deleted, invoices voided). Each entity is one workflow: read the
    /// pending items page by page, mark them in progress, report them (initial audit), set up what
    /// QuickBooks needs, look up link status, process each item, report the conflicts, resolve them
    /// through the conflicts dialog on the UI scheduler, report the outcome (complete audit) and post
    /// the sync time. Runs on a worker thread: conflict resolution waits for the UI thread.
    /// </summary>
    public class QuickBooksSync
    {
        private readonly QBSession _session;
        private readonly IADCRequestFactory _factory;
        private readonly WorkflowContext _context;
        private readonly TaskScheduler _ui;

        public QuickBooksSync(QBSession session, IADCRequestFactory factory, WorkflowContext context, TaskScheduler ui)
        {
            _session = session;
            _factory = factory;
            _context = context;
            _ui = ui;
            SyncId = Guid.NewGuid().ToString();
            SyncTime = DateTime.Now;
        }

        public string SyncId { get; private set; }
        public DateTime SyncTime { get; private set; }

        public List<Auditable<QBCustomer>> Clients { get; private set; }
        public List<Auditable<QBJob>> Matters { get; private set; }
        public List<Auditable<QBInvoice>> Invoices { get; private set; }
        public List<Auditable<QBPayment>> Payments { get; private set; }

        /// <summary>Whether any item of the run ended other than Complete (the audit report lists them).</summary>
        public bool HasProblems
        {
            get
            {
                return new IEnumerable<string>[]
                {
                    (Clients ?? new List<Auditable<QBCustomer>>()).Select(a => a.SyncStatus),
                    (Matters ?? new List<Auditable<QBJob>>()).Select(a => a.SyncStatus),
                    (Invoices ?? new List<Auditable<QBInvoice>>()).Select(a => a.SyncStatus),
                    (Payments ?? new List<Auditable<QBPayment>>()).Select(a => a.SyncStatus)
                }.SelectMany(s => s).Any(s => s != "Complete");
            }
        }

        /// <summary>
        /// Runs every workflow in order; ADCAdminException (web service) and QBConnectionException
        /// (QuickBooks) end the run and reach the caller.
        /// </summary>
        public void Run()
        {
            _context.QBVersion = _session.Version;
            _context.CurrentState = WorkflowContext.WorkflowProgessState.Starting;

            Clients = new Workflow<QBCustomer>(
                new GetItemsWorkflowStage<QBCustomer, QBCustomers>(_factory, _context, "Client"),
                new SetToInProgressWorkflowStage<QBCustomer>(SyncId, SyncTime),
                new AuditWorkflowStage<QBCustomer, QBCustomerAudits>(_factory, _context, "initial"),
                new LinkStatusWorkflowStage<QBCustomer>(_session, _factory, _context, ConflictResolver.CustomerLinkStatusResolver),
                new ProcessItems<QBCustomer>(_session, _context, ItemProcessor.CustomerProcessor),
                new AuditWorkflowStage<QBCustomer, QBCustomerAudits>(_factory, _context, "conflict", item => item.SyncStatus == "Conflicts"),
                new ResolveConflicts<QBCustomer>(_session, _context, _ui, ConflictResolver.CustomerProcessor, ItemProcessor.CustomerProcessor),
                new AuditWorkflowStage<QBCustomer, QBCustomerAudits>(_factory, _context, "complete"),
                new UpdateTimeWorkflow<QBCustomer>(_factory, _context, SyncTime, UpdateTimeWorkflow<QBCustomer>.TimeUpdateType.client)).Initiate().ToList();
            if (_context.SyncCancelled) return;
            _context.CurrentState = WorkflowContext.WorkflowProgessState.ClientsDone;

            Matters = new Workflow<QBJob>(
                new GetItemsWorkflowStage<QBJob, QBJobs>(_factory, _context, "Matter"),
                new SetToInProgressWorkflowStage<QBJob>(SyncId, SyncTime),
                new AuditWorkflowStage<QBJob, QBJobAudits>(_factory, _context, "initial"),
                new LinkStatusWorkflowStage<QBJob>(_session, _factory, _context, ConflictResolver.JobLinkStatusResolver),
                new ProcessItems<QBJob>(_session, _context, ItemProcessor.JobProcessor),
                new AuditWorkflowStage<QBJob, QBJobAudits>(_factory, _context, "conflict", item => item.SyncStatus == "Conflicts"),
                new ResolveConflicts<QBJob>(_session, _context, _ui, ConflictResolver.JobProcessor, ItemProcessor.JobProcessor),
                new AuditWorkflowStage<QBJob, QBJobAudits>(_factory, _context, "complete"),
                new UpdateTimeWorkflow<QBJob>(_factory, _context, SyncTime, UpdateTimeWorkflow<QBJob>.TimeUpdateType.matter)).Initiate().ToList();
            if (_context.SyncCancelled) return;
            _context.CurrentState = WorkflowContext.WorkflowProgessState.MattersDone;

            Invoices = InvoiceWorkflow(false).Initiate().ToList();
            if (_context.SyncCancelled) return;
            _context.CurrentState = WorkflowContext.WorkflowProgessState.InvoicesDone;

            Payments = PaymentWorkflow(false).Initiate().ToList();
            if (_context.SyncCancelled) return;
            _context.CurrentState = WorkflowContext.WorkflowProgessState.PaymentsDone;

            // Reversals: payments first, since an invoice with payments applied can't be voided.
            _context.ReverseInvoices = true;
            try
            {
                Payments.AddRange(PaymentWorkflow(true).Initiate());
                if (_context.SyncCancelled) return;
                Invoices.AddRange(InvoiceWorkflow(true).Initiate());
            }
            finally
            {
                _context.ReverseInvoices = false;
            }
            if (_context.SyncCancelled) return;

            new UpdateTimeWorkflow<QBPayment>(_factory, _context, SyncTime, UpdateTimeWorkflow<QBPayment>.TimeUpdateType.overall).Start(null).ToList();
            _context.CurrentState = WorkflowContext.WorkflowProgessState.AllDone;
        }

        private Workflow<QBInvoice> InvoiceWorkflow(bool reversals)
        {
            return new Workflow<QBInvoice>(
                new GetItemsWorkflowStage<QBInvoice, QBInvoices>(_factory, _context, "Invoice", reversals),
                new SetToInProgressWorkflowStage<QBInvoice>(SyncId, SyncTime),
                new AuditWorkflowStage<QBInvoice, QBInvoiceAudits>(_factory, _context, "initial"),
                new AccountCreator<QBInvoice>(_factory, _session, _context),
                new LineItemCreator<QBInvoice>(_factory, _session, _context),
                new ProcessItems<QBInvoice>(_session, _context, ItemProcessor.InvoiceProcessor),
                new AuditWorkflowStage<QBInvoice, QBInvoiceAudits>(_factory, _context, "complete"));
        }

        private Workflow<QBPayment> PaymentWorkflow(bool reversals)
        {
            return new Workflow<QBPayment>(
                new GetItemsWorkflowStage<QBPayment, QBPayments>(_factory, _context, "Payment", reversals),
                new SetToInProgressWorkflowStage<QBPayment>(SyncId, SyncTime),
                new AuditWorkflowStage<QBPayment, QBPaymentAudits>(_factory, _context, "initial"),
                new AccountCreator<QBPayment>(_factory, _session, _context),
                new LineItemCreator<QBPayment>(_factory, _session, _context),
                new ProcessItems<QBPayment>(_session, _context, ItemProcessor.PaymentProcessor),
                new AuditWorkflowStage<QBPayment, QBPaymentAudits>(_factory, _context, "complete"));
        }
    }
}
