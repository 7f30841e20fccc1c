using System.Collections.Generic;

namespace MellaLor.Utilities.Jabber.Messages
{
    /// <summary>
    /// Asks the UI display authority (the tray) for sign-on tokens of every product in
    /// ProductSignonList. Travels as a payload in the uidisplay namespace.
    /// </summary>
    public class MultiSignonRequest
    {
        public string EncryptionSchemeVersion { get; set; }
        public string GenericProduct { get; set; }
        public string ProductKey { get; set; }
        public List<string> ProductSignonList { get; set; }
        public string ViewProduct { get; set; }
    }
}
