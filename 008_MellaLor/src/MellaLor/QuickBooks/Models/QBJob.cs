/*
 * Job data for syncing, where the name can come from optional metadata. Name prefers a non-empty
 * metadata short name and otherwise uses the stored name, while FCName always returns the stored
 * name.
 */
namespace MellaLor.QuickBooks.Models
{
    using System.Security.Cryptography;
    using System.Xml.Serialization;
    using MellaLor.Utilities;

    public class QBJob
    {
        JobExternalMetadata jobMetadata;

        public JobExternalMetadata JobMetadata
        {
            get { return jobMetadata; }
            set { jobMetadata = value; }
        }
        
        private string sName = string.Empty;


        public string Id { get; set; }

        public string QuickBooksId { get; set; }

        public string ClientContactId { get; set; }

        public string QuickBooksClientId { get; set; }

        public string Name
        {
            get
            {
                // With stored name "Smith v. Jones" and ShortName "Smith", Name returns "Smith".
                // With no metadata or an empty ShortName it returns "Smith v. Jones". The setter
                // changes only the stored name, so reading Name after setting it can give a
                // different value.
                return (this.JobMetadata == null || string.IsNullOrEmpty(this.JobMetadata.ShortName)) ? sName : this.JobMetadata.ShortName;
            }

            set
            {
                sName = value;
            }
        }

        public string FCName
        {
            get
            {
                return sName;
            }
        }

        public string ClientName { get; set; }

        public string Status { get; set; }

        /// <summary>
        /// Kept out of the XML output.
        /// </summary>
        [XmlIgnore]
        public string ConflictingQBID { get; set; }
    }

    public class JobExternalMetadata
    {
        public string ShortName { get; set; }
    }
}
