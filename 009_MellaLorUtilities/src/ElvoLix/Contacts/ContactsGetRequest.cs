using System;
using MellaLor.Utilities.Services;

namespace MellaLor.Utilities.ElvoLix.Contacts
{
    /// <summary>
    /// Asks for the contacts below Path that changed after LastSyncedDateTime (all of them when it
    /// is not set), limited to private or public contacts unless ContactType is Both.
    /// </summary>
    [Serializable]
    public class ContactsGetRequest
    {
        public string Path { get; set; }

        public ContactTypes ContactType { get; set; }

        public DateTime LastSyncedDateTime { get; set; }

        /// <summary>
        /// The PRIVATE filter value sent to the service: "true" for private, "false" for public
        /// contacts, empty for both.
        /// </summary>
        public string ContactTypeString
        {
            get
            {
                switch (ContactType)
                {
                    case ContactTypes.Private:
                        return "true";
                    case ContactTypes.Public:
                        return "false";
                    default:
                        return string.Empty;
                }
            }
        }
    }
}
