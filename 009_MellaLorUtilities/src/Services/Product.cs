/*
 * Property bag describing one product: identifiers, display names, locale, support details and
 * whether contacts, email and calendar are installed. Every member is a plain get and set except
 * AcceptsOtherClientDocs, which is true only when ProductFamily is PaProductFamily.SLWB.
 */
using System;

namespace MellaLor.Utilities.Services
{
    public class Product
    {
        public String ID
        {
            get;
            set;
        }

        public String DisplayName
        {
            get;
            set;
        }

        public String LocalDisplayName
        {
            get;
            set;
        }

        /// <summary>
        /// Kept as raw text; nothing here parses it as a time.
        /// </summary>
        public String CacheRefreshTime
        {
            get;
            set;
        }

        public String Locale
        {
            get;
            set;
        }

        public PaProductFamily ProductFamily
        {
            get;
            set;
        }

        public String ShortName
        {
            get;
            set;
        }

        public String SupportPhoneNumber
        {
            get;
            set;
        }

        public string ViewProduct { get; set; }

        public bool AcceptsOtherClientDocs
        {
            get { return ProductFamily == PaProductFamily.SLWB; }
        }

        public bool IsRootFolderVisible
        {
            get;
            set;
        }

        public bool ContactsInstalled { get; set; }
        public bool EmailInstalled { get; set; }
        public bool CalendarInstalled { get; set; }

        public Product()
        {

        }
    }
}
