/*
 * Holds a SignonList; XmlRoot makes XmlSerializer use SignonTokenResult as the root element name
 * instead of the class name.
 */
using System.Xml.Serialization;
using CyvaVio.Desktop.Agent;
using CyvaVio.Desktop.Agent.ADC;
using MellaLor.Utilities.ElvoLix.Signon;

namespace MellaLor.JabberAgentService.ADC
{
    [XMLSerializerTransform(ResourceName = "SignonTokenCreate.xslt")]
    [XmlRoot(ElementName = "SignonTokenResult")]
    public class SignonToken
    {
        public SignonList SignonList { get; set; }
    }
}
