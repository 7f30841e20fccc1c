using System.Collections.Generic;
using System.Runtime.Serialization;

namespace CyvaVio.DesktopCosi.Services
{
    /// <summary>
    /// The user's identity and registered products.
    /// </summary>
    [DataContract]
    class Profile
    {
        [DataMember]
        public string Identifier { get; set; }

        [DataMember]
        public string EmailAddress { get; set; }

        [DataMember]
        public List<RegisteredProduct> RegisteredProducts { get; set; }
    }
}
