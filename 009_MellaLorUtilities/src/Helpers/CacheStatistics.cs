/*
 * Struct laid out for interop: two 16-bit fields followed by a reserved array marshaled inline as
 * exactly 20 four-byte ints.
 */
using System.Runtime.InteropServices;

namespace MellaLor.Utilities.Helpers
{
    public struct CacheStatistics
    {
        private readonly short ProtocolType;
        private readonly short Length;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 20, ArraySubType = UnmanagedType.I4)]
        private readonly int[] Reserved;
    }
}
