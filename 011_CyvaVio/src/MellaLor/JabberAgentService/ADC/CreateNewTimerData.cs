/*
 * Describes timers to create. Each CreateNewTimerData keeps every field as a string, including
 * flags such as Paused and IsNonBillable and all dates and durations. CreateNewTimerDataList wraps
 * an array of them under its own XSLT resource.
 */
using System;
using System.Xml.Serialization;
using CyvaVio.Desktop.Agent;
using CyvaVio.Desktop.Agent.ADC;


namespace MellaLor.JabberAgentService.ADC
{
    [XMLSerializerTransform(ResourceName = "CreateNewTimerData.xslt")]
    public class CreateNewTimerData
    {
        public string Action { get; set; }
        public string MatterId { get; set; }
        public string Message { get; set; }
        public string ClientId { get; set; }
        public string ActivityId { get; set; }
        public string TaskId { get; set; }
        public string PhaseId { get; set; }

        public string TimerId { get; set; }
        public string ElapsedDuration { get; set; }
        public string OverriddenDuration { get; set; }
        public string Paused { get; set; }
        public string RecordedDate { get; set; }
        public string StartDateTime { get; set; }
        public string EndDateTime { get; set; }
        public string Narrative { get; set; }

        public string Note { get; set; }
        public string IsNonBillable { get; set; }

        /// <summary>
        /// OverriddenRate and RateBillingType are nullable elements, so XmlSerializer writes a null
        /// value as an xsi:nil element rather than leaving it out.
        /// </summary>
        [XmlElement(IsNullable = true)]
        public string OverriddenRate { get; set; }
        [XmlElement(IsNullable = true)]
        public string RateBillingType { get; set; }
    }

    [XMLSerializerTransform(ResourceName = "CreateNewTimerDataList.xslt")]
    public class CreateNewTimerDataList
    {
        public CreateNewTimerData[] CreateNewTimerData { get; set; }
    }
    
}
