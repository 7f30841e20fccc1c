/*
 * Holds per-product settings for the calendar and contacts areas, built from a Product whose
 * family decides whether the calendar shows a client dropdown.
 */
using System.Collections.Generic;




using MellaLor.Utilities.Services;

namespace MellaLor.Utilities.ElvoLix.Resources
{
    public class ProviderMetadata
    {
        private ProviderMetadata() { }

        public ProviderMetadata(Product product)
        {
            this.CurrentProduct = product;

            this.Calendar = new CalendarProps
                                {
                                    Folders = new List<FolderProps>(),
                                    ClientDropdownVisible = (product.ProductFamily == PaProductFamily.SLWB)
                                };

            this.Contacts = new ContactsProps{};
        }

        public Product CurrentProduct { get; set; }

        public CalendarProps Calendar { get; set; }
        public ContactsProps Contacts { get; set; }

        public class CalendarProps
        {
            public bool ClientDropdownVisible { get; set; }

            public List<FolderProps> Folders { get; set; }
        }

        public class ContactsProps
        {
            /// <summary>
            /// ContactsProps holds only this string, which the constructor leaves null.
            /// </summary>
            public string PlaceHolder { get; set; }
        }
    }

    public class FolderProps{
        public string ID { get; set; }
        public string ClientName { get; set; }

        /// <summary>
        /// Each folder carries its own product reference, separate from
        /// ProviderMetadata.CurrentProduct.
        /// </summary>
        public Product CurrentProduct { get; set; }
    }
}
