/*
 * Invoice data moved between the sync XML and the workflow. The date is serialized through a
 * string property, so an unset date is written as an empty element, and dates are written and read
 * in UTC form.
 */
namespace MellaLor.QuickBooks.Models
{
    using System;
    using System.Xml;
    using System.Xml.Serialization;


    public class QBInvoice
    {
        public string Id { get; set; }

        public string QuickBooksInvoiceId { get; set; }

        public string MatterId { get; set; }

        public string JobId { get; set; }

        public string ClientId { get; set; }

        public string CustomerId { get; set; }

        [XmlIgnore]
        public DateTime InvoiceDate { get; set; }

        /// <summary>
        /// DateTime.MinValue marks "no date" in both directions. It is written as an empty string,
        /// and an empty or null string reads back as MinValue.
        /// </summary>
        [XmlElement("InvoiceDate")]
        public string InvoiceDateTransform
        {
            get
            {
                return InvoiceDate == DateTime.MinValue ? "" : XmlConvert.ToString(InvoiceDate, XmlDateTimeSerializationMode.Utc);
            }
            set
            {
                InvoiceDate = string.IsNullOrEmpty(value) ? DateTime.MinValue : XmlConvert.ToDateTime(value, XmlDateTimeSerializationMode.Utc);
            }
        }

        public string InvoiceDisplayNumber { get; set; }

        public QBLineItem[] LineItems { get; set; }
    }
}
