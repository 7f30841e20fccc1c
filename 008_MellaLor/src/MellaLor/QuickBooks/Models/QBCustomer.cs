/*
 * Models a QuickBooks customer, plus the containers used to move lists of customers and their sync
 * audits. As in QBAddress, most name and contact getters return the attached
 * ClientExternalMetadata value when it is non-empty and the locally stored field otherwise. The
 * FC-prefixed getters always return the stored field. The customer's metadata is handed down to
 * the shipping address when that address is read and has none of its own.
 */
using System;
using System.Xml.Serialization;

namespace MellaLor.QuickBooks.Models
{
    /// <summary>
    /// The attributes name a transform resource and a request path for the paged customer list; the
    /// XML root element is QBCustomers.
    /// </summary>
    [XMLDeserializerTransform( ResourceName = "CustomerGet.xslt" )]
    [ADCRequestPath( Path = "clients" )]
    [XmlRoot(ElementName="QBCustomers")]
    public class QBCustomers : PagedDataContainer<QBCustomer>
    {
    }

    /// <summary>
    /// Three serializer transforms are registered under the keys conflict, complete and initial,
    /// each with its own resource; the XML root element is Sync.
    /// </summary>
    [XMLSerializerTransform( ResourceName = "CustomerAudit-conflict.xslt", Key = "conflict" )]
    [XMLSerializerTransform( ResourceName = "CustomerAudit-complete.xslt", Key = "complete" )]
    [XMLSerializerTransform( ResourceName = "CustomerAudit-init.xslt", Key = "initial" )]
    [ADCRequestPath( Path = "syncclients" )]
    [XmlRoot( ElementName = "Sync" )]
    public class QBCustomerAudits : AuditContainer<QBCustomer>
    {

    }

    public class QBCustomer
    {
        #region Fields

        private string sPrefix;
        private string sFirstName;
        private string sMiddleName;
        private string sLastName;
        /// <summary>
        /// Only the company name starts as an empty string, so CompanyName and FCCompanyName yield
        /// "" rather than null when it was never set.
        /// </summary>
        private string sCompanyName = string.Empty;
        private string sPhone;
        private string sEmail;
        private ClientExternalMetadata clientMetadata;
        private QBAddress shippingAddress;

        #endregion

        #region Properties

        public string Id
        {
            get;
            set;
        }

        public string QuickBookId
        {
            get;
            set;
        }
        public string Name
        {
            get;
            set;
        }
        public string Prefix
        {
            get
            {
                if ( ClientMetadata != null && !String.IsNullOrEmpty( ClientMetadata.Prefix ) )
                {
                    return ClientMetadata.Prefix;
                }

                return sPrefix;
            }
            set
            {
                sPrefix = value;
            }
        }

        public string FirstName
        {
            get
            {
                if (ClientMetadata != null && !String.IsNullOrEmpty(ClientMetadata.FirstName))
                {
                    return ClientMetadata.FirstName;
                }

                return sFirstName;
            }
            set
            {
                sFirstName = value;
            }
        }

        public string MiddleName
        {
            get
            {
                if ( ClientMetadata != null && !String.IsNullOrEmpty( ClientMetadata.MiddleName ) )
                {
                    return ClientMetadata.MiddleName;
                }

                return sMiddleName;
            }
            set
            {
                sMiddleName = value;
            }
        }
        public string LastName
        {
            get
            {
                if ( ClientMetadata != null && !String.IsNullOrEmpty( ClientMetadata.LastName ) )
                {
                    return ClientMetadata.LastName;
                }

                return sLastName;
            }
            set
            {
                sLastName = value;
            }
        }
        public string Phone
        {
            get
            {
                if ( ClientMetadata != null && !String.IsNullOrEmpty( ClientMetadata.Phone ) )
                {
                    return ClientMetadata.Phone;
                }

                return sPhone;
            }
            set
            {
                sPhone = value;
            }
        }
        public string Email
        {
            get
            {
                if ( ClientMetadata != null && !String.IsNullOrEmpty( ClientMetadata.Email ) )
                {
                    return ClientMetadata.Email;
                }

                return sEmail;
            }
            set
            {
                sEmail = value;
            }
        }
        /// <summary>
        /// Example: with sCompanyName "Acme" and metadata BusinessName "Acme Ltd", CompanyName and
        /// BusinessName both return "Acme Ltd", while FCCompanyName returns "Acme".
        /// </summary>
        public string CompanyName
        {
            get
            {
                if ( ClientMetadata != null && !String.IsNullOrEmpty( ClientMetadata.BusinessName ) )
                {
                    return ClientMetadata.BusinessName;
                }

                return sCompanyName;
            }
            set
            {
                sCompanyName = value;
            }
        }
        /// <summary>
        /// Alias of CompanyName: reading goes through CompanyName's metadata override, and writing
        /// stores the same sCompanyName field.
        /// </summary>
        public string BusinessName
        {
            get
            {
                return CompanyName;
            }
            set
            {
                sCompanyName = value;
            }
        }
        /// <summary>
        /// Suffix, Title and IsPerson are plain stored values; ClientExternalMetadata.Suffix is not
        /// consulted here.
        /// </summary>
        public string Suffix
        {
            get;
            set;
        }

        public string Title
        {
            get;
            set;
        }

        public bool IsPerson
        {
            get;
            set;
        }

        /// <summary>
        /// Reading this property has a side effect: if an address exists and has no metadata yet,
        /// the customer's current ClientMetadata is assigned to it. Once that value is non-null it
        /// is kept, so replacing the customer's ClientMetadata later does not change the address.
        /// While the customer's metadata is still null, the assignment is repeated on each later
        /// read.
        /// </summary>
        public QBAddress ShippingAddress
        {
            get
            {
                if ( ( null != shippingAddress ) && ( null == shippingAddress.ClientMetadata ) )
                {
                    shippingAddress.ClientMetadata = ClientMetadata;
                }

                return shippingAddress;
            }
            set
            {
                shippingAddress = value;
            }
        }

        /// <summary>
        /// Setting this changes every overriding getter on the customer at once, and also the
        /// shipping address if it has not yet picked up metadata.
        /// </summary>
        public ClientExternalMetadata ClientMetadata
        {
            get
            {
                return clientMetadata;
            }
            set
            {
                clientMetadata = value;
            }
        }

        /// <summary>
        /// Returns the stored prefix and bypasses the metadata override; the FC properties below do
        /// the same for their own fields.
        /// </summary>
        public string FCPrefix
        {
            get
            {
                return sPrefix;
            }
        }

        public string FCFirstName
        {
            get
            {
                return sFirstName;
            }
        }

        public string FCMiddleName
        {
            get
            {
                return sMiddleName;
            }
        }

        public string FCLastName
        {
            get
            {
                return sLastName;
            }
        }

        public string FCPhone
        {
            get
            {
                return sPhone;
            }
        }

        public string FCEmail
        {
            get
            {
                return sEmail;
            }
        }

        public string FCCompanyName
        {
            get
            {
                return sCompanyName;
            }
        }

	    /// <summary>
	    /// XmlIgnore keeps ParentQBId and ConflictingQBID out of XmlSerializer output and input.
	    /// </summary>
	    [XmlIgnore]
        public string ParentQBId { get; set; }

        [XmlIgnore]
        public string ConflictingQBID { get; set; }
        #endregion
    }
}
