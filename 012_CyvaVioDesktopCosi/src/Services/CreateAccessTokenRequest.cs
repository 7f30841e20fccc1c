using System.Runtime.Serialization;

namespace CyvaVio.DesktopCosi.Services
{
    /// <summary>
    /// Exchanges a sign-on token for a product access token.
    /// </summary>
    [DataContract]
    class CreateAccessTokenRequest
    {
        [DataMember]
        public Header Header { get; set; }

        [DataMember]
        public string ProductKey { get; set; }

        [DataMember]
        public string SignonToken { get; set; }

        [DataMember]
        public string APIKey { get; set; }

        [DataMember]
        public string APIKeyHash { get; set; }

        [DataMember]
        public string Nonce { get; set; }
    }
}
