using System.Collections.Generic;

namespace MellaLor.QuickBooks.Workflow
{
    /// <summary>
    /// Sets each item's link status (and the QuickBooks id it would clash with) through a status
    /// setter such as ConflictResolver.CustomerLinkStatusResolver, before the items are processed.
    /// </summary>
    public class LinkStatusWorkflowStage<TI> : IWorkflowStage<TI> where TI : class
    {
        private QBSession Session { get; set; }
        private IADCRequestFactory Factory { get; set; }
        private WorkflowContext Context { get; set; }
        private StatusSetterDelegate<TI> StatusSetter { get; set; }

        public LinkStatusWorkflowStage(QBSession session, IADCRequestFactory factory, WorkflowContext workflowContext, StatusSetterDelegate<TI> statusSetter)
        {
            Session = session;
            Factory = factory;
            Context = workflowContext;
            StatusSetter = statusSetter;
        }

        public IEnumerable<Auditable<TI>> Start(IEnumerable<Auditable<TI>> previousStage)
        {
            if (previousStage == null) yield break;

            foreach (var item in previousStage)
            {
                if (Context.SyncCancelled)
                {
                    yield return item;
                    continue;
                }
                yield return StatusSetter(Session.QbFacade, item, Factory, Context);
            }
        }
    }
}
