/*
 * Payment container types whose attributes set the request path and the XSLT resources for XML
 * conversion. One is a paged result set for fetching payments; the other is an audit batch with
 * separate initial and complete transforms.
 */
using System.Xml.Serialization;
using MellaLor.QuickBooks.ADC;

namespace MellaLor.QuickBooks.Models
{

    [XMLDeserializerTransform(ResourceName = "PaymentGet.xslt")]
    [ADCRequestPath(Path = "payments")]
    [XmlRoot(ElementName = "QBPayments")]
    public class QBPayments : PagedDataContainer<QBPayment>
    {
        
    }

    [XMLSerializerTransform(ResourceName = "PaymentAudit-init.xslt", Key = "initial")]
    [ADCRequestPath(Path = "syncpayments")]
    [XMLSerializerTransform(ResourceName = "PaymentAudit-complete.xslt", Key = "complete")]
    [XmlRoot(ElementName = "Sync")]
    public class QBPaymentAudits : AuditContainer<QBPayment>
    {
        
    }

}
