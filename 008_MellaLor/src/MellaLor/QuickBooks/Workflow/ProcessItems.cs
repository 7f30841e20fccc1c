/*
 * Runs a caller-supplied resolver over each audited item from the previous stage and passes
 * successful items on. Start is a lazy iterator: nothing runs until the result is enumerated, and
 * each item is resolved just before it is yielded.
 */
using System;
using System.Collections.Generic;
using log4net;

namespace MellaLor.QuickBooks.Workflow
{
    /// <summary>
    /// The ProcessItems class forms the core of the entire synchronization operation. 
    /// </summary>
    public class ProcessItems<TI> : IWorkflowStage<TI>
        where TI : class
    {
        #region Constructors

        public ProcessItems( QBSession session, WorkflowContext workflowContext, ProcessResolverDelegate<TI> resolver )
        {
            Session = session;
            Resolver = resolver;
            WorkflowContext = workflowContext;
        }

        #endregion

        #region Fields

        List<Auditable<TI>> _conflicts = new List<Auditable<TI>>();

        private static readonly ILog Log = LogManager.GetLogger(typeof(ProcessItems<TI>));

        #endregion

        #region Properties

        private QBSession Session
        {
            get;
            set;
        }
        private WorkflowContext WorkflowContext
        {
            get;
            set;
        }
        private ProcessResolverDelegate<TI> Resolver
        {
            get;
            set;
        }
        #endregion

        #region Methods

        public IEnumerable<Auditable<TI>> Start(IEnumerable<Auditable<TI>> previousStage)
        {
            // A null input yields an empty sequence.
            if (previousStage != null)
                foreach (Auditable<TI> item in previousStage)
                {
					try
                    {
						// Cancellation is checked before each item, so a cancelled sync ends the
						// sequence and leaves the remaining input unread.
						if (this.WorkflowContext.SyncCancelled)
						{
							break;
						}
						this.Resolver.Invoke(Session.QbFacade, this.WorkflowContext, item);
                    }
                    catch (Exception ex)
                    {
                    	// A failing item is logged and not yielded, so later stages never see it;
                    	// processing continues with the next item.
                    	Log.Error("Processing of an item failed; the item was skipped.", ex);
                    	continue;
                    }

                    yield return item;
                }
        }

        #endregion
    }
}
