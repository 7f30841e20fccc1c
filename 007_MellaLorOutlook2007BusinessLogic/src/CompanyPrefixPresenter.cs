using System;

namespace MellaLor.Outlook2007.BusinessLogic
{
    public static class CompanyPrefixPresenter
    {
        private const string CompanyPrefix = "Contoso Legal ";
        private static readonly int CompanyPrefixLength = CompanyPrefix.Length;

        /// <summary>
        /// Identifies if this candidate string must be prepared for removal of the company prefix.
        /// </summary>
        /// <returns>true for this string needing preparation, false for it being on a standard format</returns>
        public static bool UsesCompanyPrefix (string candidateString)
        {
            // The match is case-sensitive and needs the trailing space, so "Contoso Legal" alone
            // returns false.
            return candidateString.StartsWith(CompanyPrefix);
        }

        public static string RemoveCompanyPrefix(string originalString)
        {
            string returnString = originalString;

            if (returnString.StartsWith(CompanyPrefix))
            {
                // Keeps everything after the prefix, then trims, so "Contoso Legal  X" becomes
                // "X".
                returnString = returnString.Substring(CompanyPrefixLength, originalString.Length - CompanyPrefixLength);
                returnString = returnString.Trim();
            }

            return returnString;
        }

        public static string AddCompanyPrefix(string originalString)
        {
            string returnString = originalString;

            if (!returnString.StartsWith(CompanyPrefix))
            {
                returnString = CompanyPrefix + returnString;
                // Trim removes trailing spaces, so an empty input gives the prefix without its
                // trailing space.
                returnString = returnString.Trim();
            }

            return returnString;
        }
    }
}
