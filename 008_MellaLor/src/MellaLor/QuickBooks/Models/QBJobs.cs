/*
 * Paged job collection read from the matters path, with JobsGet.xslt applied on deserialization.
 */
namespace MellaLor.QuickBooks.Models
{
    using System.Xml.Serialization;

    using MellaLor.Utilities;


    [ADCRequestPath(Path = "matters")]
    [XmlRoot(ElementName = "QBJobs")]
    [XMLDeserializerTransform(ResourceName = "JobsGet.xslt")]
    public class QBJobs : PagedDataContainer<QBJob>
    {
    }
}
