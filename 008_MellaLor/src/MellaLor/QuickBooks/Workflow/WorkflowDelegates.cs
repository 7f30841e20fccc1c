/*
 * Defines the callback signatures the workflow uses: a resolver that returns a ConflictResolution
 * for one item, a processor for one item, and a status setter that returns an Auditable.
 */
namespace MellaLor.QuickBooks.Workflow
{
    public delegate ResolveConflicts<TI>.ConflictResolution ConflictResolverDelegate<TI>(QBFacade facade, WorkflowContext workflowContext, System.Threading.Tasks.TaskScheduler scheduler, Auditable<TI> item, ProcessResolverDelegate<TI> itemProcessor) where TI : class;

    public delegate void ProcessResolverDelegate<TI>(QBFacade facade, WorkflowContext workflowContext, Auditable<TI> item);

    public delegate Auditable<TI> StatusSetterDelegate<TI>(QBFacade facade, Auditable<TI> item, IADCRequestFactory factory, WorkflowContext context) where TI : class;
}
