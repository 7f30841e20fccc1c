using System;

namespace MellaLor.Utilities.ElvoLix.Resources
{
    /// <summary>
    /// One translated text: Message is the text, Title its short form. IsFallback marks a text
    /// that did not come from the service.
    /// </summary>
    [Serializable]
    public class ResourceMessageItem
    {
        public string Key { get; set; }

        public string Message { get; set; }

        public string Title { get; set; }

        public bool IsFallback { get; set; }
    }
}
