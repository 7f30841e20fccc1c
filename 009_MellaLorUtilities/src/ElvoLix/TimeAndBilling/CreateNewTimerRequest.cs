/*
 * A plain data holder whose public constructor takes only the resource path; every other property
 * keeps its default until set.
 */
using System;

namespace MellaLor.Utilities.ElvoLix.TimeAndBilling
{
    public class CreateNewTimerRequest
    {
        /// <summary>
        /// Private, so code outside the class must supply a resource path to construct one.
        /// </summary>
        private CreateNewTimerRequest()
        {
            
        }
        public CreateNewTimerRequest(string resourcePath)
        {
            this.ResourcePath = resourcePath;
        }
        public DateTime RecordedDate { get; set; }
        public string Matter { get; set; }
        public string Client { get; set; }
        public string Narrative { get; set; }
        public string ActivityId { get; set; }
        public string TaskId { get; set; }
        public string PhaseId { get; set; }
        public string Note { get; set; }

        public DateTime StartDateTime { get; set; }
        public DateTime EndDateTime { get; set; }

        /// <summary>
        /// IsNonBillable and Paused are strings, not booleans, so their values are kept exactly as
        /// given.
        /// </summary>
        public string IsNonBillable { get; set; }
        public string Paused { get; set; }

        public string Action { get; set; }

        public string ResourcePath { get; set; }

    }
}
