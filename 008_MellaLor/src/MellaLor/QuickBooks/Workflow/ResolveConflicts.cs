/*
 * Acts as a lazy pipeline stage. Items from the previous stage that are not in conflict pass
 * straight through; the rest are queued and given to the Resolver delegate one at a time once the
 * input runs out. Because Start is an iterator, nothing runs until the caller enumerates, and
 * resolution starts only after the caller reads past the last pass-through item. Session, the UI
 * scheduler and ItemProcessor are only handed on to the resolver, while WorkflowContext also
 * supplies cancellation and progress text.
 */
using System;
using System.Collections.Generic;
using MellaLor.QuickBooks.Exceptions;

namespace MellaLor.QuickBooks.Workflow
{
    public class ResolveConflicts<TI> : IWorkflowStage<TI> where TI : class
    {
        /// <summary>
        /// Resolved and MoveToNextConflictButComeBack end the current attempt on an item;
        /// MoreConflicts makes the resolver run again on the same item.
        /// </summary>
        public enum ConflictResolution
        {
            Resolved,
            MoveToNextConflictButComeBack,
            MoreConflicts
        }

        private QBSession Session { get; set; }

        private WorkflowContext WorkflowContext { get; set; }

        private ConflictResolverDelegate<TI> Resolver { get; set; }
        private System.Threading.Tasks.TaskScheduler UIScheduler { get; set; }
        private ProcessResolverDelegate<TI> ItemProcessor { get; set; }

        public ResolveConflicts(QBSession session, WorkflowContext workflowContext, System.Threading.Tasks.TaskScheduler scheduler, ConflictResolverDelegate<TI> resolver, ProcessResolverDelegate<TI> itemProcessor)
        {
            Session = session;
            WorkflowContext = workflowContext;
            Resolver = resolver;
            this.UIScheduler = scheduler;
            this.ItemProcessor = itemProcessor;
        }

        public IEnumerable<Auditable<TI>> Start(IEnumerable<Auditable<TI>> previousStage)
        {
            // A null input yields an empty sequence rather than throwing.
            if (previousStage != null)
            {
                var conflicts = new Queue<Auditable<TI>>();

                foreach (var item in previousStage)
                {
                    // Items outside Conflicts are yielded at once. An Errors status is kept, and
                    // any other status becomes Complete.
                    if (item.SyncStatus != "Conflicts")
                    {
                        if (item.SyncStatus != "Errors")
                        {
                            item.SyncStatus = "Complete";
                        }

                        yield return item;
                    }
                    else
                    {
                        conflicts.Enqueue(item);
                    }
                }

                WorkflowContext.SetProgressString("Resolving Conflicts...");

                // Cancellation is checked before each item, so once the sync is cancelled any
                // conflicts still queued are not yielded.
                while (conflicts.Count > 0 && !WorkflowContext.SyncCancelled)
                {
                    var item = conflicts.Dequeue();
                    // If cancellation is seen before the first resolver call, this default makes
                    // the item be yielded unchanged.
                    var resolution = ConflictResolution.Resolved;

                    // A null entry ends the resolution phase, and anything still queued is not
                    // yielded.
                    if (item == null)
                    {
                        break;
                    }

                    try
                    {
                        do
                        {
                            if (!WorkflowContext.SyncCancelled)
                            {
                                resolution = Resolver(Session.QbFacade, WorkflowContext, UIScheduler, item, ItemProcessor);
                            }

                            // A deferred item goes to the back of the queue and leaves the
                            // do-while at once; the continue below keeps it from being yielded
                            // now.
                            if (resolution == ConflictResolution.MoveToNextConflictButComeBack)
                            {
                                conflicts.Enqueue(item);
                            }
                        }
                        while (resolution != ConflictResolution.Resolved && resolution != ConflictResolution.MoveToNextConflictButComeBack && !WorkflowContext.SyncCancelled);
                    }
                    catch (Exception ex)
                    {
                        // Only the message of the original exception is carried into the exception
                        // thrown here.
                        throw ADCAdminException.CreateException(ex.Message);
                    }

                    if (resolution == ConflictResolution.MoveToNextConflictButComeBack)
                    {
                        continue;
                    }

                    yield return item;
                }

                // Reached once the queue is empty, the sync is cancelled, or a null entry is
                // found.
                WorkflowContext.SetProgressString(string.Format("Finalizing {0}(s).", WorkflowContext.CurrentItemType));

                yield break;
            }
        }
    }
}
