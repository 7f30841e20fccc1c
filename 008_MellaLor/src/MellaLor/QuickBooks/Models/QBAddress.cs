/*
 * Stores an address whose readable values can be overridden by an attached ClientExternalMetadata.
 * Each main getter checks ClientMetadata first and returns its matching field when that is
 * non-empty, and otherwise returns the locally stored value. Setters only write the local fields.
 * The FC-prefixed properties return the local fields directly, so a caller can see both the
 * overriding value and the stored one. QBCustomer.ShippingAddress attaches the customer's metadata
 * to this object when it is read and has none.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace MellaLor.QuickBooks.Models
{
    public class QBAddress
    {
        #region Fields

        private string sAddressLine1;
        private string sAddressLine2;
        private string sAddressLine3;
        private string sCity;
        private string sStateCode;
        private string sCountryCode;
        /// <summary>
        /// sZip starts as an empty string, so Zip and FCZip return "" rather than null until a
        /// value is set, unlike the other address fields.
        /// </summary>
        private string sZip = string.Empty;
        /// <summary>
        /// Maps the listed two-digit codes to territory names; the StateCode setter uses it to
        /// store the name in place of the code.
        /// </summary>
        private IDictionary<string,string> TerritoryCodes = new Dictionary<string,string>
                    {
                        {"81","Baker Island"},
                        {"84","Howland Island"},
                        {"86","Jarvis Island"},
                        {"67","Johnston Atoll"},
                        {"89","Kingman Reef"},
                        {"71","Midway Islands"},
                        {"76","Navassa Island"},
                        {"95","Palmyra Atoll"},
                        {"79","Wake Island"}
                    };


        /// <summary>
        /// Public field that the owning QBCustomer may fill in. While it is null, every getter
        /// returns the stored value unchanged.
        /// </summary>
        public ClientExternalMetadata ClientMetadata;

        #endregion

        #region Properties

        /// <summary>
        /// Example: with stored "12 Main St" and metadata AddressLine1 "", the getter returns "12
        /// Main St". With metadata "PO Box 5" it returns "PO Box 5", while FCAddressLine1 still
        /// gives "12 Main St".
        /// </summary>
        public string AddressLine1
        {
            get
            {
                if ( ClientMetadata != null && !String.IsNullOrEmpty( ClientMetadata.AddressLine1 ) )
                {
                    return ClientMetadata.AddressLine1;
                }

                return sAddressLine1;
            }
            set
            {
                sAddressLine1 = value;
            }
        }
        public string AddressLine2
        {
            get
            {
                if ( ClientMetadata != null && !String.IsNullOrEmpty( ClientMetadata.AddressLine2 ) )
                {
                    return ClientMetadata.AddressLine2;
                }

                return sAddressLine2;
            }
            set
            {
                sAddressLine2 = value;
            }
        }

        public string AddressLine3
        {
            get
            {
                if ( ClientMetadata != null && !String.IsNullOrEmpty( ClientMetadata.AddressLine3 ) )
                {
                    return ClientMetadata.AddressLine3;
                }

                return sAddressLine3;
            }
            set
            {
                sAddressLine3 = value;
            }
        }

        public string City
        {
            get
            {
                if ( ClientMetadata != null && !String.IsNullOrEmpty( ClientMetadata.City ) )
                {
                    return ClientMetadata.City;
                }

                return sCity;
            }
            set
            {
                sCity = value;
            }
        }

        public string StateCode
        {
            get
            {
                if ( ClientMetadata != null && !String.IsNullOrEmpty( ClientMetadata.State ) )
                {
                    return ClientMetadata.State;
                }

                return sStateCode;
            }
            // A listed code is replaced by its name, so setting "81" stores "Baker Island". Any
            // other value makes the indexer throw KeyNotFoundException, or ArgumentNullException
            // for null. The catch then stores the value as given, so "CA" stays "CA".
            set
            {
                try
                {
                    sStateCode = this.TerritoryCodes[value] ?? value;
                }
                catch
                {
                    sStateCode = value;
                }
            }
        }

        public string CountryCode
        {
            get
            {
                if ( ClientMetadata != null && !String.IsNullOrEmpty( ClientMetadata.Country ) )
                {
                    return ClientMetadata.Country;
                }

                return sCountryCode;
            }
            set
            {
                sCountryCode = value;
            }
        }
        public string Zip
        {
            get
            {
                if ( ClientMetadata != null && !String.IsNullOrEmpty( ClientMetadata.Zip ) )
                {
                    return ClientMetadata.Zip;
                }

                return sZip;
            }
            set
            {
                sZip = value;
            }
        }

        public string FCAddressLine1
        {
            get
            {
                return sAddressLine1;
            }
        }

        public string FCAddressLine2
        {
            get
            {
                return sAddressLine2;
            }
        }

        public string FCAddressLine3
        {
            get
            {
                return sAddressLine3;
            }
        }

        public string FCCity
        {
            get
            {
                return sCity;
            }
        }

        /// <summary>
        /// Returns the stored state, which after the setter may already be a territory name rather
        /// than the value that was assigned.
        /// </summary>
        public string FCStateCode
        {
            get
            {
                return sStateCode;
            }
        }

        public string FCCountryCode
        {
            get
            {
                return sCountryCode;
            }
        }

        public string FCZip
        {
            get
            {
                return sZip;
            }
        }
        #endregion
    }
}
