using System.Runtime.Serialization;

namespace CyvaVio.DesktopCosi.Services
{
    /// <summary>
    /// The token a request acts with.
    /// </summary>
    [DataContract]
    class Credentials
    {
        [DataMember]
        public string AccessToken { get; set; }

        [DataMember]
        public string TransferToken { get; set; }

        [DataMember]
        public string ProductKey { get; set; }
    }
}
