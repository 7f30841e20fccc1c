/*
 * Holds optional client name, contact and address values that act as overrides. QBCustomer and
 * QBAddress getters return a value from here whenever it is non-null and non-empty, and otherwise
 * fall back to their own stored fields. The class has no logic of its own, and an empty string
 * here counts as not set.
 */
using System;

namespace MellaLor.QuickBooks.Models
{
    public class ClientExternalMetadata
    {
        #region Properties

        public String FirstName
        {
            get;
            set;
        }

        public String MiddleName
        {
            get;
            set;
        }

        public String LastName
        {
            get;
            set;
        }

        public String Prefix
        {
            get;
            set;
        }

        public String Suffix
        {
            get;
            set;
        }

        public String BusinessName
        {
            get;
            set;
        }

        public String AddressLine1
        {
            get;
            set;
        }

        public String AddressLine2
        {
            get;
            set;
        }

        public String AddressLine3
        {
            get;
            set;
        }

        public String City
        {
            get;
            set;
        }

        /// <summary>
        /// State, Country and BusinessName feed QBAddress.StateCode, QBAddress.CountryCode and
        /// QBCustomer.CompanyName, whose names differ from these.
        /// </summary>
        public String State
        {
            get;
            set;
        }

        public String Country
        {
            get;
            set;
        }

        public String Zip
        {
            get;
            set;
        }

        public String Phone
        {
            get;
            set;
        }

        public String Email
        {
            get;
            set;
        }

        #endregion

        #region Constructor

        public ClientExternalMetadata() { }

        #endregion
    }
}
