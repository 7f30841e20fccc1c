using System;

namespace MellaLor.Utilities.ElvoLix.Contacts
{
    /// <summary>
    /// Uploads the vCard file Source to the resource path Destination. The agent fills
    /// ResponseData with the service's answer.
    /// </summary>
    [Serializable]
    public class ContactSendRequest
    {
        public string Source { get; set; }

        public string Destination { get; set; }

        /// <summary>
        /// Path segment appended to an external-mail destination.
        /// </summary>
        public string HintUrl { get; set; }

        /// <summary>
        /// Asks the service to skip its optional duplicate check.
        /// </summary>
        public bool OverrideOptionalDuplicateCheck { get; set; }

        public string ResponseData { get; set; }
    }
}
