/*
 * Pipeline stage that passes items through in batches, sending the ones selected for audit to the
 * ADC service and yielding them only after their batch is accepted. Start is a lazy iterator. It
 * pulls up to 50 items at a time from the previous stage and queues unselected items straight for
 * output. It posts the selected ones as one TC container under Key, then drains the outbound queue
 * before pulling again. A failed send throws, and nothing still queued is yielded.
 */
using System;
using System.Collections.Generic;
using System.Net;
using MellaLor.QuickBooks.ADC;
using MellaLor.QuickBooks.Exceptions;
using MellaLor.QuickBooks.Extensions;
using MellaLor.QuickBooks.Models;
using MellaLor.QuickBooks.Workflow;
namespace MellaLor.QuickBooks.Workflow
{
    public class AuditWorkflowStage<TI, TC> : IWorkflowStage<TI>
        where TI : class
        where TC : SerializeableContainer<Auditable<TI>>, new()
    {
        public delegate bool DoAuditDelegate(Auditable<TI> item);
        /// <summary>
        /// Batch size: for example, 120 selected items go out as requests of 50, 50 and 20.
        /// </summary>
        private const int MaxItems = 50;

        private WorkflowContext _context;

        /// <summary>
        /// Holds items ready to yield. Within a batch, unselected items come before the audited
        /// ones, which are added after a successful send.
        /// </summary>
        private readonly System.Collections.Generic.Queue<Auditable<TI>> _outboundItems = new System.Collections.Generic.Queue<Auditable<TI>>();


        #region Properties
        private IADCRequestFactory Factory { get; set; }
        private String Key { get; set; }
        private DoAuditDelegate ShouldAudit { get; set; }

        #endregion // Properties
        public AuditWorkflowStage(IADCRequestFactory factory, WorkflowContext workflowContext, String key, DoAuditDelegate doAudit = null)
        {
            Factory = factory;
            Key = key;
            //default filter lets every item through
            ShouldAudit = doAudit ?? (item => true);
            _context = workflowContext;

        }

        /// <summary>
        /// ShouldAudit stays null here, so Start queues every item straight through and never sends
        /// a request.
        /// </summary>
        public AuditWorkflowStage()
        {

        }

        #region Public Methods

        public IEnumerable<Auditable<TI>> Start(IEnumerable<Auditable<TI>> previousStage)
        {

            List<Auditable<TI>> currentPage = new List<Auditable<TI>>();
            // Created once and shared across batches, so each pass resumes where the last one
            // stopped.
            IEnumerator<Auditable<TI>> enumerator = previousStage.GetEnumerator();

            while (true)
            {
                // The queue is fully drained before more input is read, so at most one batch is
                // held at a time.
                if (_outboundItems.Count > 0)
                {
                    yield return _outboundItems.Dequeue();
                    continue;
                }

                // break out when enumerator is empty

                for (int i = 0; i < MaxItems; i++)
                {
                    // This break leaves only the batch loop; an exhausted source produces a short
                    // or empty batch.
                    if (!enumerator.MoveNext())
                    {
                        break;
                    }

                    if (ShouldAudit != null && ShouldAudit(enumerator.Current))
                    {
                        currentPage.Add(enumerator.Current);
                    }
                    else
                    {
                        _outboundItems.Enqueue(enumerator.Current);

                    }

                }

                //prepare and send to ADC if page is not empty
                if (currentPage.Count > 0)
                {

                    try
                    {
                        var container = new TC();
                        currentPage.ForEach(container.Add);

                        // A new request object is created for each batch.
                        var request = Factory.CreateAuditRequest<TC>();

                        // send it to adc


                        var response = request.SendObject(container, Key) ?? new WebServiceCallResponse(null);
                        // A null reply is replaced by an empty response object so the success
                        // check has something to read; an unsuccessful reply becomes an ADC
                        // exception.
                        if (response.IsSuccessful)
                        {
                            currentPage.ForEach(_outboundItems.Enqueue);
                        }
                        else
                        {
                            throw ADCAdminException.WebToADCException(response);
                        }
                        // Cleared only after success; on any throw the iterator ends.
                        currentPage.Clear();
                    }
                    catch (WebException ex)
                    {

                        // Network errors are rethrown as ADC exceptions that carry only the
                        // message.
                        throw ADCAdminException.CreateException(ex.Message);

                    }

                }


                // Every item read is either queued or sent and then queued. An empty queue here
                // therefore means this pass read nothing and the stage is finished.
                if (_outboundItems.Count == 0)
                {
                    break;
                }
            }
        }

        #endregion Public Methods

    }
}
