using System.Collections.Generic;

namespace CyvaVio.DesktopCosi.Models
{
    /// <summary>
    /// Asks for one sign-on token per registration key of each product in ProductSignonList.
    /// </summary>
    public class MultipleSignonRequest
    {
        public string EncryptionSchemeVersion { get; set; }
        public ProductRequest GenericProduct { get; set; }
        public string ProductKey { get; set; }
        public string ViewProduct { get; set; }
        public IEnumerable<string> ProductSignonList { get; set; }
        public string ReturnURL { get; set; }
        public bool DisplaySignOnPage { get; set; }
        public string UniqueProductKey { get; set; }
    }
}
