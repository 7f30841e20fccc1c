/*
 * Carries billing-rate fields as plain strings and is tied to the BillingRateData.xslt resource.
 */
using System;
using System.Xml.Serialization;
using CyvaVio.Desktop.Agent;
using CyvaVio.Desktop.Agent.ADC;
using MellaLor.Utilities;

namespace MellaLor.JabberAgentService.ADC
{
    [XMLSerializerTransform(ResourceName = "BillingRateData.xslt")]
    public class BillingRateData
    {
        public string StatusCode { get; set; }
        public string Rate { get; set; }
        /// <summary>
        /// IsNullable makes XmlSerializer write a null RateBillingType as an element marked xsi:nil
        /// instead of omitting it.
        /// </summary>
        [XmlElement(IsNullable = true)]
        public string RateBillingType { get; set; }

        public string Type { get; set; }
        public string OverrideEnabled { get; set; }
        public string AllowNonBillableSelection { get; set; }
    }

}
