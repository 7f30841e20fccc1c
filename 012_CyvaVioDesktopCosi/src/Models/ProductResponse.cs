/*
 * Plain data holder with five settable string properties and no logic or validation.
 */
namespace CyvaVio.DesktopCosi.Models
{
    public class ProductResponse
    {
        // Product Code 
        public string ProductCode { get; set; } 
        public string RegistrationKey { get; set; } 
        public string SignonToken { get; set; } 
        public string PrismGuid { get; set; } 
        public string PrismGuidKey { get; set; } 
    }
}
