using System.Runtime.Serialization;

namespace CyvaVio.DesktopCosi.Services
{
    /// <summary>
    /// Checks that an access token is still valid.
    /// </summary>
    [DataContract]
    class AuthenticateAccessTokenRequest
    {
        [DataMember]
        public string AccessToken { get; set; }

        [DataMember]
        public Header Header { get; set; }

        [DataMember]
        public string ProductKey { get; set; }

        [DataMember]
        public string APIKey { get; set; }

        [DataMember]
        public string APIKeyHash { get; set; }

        [DataMember]
        public string Nonce { get; set; }

        [DataMember]
        public bool IncludeRegisteredProducts { get; set; }

        [DataMember]
        public bool IncludeProfile { get; set; }
    }
}
