using System.Collections.Generic;
using System.Runtime.Serialization;

namespace CyvaVio.DesktopCosi.Services
{
    /// <summary>
    /// The products the access token is registered for, and the user's profile.
    /// </summary>
    [DataContract]
    class AuthenticateResponse
    {
        [DataMember]
        public ServiceStatus ServiceStatus { get; set; }

        [DataMember]
        public List<Product> Products { get; set; }

        [DataMember]
        public Profile Profile { get; set; }
    }
}
