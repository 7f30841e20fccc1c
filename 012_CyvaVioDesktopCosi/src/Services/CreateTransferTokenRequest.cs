using System.Runtime.Serialization;

namespace CyvaVio.DesktopCosi.Services
{
    /// <summary>
    /// Creates a transfer token from an access token.
    /// </summary>
    [DataContract]
    class CreateTransferTokenRequest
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
        public string ForcedRegistrationKey { get; set; }
    }
}
