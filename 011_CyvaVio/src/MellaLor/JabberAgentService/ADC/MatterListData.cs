/*
 * Wraps a list of matters, each with its client details and status held as strings.
 */
using System.Xml.Serialization;
using CyvaVio.Desktop.Agent;
using CyvaVio.Desktop.Agent.ADC;
using MellaLor.Utilities;

namespace MellaLor.JabberAgentService.ADC
{
    [XMLSerializerTransform(ResourceName = "MatterListData.xslt")]
    public class MatterListData
    {
        public MatterData[] MatterDataList { get; set; }
    }

    public class MatterData
    {
        public string MatterName { get; set; }
        public string MatterId { get; set; }
        public string ClientName { get; set; }
        public string ClientId { get; set; }
        public string ClientType { get; set; }
        public string MatterUrl { get; set; }
        public string MatterStatus { get; set; }
        /// <summary>
        /// The match is exact and case-sensitive, so "Closed" gives true, while "closed", null or
        /// any other status gives false.
        /// </summary>
        public bool IsClosed { get { return MatterStatus == "Closed"; } }

    }

}
