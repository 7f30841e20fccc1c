/*
 * Marks each audit that passes through as "InProgress" and stamps it with the given sync id and
 * the date part of the sync time. The items are changed in place and yielded lazily.
 */
using System;
using System.Collections.Generic;

namespace MellaLor.QuickBooks.Workflow
{
    public class SetToInProgressWorkflowStage<TI> : IWorkflowStage<TI>
        where TI : class
    {
        private string SyncId { get; set; }
        private DateTime SyncTime { get; set; }

        public SetToInProgressWorkflowStage( string syncId, DateTime syncTime )
        {
            SyncId = syncId;
            SyncTime = syncTime;
        }

        public IEnumerable<Auditable<TI>> Start( IEnumerable<Auditable<TI>> previousStage )
        {
            if (previousStage != null)
                foreach (Auditable<TI> audit in previousStage)
                {
                    // Through the SyncStatus setter, the earlier status moves into
                    // PreviousSyncStatus.
                    audit.SyncStatus = "InProgress";
                    audit.SyncId = SyncId;
                    audit.SyncDate = SyncTime.Date;
                    yield return audit;
                }
        }
    }
}
