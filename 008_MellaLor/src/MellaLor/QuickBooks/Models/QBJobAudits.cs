/*
 * Job audit records sent to the syncmatters path under a Sync root, with three keyed serializer
 * transforms: initial, conflict and complete.
 */
namespace MellaLor.QuickBooks.Models
{
    using System.Xml.Serialization;

    [XmlRoot(ElementName = "Sync")]
    [ADCRequestPath(Path = "syncmatters")]
    [XMLSerializerTransform(ResourceName = "JobAudit-init.xslt", Key = "initial")]
    [XMLSerializerTransform(ResourceName = "JobAudit-conflict.xslt", Key = "conflict")]
    [XMLSerializerTransform(ResourceName = "JobAudit-complete.xslt", Key = "complete")]
    public class QBJobAudits : AuditContainer<QBJob>
    {
    }
}
