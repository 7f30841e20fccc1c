using System.Xml.Serialization;

namespace MellaLor.QuickBooks.Models
{
    /// <summary>
    /// Line-item types read from the "lineitems" path through the LineItemsGet.xslt transform.
    /// </summary>
    [ADCRequestPath(Path = "lineitems")]
    [XmlRoot(ElementName = "ADCItemTypes")]
    [XMLDeserializerTransform(ResourceName = "LineItemsGet.xslt")]
    public class ADCItemTypes : SerializeableContainer<ADCItemType>
    {
    }

    /// <summary>
    /// A line-item type of the web service: Key is its kind ("Fees", "Expenses", "Credit",
    /// "WriteOff"), Name the QuickBooks service item that invoice lines of that type
    /// (QBLineItem.ItemType) post to, and ItemId that item's ListID once it exists in QuickBooks.
    /// </summary>
    public class ADCItemType
    {
        public string Key { get; set; }

        public string Name { get; set; }

        [XmlIgnore]
        public string ItemId { get; set; }
    }
}
