using System;
using System.Collections.Generic;

namespace CyvaVio.DesktopCosi
{
    /// <summary>
    /// The products a view product can be, keyed by view product code.
    /// </summary>
    internal enum ProductFamily
    {
        DSKADC,
        FC,
        ORION
    }

    internal class TRProduct
    {
        public string DisplayName { get; set; }
    }

    internal static class TRProducts
    {
        private static readonly Dictionary<ProductFamily, string> DisplayNames = new Dictionary<ProductFamily, string>
        {
            { ProductFamily.DSKADC, "CyvaVio Desktop" },
            { ProductFamily.FC, "CyvaVio Firm Central" },
            { ProductFamily.ORION, "CyvaVio Orion" }
        };

        /// <summary>
        /// Throws ArgumentException when the view product is not a member of ProductFamily.
        /// </summary>
        public static IDictionary<string, TRProduct> GetProducts(string viewProduct)
        {
            var family = (ProductFamily)Enum.Parse(typeof(ProductFamily), viewProduct, true);
            return new Dictionary<string, TRProduct> { { viewProduct, new TRProduct { DisplayName = DisplayNames[family] } } };
        }
    }
}
