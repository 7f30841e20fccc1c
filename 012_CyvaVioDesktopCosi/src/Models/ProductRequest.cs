using System.ComponentModel.DataAnnotations;

namespace CyvaVio.DesktopCosi.Models
{
    /// <summary>
    /// Class representing a product request.
    /// </summary>
    public class ProductRequest
    {
        /// <summary>
        /// The product code.
        /// </summary>
        public string ProductCode { get; set; }

        /// <summary>
        /// The api key (a base 64 encoded string of the secret key).
        /// </summary>
        public string ApiKey { get; set; }

        /// <summary>
        /// The api key secret.
        /// </summary>
        public string ApiKeySecret { get; set; }
    }
}
