/*
 * Holds an Activities array and is tied through XMLSerializerTransform to the ActivityList.xslt
 * resource.
 */
using System.Xml.Serialization;
using CyvaVio.Desktop.Agent;
using MellaLor.Utilities.ElvoLix.TimeAndBilling;

namespace MellaLor.JabberAgentService.ADC
{
    [XMLSerializerTransform(ResourceName = "ActivityList.xslt")]
    public class ActivityList
    {
        public Activity[] Activities { get; set; }
    }
}
