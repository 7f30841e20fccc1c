using System.Runtime.Serialization;

namespace CyvaVio.DesktopCosi.Services
{
    /// <summary>
    /// The transfer token created.
    /// </summary>
    [DataContract]
    class CreateTransferTokenResponse
    {
        [DataMember]
        public ServiceStatus ServiceStatus { get; set; }

        [DataMember]
        public string Token { get; set; }
    }
}
