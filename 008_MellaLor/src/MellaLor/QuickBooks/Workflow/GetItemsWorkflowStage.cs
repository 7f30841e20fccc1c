using System.Collections.Generic;
using System.Net;
using MellaLor.QuickBooks.ADC;
using MellaLor.QuickBooks.Exceptions;
using MellaLor.QuickBooks.Models;

namespace MellaLor.QuickBooks.Workflow
{
    /// <summary>
    /// First stage of a sync: passes on what came before, then reads the items of TC's path from
    /// the web service page by page and wraps each in an Auditable. A page is asked for only when
    /// the next stage wants more, and each page adds its items to the context's remaining count.
    /// </summary>
    public class GetItemsWorkflowStage<TI, TC> : IWorkflowStage<TI>
        where TI : class
        where TC : PagedDataContainer<TI>, new()
    {
        private IADCRequestFactory Factory { get; set; }
        private WorkflowContext Context { get; set; }
        private string ItemType { get; set; }
        private bool Reversals { get; set; }

        public GetItemsWorkflowStage(IADCRequestFactory factory, WorkflowContext workflowContext, string itemType, bool reversals = false)
        {
            Factory = factory;
            Context = workflowContext;
            ItemType = itemType;
            Reversals = reversals;
        }

        public IEnumerable<Auditable<TI>> Start(IEnumerable<Auditable<TI>> previousStage)
        {
            if (previousStage != null)
                foreach (var item in previousStage)
                    yield return item;

            Context.CurrentItemType = ItemType;
            var nextPage = new NextPageInfo(true, 0);
            while (nextPage != null && nextPage.HasNext && !Context.SyncCancelled)
            {
                TC page;
                try
                {
                    var response = Factory.CreateGetItemsPaginatedRequest<TC>(nextPage, Reversals).Send();
                    if (response == null || !response.IsSuccessful)
                    {
                        throw ADCAdminException.WebToADCException(response ?? new WebServiceCallResponse(null));
                    }
                    page = response.GetResponse<TC>();
                }
                catch (WebException ex)
                {
                    throw ADCAdminException.CreateException(ex.Message);
                }

                var items = page.Data == null ? new TI[0] : page.Data.Items;
                Context.RemainingItems += items.Length;
                foreach (var item in items)
                {
                    yield return new Auditable<TI> { Context = item };
                }
                nextPage = page.NextPage;
            }
        }
    }
}
