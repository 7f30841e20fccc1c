/*
 * Each stage turns the previous stage's Auditable items into its own.
 */
using System.Collections.Generic;

namespace MellaLor.QuickBooks.Workflow
{
    public interface IWorkflowStage<T>
    {
        IEnumerable<Auditable<T>> Start(IEnumerable<Auditable<T>> previousStage);
    }
}
