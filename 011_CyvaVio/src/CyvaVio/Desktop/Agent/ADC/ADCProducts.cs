/*
 * Keeps one shared registry of Product objects keyed by their ID. Add replaces any entry with the
 * same ID, and Get throws KeyNotFoundException for an unknown code.
 */
using System.Collections.Generic;

using MellaLor.Utilities.Services;

namespace CyvaVio.Desktop.Agent.ADC
{
    internal static class ADCProducts
    {
        private static readonly Dictionary<string, Product> _dictionary = new Dictionary<string, Product>();

        public static Product Get(string productCode)
        {
            return _dictionary[productCode];
        }
        public static void Add(Product product)
        {
            _dictionary[product.ID] = product;
        }
    }
}
