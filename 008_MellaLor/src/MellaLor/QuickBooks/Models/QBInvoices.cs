/*
 * Paged invoice collection read from the invoices path, with InvoiceGet.xslt applied on
 * deserialization.
 */
namespace MellaLor.QuickBooks.Models
{
    using System.Xml.Serialization;

    using MellaLor.Utilities;


    [ADCRequestPath(Path = "invoices")]
    [XmlRoot(ElementName = "QBInvoices")]
    [XMLDeserializerTransform(ResourceName = "InvoiceGet.xslt")]
    public class QBInvoices : PagedDataContainer<QBInvoice>
    {
    }
}
