namespace MellaLor.Utilities
{
    public class Constants
    {
        public const string PRACTICE_SUITE = "PracticeSuite";
        public const string COMPANY_NAME = "Minerex Calleria";

        /// <summary>
        /// Amount of time to wait for PA Monitor WCF service calls.
        /// </summary>
        public const int ServiceTimeoutInMinutes = 2;
        /// <summary>
        /// Milliseconds: 2 minutes × 60000 gives 120000.
        /// </summary>
        public const int ServiceTimeout = (ServiceTimeoutInMinutes * 60000);

        /// <summary>
        /// The Local\ prefix scopes the named event to the current session.
        /// </summary>
        public const string OutlookAddinRunningEventName = @"Local\MellaLor.Outlook2007";
    }
}
