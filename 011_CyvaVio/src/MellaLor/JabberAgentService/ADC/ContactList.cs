/*
 * Holds vCard entries, each as one raw Data string in a VCFData, plus a last-modified date, and is
 * tied to ContactVCFData.xslt.
 */
using System;
using System.Xml.Serialization;
using CyvaVio.Desktop.Agent;
using CyvaVio.Desktop.Agent.ADC;
using MellaLor.Utilities;

namespace MellaLor.JabberAgentService.ADC
{
    [XMLSerializerTransform(ResourceName = "ContactVCFData.xslt")]
    public class ContactList
    {
        public VCFData[] VCFDatas { get; set; }

        public DateTime LastModifiedDate { get; set; }

    }

    public class VCFData
    {
        public string Data { get; set; }
    }

}
