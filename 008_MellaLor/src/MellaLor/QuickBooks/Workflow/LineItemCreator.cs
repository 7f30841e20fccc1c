using System.Collections.Generic;
using System.Net;
using MellaLor.QuickBooks.Exceptions;
using MellaLor.QuickBooks.Models;

namespace MellaLor.QuickBooks.Workflow
{
    /// <summary>
    /// Reads the web service's line-item types and makes sure each exists in QuickBooks as a service
    /// item (found by name, else created on the "Services" account), then keeps them, with their
    /// QuickBooks ids, in the context for invoices and credits. The types are set up after the first
    /// pull from the previous stage, so that an AccountCreator before it has created "Services".
    /// </summary>
    public class LineItemCreator<TI> : IWorkflowStage<TI> where TI : class
    {
        private IADCRequestFactory Factory { get; set; }
        private QBSession Session { get; set; }
        private WorkflowContext Context { get; set; }

        public LineItemCreator(IADCRequestFactory factory, QBSession session, WorkflowContext workflowContext)
        {
            Factory = factory;
            Session = session;
            Context = workflowContext;
        }

        public IEnumerable<Auditable<TI>> Start(IEnumerable<Auditable<TI>> previousStage)
        {
            var items = (previousStage ?? new List<Auditable<TI>>()).GetEnumerator();
            var hasItem = items.MoveNext();

            ADCItemTypes types;
            try
            {
                var response = Factory.CreateGetLineItemsRequest().Send();
                if (response == null || !response.IsSuccessful)
                {
                    throw ADCAdminException.WebToADCException(response ?? new WebServiceCallResponse(null));
                }
                types = response.GetResponse<ADCItemTypes>();
            }
            catch (WebException ex)
            {
                throw ADCAdminException.CreateException(ex.Message);
            }

            foreach (var itemType in types)
            {
                string itemId;
                itemType.ItemId = Session.QbFacade.LineItemExists(itemType, out itemId) ? itemId : Session.QbFacade.CreateLineItem(itemType);
                Context.LineItemTypes.Add(itemType);
            }

            while (hasItem)
            {
                yield return items.Current;
                hasItem = items.MoveNext();
            }
        }
    }
}
