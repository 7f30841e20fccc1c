using System;
using System.Collections.Generic;

namespace MellaLor.Utilities.ElvoLix.Signon
{
    /// <summary>
    /// The sign-on of one registration of a product: its sign-on token and the GUID property
    /// (PrismGuidKey / PrismGuid) of the registration.
    /// </summary>
    [Serializable]
    public class Signon
    {
        public string GenericProduct { get; set; }

        public string RegistrationKey { get; set; }

        public string SignonToken { get; set; }

        public string PrismGuid { get; set; }

        public string PrismGuidKey { get; set; }
    }

    /// <summary>
    /// The sign-ons of the signed-on user, one per registration.
    /// </summary>
    [Serializable]
    public class SignonList : List<Signon>
    {
    }
}
