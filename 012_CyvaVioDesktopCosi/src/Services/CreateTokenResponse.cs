using System.Runtime.Serialization;

namespace CyvaVio.DesktopCosi.Services
{
    /// <summary>
    /// The access or sign-on token created.
    /// </summary>
    [DataContract]
    class CreateTokenResponse
    {
        [DataMember]
        public ServiceStatus ServiceStatus { get; set; }

        [DataMember]
        public string Token { get; set; }
    }
}
