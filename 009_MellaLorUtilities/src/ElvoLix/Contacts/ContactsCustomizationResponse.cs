/*
 * Carries the result of a contacts customization query: role names for person and business
 * contacts, display settings for standard fields, custom field definitions and a failure message.
 * The parameterless constructor starts every list empty and the message as an empty string, while
 * the message constructor sets only FailureMessage and leaves the lists null.
 */
using System.Collections.Generic;

namespace MellaLor.Utilities.ElvoLix.Contacts
{
    public class ContactsCustomizationResponse
    {
        public ContactsCustomizationResponse()
        {
            PersonContactRoles = new List<string>();
            BusinessContactRoles = new List<string>();
            FieldOptions = new List<Field>();
            CustomFields = new List<CustomField>();
            FailureMessage = "";
        }

        public List<string> PersonContactRoles { get; set; }
        public List<string> BusinessContactRoles { get; set; }

        public List<Field> FieldOptions { get; set; }

        public List<CustomField> CustomFields { get; set; }

        public string FailureMessage { get; set; }

        /// <summary>
        /// True when FailureMessage holds any non-whitespace text, so a response built with the
        /// parameterless constructor reads false.
        /// </summary>
        public bool ContactsCustomization
        {
            get {
                return !string.IsNullOrWhiteSpace(FailureMessage);
            }
        }

        public ContactsCustomizationResponse(string failureMessage)
        {
            FailureMessage = failureMessage;
        }
        
        public class Field
        {
            public Field()
            {
                Name = "";
            }
            public string Name { get; set; }
            public bool Displayed { get; set; }
        }
        
        public class CustomField
        {
            public CustomField()
            {
                FieldName = "";
                DisplayName = "";
                FieldType = "";
                ListValues = new List<string>();
                Required = false;
                IsActive = false;
                // A new custom field starts with empty text and empty lists, not required and not
                // active.
                Discriminators = new List<string>();
            }
            public string FieldName { get; set; }
            public string DisplayName { get; set; }

            public string FieldType { get; set; }

            public List<string> ListValues { get; set; }

            public bool Required { get; set; }

            public bool IsActive { get; set; }

            public List<string> Discriminators { get; set; }
        }

    }
}
