using System.Runtime.Serialization;

namespace CyvaVio.DesktopCosi.Services
{
    /// <summary>
    /// 0 is success; any other code is an error.
    /// </summary>
    [DataContract]
    class ServiceStatus
    {
        [DataMember]
        public int StatusCode { get; set; }

        [DataMember]
        public string StatusDescription { get; set; }
    }
}
