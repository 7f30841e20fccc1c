/*
 * Turns QuickBooks SDK response statuses and failed web calls into exceptions. QBException copies
 * the status code, message and severity from an IResponse. InvalidCharacter then searches that
 * message text with three lookup tables to pull out a field name, a character label and a numeric
 * limit. ADCAdminException can only be built through its static factories, one of which maps the
 * HTTP status of a WebServiceCallResponse to a fixed user-facing message.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Net;
using QBFC13Lib;

namespace MellaLor.QuickBooks.Exceptions
{
    [ExcludeFromCodeCoverage]
    public class QBException : Exception
    {
        public int ConflictErrorCode { get; set; }
        public string ConflictErrorElement { get; set; }
        public string ConflictErrorMessage { get; set; }
        public string ConflictErrorDetail { get; set; }

        public QBException(IResponse response)
        {
            this.ConflictErrorCode = response.StatusCode;
            this.ConflictErrorMessage = response.StatusMessage;
            // Severity is stored in ConflictErrorDetail; this constructor does not fill
            // ConflictErrorElement.
            this.ConflictErrorDetail = response.StatusSeverity;
        }

        public QBException() : base() { }
    }

    [ExcludeFromCodeCoverage]
    public class InvalidCharacter : QBException
    {
        public enum CharType { Colon, Tab, Unknown };

        /// <summary>
        /// GetCharDisplayName matches these keys case-sensitively against the raw message.
        /// </summary>
        private Dictionary<string, CharType> dInvalidChars = new Dictionary<string,CharType>()
        {
             {"colon", CharType.Colon},
             {"tab", CharType.Tab},
             {"default", CharType.Unknown}
        };

        /// <summary>
        /// Spaced and unspaced spellings map to the same field name, because GetField matches them
        /// against the lowercased message.
        /// </summary>
        private Dictionary<string, string> dFieldNames = new Dictionary<string, string>()
        {
             {"customer name", "Name"},
             {"customername", "Name"},
             {"firstname", "FirstName"},
             {"first name", "FirstName"},
             {"middlename", "MiddleName"},
             {"middle name", "MiddleName"},
             {"lastname", "LastName"},
             {"last name", "LastName"},
             {"companyname", "CompanyName"},
             {"company name", "CompanyName"}
        };

        /// <summary>
        /// Keys are matched case-sensitively inside the message. "Name" is a substring of the other
        /// keys, so a message containing "CompanyName" matches only "Name" and yields 41.
        /// </summary>
        private Dictionary<string, int> dLimits = new Dictionary<string, int>()
        {
             {"FirstName", 25},
             {"MiddleName", 5},
             {"LastName", 25},
             {"Name", 41}
        };

        public InvalidCharacter(IResponse response) : base(response) { }

        public string GetField
        {
            get
            {
                // Returns the value of the first key, in the dictionary's enumeration order, that
                // appears in the lowercased message. For "Invalid First Name" the lowercased text
                // contains "first name", so the result is "FirstName". Returns an empty string
                // when no phrase appears.
                foreach (KeyValuePair<string, string> d in dFieldNames)
                {
                    if (ConflictErrorMessage.ToLower().Contains(d.Key))
                        return d.Value;
                }
                return string.Empty;
            }
        }

        public string GetCharDisplayName
        {
            get
            {
                // Returns the matched key itself, for example "tab", not its CharType. Matching is
                // case-sensitive, so "Colon" in the message does not match "colon".
                foreach(KeyValuePair<string,CharType> d in dInvalidChars)
                {
                    if(ConflictErrorMessage.Contains(d.Key))
                        return d.Key;
                }
                return string.Empty;
            }
        }

        public int GetLimit
        {
            get
            {
                // A result of 0 means no key was found in the message.
                foreach (KeyValuePair<string, int> d in dLimits)
                {
                    if (ConflictErrorMessage.Contains(d.Key))
                        return d.Value;
                }
                return 0;
            }
        }
    }

    public class ADCAdminException : Exception
    {
        /// <summary>
        /// Because the constructor is private, the two static factories are the only way to create
        /// an instance.
        /// </summary>
        private ADCAdminException(string message) : base(message) { }

        public static ADCAdminException CreateException(string message)
        {
            return new ADCAdminException(message);
        }

        public static ADCAdminException WebToADCException(WebServiceCallResponse response)
        {
            string message;

            // Only the HTTP status is checked. 401 and 403 each get a specific message; every
            // other code, including success codes, falls back to the generic one.
            if (response.StatusCode == HttpStatusCode.Unauthorized)
            {
                message = "Your Session has timed out.\nPress Sync Now to reestablish your session and continue.";
            }
            else if (response.StatusCode == HttpStatusCode.Forbidden)
            {
                message = "You currently do not have access to the Firm Central Quick Books syncing feature.";
            }
            else
            {
                message = "Unable to communicate with Firm Central.\nSync with Quick Books will be aborted.";
            }

            return new ADCAdminException(message);
        }
    }
}
