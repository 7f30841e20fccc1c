using System.Collections.Generic;
using System.Runtime.Serialization;

namespace CyvaVio.DesktopCosi.Services
{
    /// <summary>
    /// A registration key and its properties.
    /// </summary>
    [DataContract]
    class RegKey
    {
        [DataMember]
        public string RegistrationKey { get; set; }

        [DataMember]
        public List<Properties> Properties { get; set; }
    }
}
