using System.Runtime.Serialization;

namespace CyvaVio.DesktopCosi.Services
{
    /// <summary>
    /// A product the user is registered for.
    /// </summary>
    [DataContract]
    class Product
    {
        [DataMember]
        public string Code { get; set; }
    }
}
