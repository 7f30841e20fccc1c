/*
 * Holds one result per updated timer, with the timer ID, HTTP code, status code and message all as
 * strings, and is tied to UpdateTimersData.xslt.
 */
using System.Xml.Serialization;
using CyvaVio.Desktop.Agent;
using CyvaVio.Desktop.Agent.ADC;
using MellaLor.Utilities;

namespace MellaLor.JabberAgentService.ADC
{
    [XMLSerializerTransform(ResourceName = "UpdateTimersData.xslt")]
    public class UpdateTimersData
    {
        public UpdateTimersResult[] UpdateTimersDataList { get; set; }
    }

    public class UpdateTimersResult
    {
        public string HttpCode { get; set; }
        public string StatusCode { get; set; }
        public string Message { get; set; }
        public string TimerId { get; set; }
    }
}
