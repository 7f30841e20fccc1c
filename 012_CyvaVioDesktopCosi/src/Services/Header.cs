/*
 * Contract header carrying the product identifier on each request.
 */
using System.Runtime.Serialization;

namespace CyvaVio.DesktopCosi.Services
{
    [DataContract]
    class Header
    {
        [DataMember]
        public string ProductIdentifier { get; set; }
    }
}
