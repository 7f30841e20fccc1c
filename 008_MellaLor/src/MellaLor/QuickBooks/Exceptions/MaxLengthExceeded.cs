/*
 * Reads a QuickBooks string-too-long error to report which field overflowed and its length limit.
 * The message is matched against QuickBooks field names, each mapped to a length and to a model
 * property name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MellaLor.QuickBooks.Models;
using MellaLor.QuickBooks.Extensions;
using QBFC13Lib;
using System.Diagnostics.CodeAnalysis;

namespace MellaLor.QuickBooks.Exceptions
{
    [ExcludeFromCodeCoverage]
    public class MaxLengthExceeded : QBException
    {
        /// <summary>
        /// Field name to maximum length; the same keys appear in qbToModel, so a key found here
        /// always has a model name there.
        /// </summary>
        private Dictionary<string, int> dLimits = new Dictionary<string, int>() { { "FirstName", 25 }, { "MiddleName", 5 }, { "LastName", 25 }, { "CompanyName", 41 }, { "Addr1", 41 }, { "Addr2", 41 }, { "Addr3", 41 }, { "City", 31 }, { "State", 21 }, { "PostalCode", 13 }, { "Country", 31 }, { "Phone", 253 }, { "Email", 256 }, { "Name", 41 } };
        private Dictionary<string, string> qbToModel = new Dictionary<string, string>()
        {
            { "FirstName", "FirstName" },
            { "MiddleName", "MiddleName" },
            { "LastName", "LastName" },
            { "CompanyName", "CompanyName" },
            { "Addr1", "AddressLine1" },
            { "Addr2", "AddressLine2" },
            { "Addr3", "AddressLine3" },
            { "City", "City" },
            { "State", "StateCode" },
            { "PostalCode", "Zip" },
            { "Country", "CountryCode" },
            { "Phone", "Phone" },
            { "Email", "Email" },
            { "Name", "Name" }
        };

        /// <summary>
        /// Returns the length of the first key contained anywhere in the message, or 0 when none
        /// is. Example: a message built with the string constructor from "City" returns 31.
        /// </summary>
        public int GetLimit
        {
            get
            {
                foreach (var limit in dLimits)
                {
                    if (ConflictErrorMessage.Contains(limit.Key)) { return limit.Value; }
                }
                return 0;
            }
        }

        public string GetField
        {
            get
            {
                // Splitting on double quotes isolates a quoted field name, so an exact match is
                // tried first. Example: text containing "Addr1" in quotes yields a segment Addr1,
                // returning AddressLine1. The substring scan below is the fallback, and an empty
                // string means no field was recognised.
                string[] open_split = { "\"" };
                string[] open_results = ConflictErrorMessage.Split(open_split, StringSplitOptions.None);
                foreach (var s in open_results)
                {
                    if (dLimits.ContainsKey(s)) { foreach (var limit in qbToModel) { if (limit.Key.Equals(s)) { return limit.Value; } } }
                }
                foreach (var limit in dLimits)
                {
                    if (ConflictErrorMessage.Contains(limit.Key)) { foreach (var kvp in qbToModel) { if (kvp.Key.Equals(limit.Key)) { return kvp.Value; } } }
                }
                return string.Empty;
            }
        }

        public MaxLengthExceeded(IResponse response)
            : base(response)
        {
        }

        /// <summary>
        /// Builds the exception without a QuickBooks response; the field name becomes the message,
        /// so GetField and GetLimit can still parse it.
        /// </summary>
        public MaxLengthExceeded(string field)
        {
            ConflictErrorCode = (int)ErrorCodes.StringTooLong;
            ConflictErrorMessage = field;
            ConflictErrorDetail = "Error";
        }
    }
}
