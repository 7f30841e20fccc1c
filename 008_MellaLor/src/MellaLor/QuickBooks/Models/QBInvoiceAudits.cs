/*
 * Invoice audit records sent to the syncinvoices path under a Sync root, with separate initial and
 * complete serializer transforms.
 */
namespace MellaLor.QuickBooks.Models
{
    using System.Xml.Serialization;

    [ADCRequestPath(Path = "syncinvoices")]
    [XmlRoot(ElementName = "Sync")]
    [XMLSerializerTransform(ResourceName = "InvoiceAudit-init.xslt", Key = "initial")]
    [XMLSerializerTransform(ResourceName = "InvoiceAudit-complete.xslt", Key = "complete")]
    public class QBInvoiceAudits : AuditContainer<QBInvoice>
    {
    }
}
