using System.Runtime.Serialization;

namespace CyvaVio.DesktopCosi.Services
{
    /// <summary>
    /// Reads the user's profile with a transfer token.
    /// </summary>
    [DataContract]
    class RetrieveProfileRequest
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
    }
}
