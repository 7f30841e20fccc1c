/*
 * Defines two XML shapes that share the SyncStatus root element. The request carries only an
 * entity id and type and is serialized directly. ItemLinkStatus responses pass through
 * LinkStatusGet.xslt before XmlSerializer reads them.
 */
using System.Xml.Serialization;

namespace MellaLor.QuickBooks.Models
{
    [XmlRoot(ElementName = "SyncStatus")]
    public class ItemLinkStatusRequest
    {
        public string EntityId { get; set; }
        public string EntityType { get; set; }
    }

    [XMLDeserializerTransform(ResourceName = "LinkStatusGet.xslt")]
    [XmlRoot(ElementName = "SyncStatus")]
    public class ItemLinkStatus 
    {
        public string EntityId { get; set; }
        public string EntityType { get; set; }
        public string Id { get; set; }
        public string LinkStatus { get; set; }
        public string SyncDate { get; set; }
        public string IgnoreStatus { get; set; }
    }
}
