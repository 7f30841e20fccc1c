using System.Runtime.Serialization;

namespace CyvaVio.DesktopCosi.Services
{
    /// <summary>
    /// Creates a sign-on token for a target product from a transfer token.
    /// </summary>
    [DataContract]
    class CreateSignonTokenRequest
    {
        [DataMember]
        public Credentials Credentials { get; set; }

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
        public string TargetProductCode { get; set; }

        [DataMember]
        public string RegistrationKey { get; set; }
    }
}
