using System.Collections.Generic;
using System.Runtime.Serialization;

namespace CyvaVio.DesktopCosi.Services
{
    /// <summary>
    /// The registration keys of one product.
    /// </summary>
    [DataContract]
    class RegisteredProduct
    {
        [DataMember]
        public string ProductCode { get; set; }

        [DataMember]
        public List<RegKey> RegistrationKeys { get; set; }
    }
}
