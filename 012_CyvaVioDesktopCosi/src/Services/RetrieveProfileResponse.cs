using System.Runtime.Serialization;

namespace CyvaVio.DesktopCosi.Services
{
    /// <summary>
    /// The user's profile.
    /// </summary>
    [DataContract]
    class RetrieveProfileResponse
    {
        [DataMember]
        public ServiceStatus ServiceStatus { get; set; }

        [DataMember]
        public Profile Profile { get; set; }
    }
}
