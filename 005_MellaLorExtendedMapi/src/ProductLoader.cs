/*
 * COM-visible loader that hands out a single product connection shared by the whole process. The
 * connection is created on the first call and returned by every later call.
 */
using System;
using System.Runtime.InteropServices;
using MellaLor.ExtendedMapi;

namespace MellaLor.ExtendedMapi
{
    [Guid("A96D81F8-A70A-44EA-BEF0-76E06692CF38")]
    [ClassInterface(ClassInterfaceType.None)]
    [ComVisible(true)]
    [ProgId("MellaLor.ExtendedMapi.ProductLoader")]
    public class ProductLoader : IProductLoader
    {
        /// <summary>
        /// Static, so the lock and the cached connection are shared by all loader instances.
        /// </summary>
        private static object _locker = new object();
        private static IProductConnectionEx _product;

        /// <param name="productName">The name of the product.</param>
        /// <param name="storeEntryID">The entry ID of the store.</param>
        public IProductConnectionEx OpenProductEx(string productName, byte[] mapiUID, byte[] storeEntryID, byte[] recordKey, byte[] MDBProviderID, ulong storeSupportMask)
        {
            lock (_locker)
            {
                // Only the first call's arguments are used; later calls with another store or
                // product name still receive the first connection.
                if (_product == null)
                {
                    _product = new ProductConnection(productName, mapiUID, storeEntryID, recordKey, MDBProviderID, storeSupportMask);
                }
            }

            return _product;
        }
    }
}
