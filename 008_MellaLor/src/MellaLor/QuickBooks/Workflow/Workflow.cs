/*
 * Chains stages in constructor order: the first gets an empty list and each later one gets the
 * previous result. Initiate returns the last result, or the empty list when there are no stages.
 */
using System.Collections.Generic;
using System.Linq;

namespace MellaLor.QuickBooks.Workflow
{
    public class Workflow<T> where T : class
    {
        private List<IWorkflowStage<T>> _stages;

        public Workflow(params IWorkflowStage<T>[] stages)
        {
            _stages = new List<IWorkflowStage<T>>(stages);
        }

        public IEnumerable<Auditable<T>> Initiate()
        {
            return _stages.Aggregate((IEnumerable<Auditable<T>>) new List<Auditable<T>>(), (auditables, stage) => stage.Start(auditables));
        }
    }

}
