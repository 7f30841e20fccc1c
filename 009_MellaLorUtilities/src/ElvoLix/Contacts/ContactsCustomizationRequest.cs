using System;

namespace MellaLor.Utilities.ElvoLix.Contacts
{
    /// <summary>
    /// Asks for the contact roles, fields and custom fields configured below Path.
    /// </summary>
    [Serializable]
    public class ContactsCustomizationRequest
    {
        public string Path { get; set; }
    }
}
