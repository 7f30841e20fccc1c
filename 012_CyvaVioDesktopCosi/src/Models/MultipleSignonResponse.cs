using System.Collections.Generic;

namespace CyvaVio.DesktopCosi.Models
{
    public class MultipleSignonResponse
    {
        public string ProfileIdentifier { get; set; }
        public List<ProductResponse> Products { get; set; }
    }
}
