/*
 * Workflow stage that passes through every item from the previous stage unchanged. Then, unless
 * the sync was cancelled, it sends a last-sync time record through a time request from the
 * factory. Start is an iterator, so the record is sent only when a caller enumerates past the last
 * item; stopping early sends nothing.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using MellaLor.QuickBooks.Models;
using log4net;

namespace MellaLor.QuickBooks.Workflow
{
    public class UpdateTimeWorkflow<TI> : IWorkflowStage<TI>
      where TI : class
    {
        [XmlRoot(ElementName = "LastSyncDate")]
        public struct TimeUpdate
        {
            [XmlIgnore]
            public DateTime UpdateDate { get; set; }

            [XmlElement(ElementName = "SyncDate")]
            public string UTCDate
            {
                // Written as a round-trip UTC string, for example one ending in Z, whatever the
                // kind of the stored date.
                get { return this.UpdateDate.ToUniversalTime().ToString("o"); }
                set 
                {
                    DateTime dt;
                    // A string that cannot be parsed leaves UpdateDate unchanged; a parsed value
                    // is stored as local time.
                    if (DateTime.TryParse(value, out dt))
                        this.UpdateDate = dt.ToLocalTime();
                }
            }

            [XmlElement(ElementName = "SyncType")]
            public TimeUpdateType Type { get; set; }

            [XmlElement(ElementName = "SyncId")]
            public string Id { get; set; }

        }

        public enum TimeUpdateType
        {
            client,
            matter,
            overall
        }

        private IADCRequestFactory Factory { get; set; }
        private DateTime DateAndTime { get; set; }
        private TimeUpdateType UpdateType { get; set; }
        private WorkflowContext WorkflowContext { get; set; }

        public UpdateTimeWorkflow(IADCRequestFactory factory, WorkflowContext workflowContext, DateTime dateTime, TimeUpdateType type)
        {
            Factory = factory;
            DateAndTime = dateTime;
            UpdateType = type;
            WorkflowContext = workflowContext;
        }

        public IEnumerable<Auditable<TI>> Start(IEnumerable<Auditable<TI>> previousStage)
        {
            if (previousStage != null)
                foreach (var s in previousStage) 
                    yield return s;

            if (!WorkflowContext.SyncCancelled)
            {
                // Id is not set, so the SyncId element carries no value.
                TimeUpdate time = new TimeUpdate
                {
                    UpdateDate = this.DateAndTime,
                    Type = this.UpdateType
                };
                var request = Factory.CreateTimeRequest();
                request.SendObject(time, null);
            }


        }
    }
}
