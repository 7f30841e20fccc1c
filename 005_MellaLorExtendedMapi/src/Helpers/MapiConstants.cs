using System;
using System.Collections.Generic;
using System.Linq;

namespace MellaLor.ExtendedMapi.Helpers
{
    /// <summary>Property-set GUIDs of the named properties (PersistentNamedPropertyManager).</summary>
    public static class StringSetIDs
    {
        public static readonly Guid PSETID_Common = new Guid("00062008-0000-0000-C000-000000000046");
        public static readonly Guid PSETID_Appointment = new Guid("00062002-0000-0000-C000-000000000046");
        public static readonly Guid PSETID_Meeting = new Guid("6ED8DA90-450B-101B-98DA-00AA003F1305");
        public static readonly Guid PSETID_Address = new Guid("00062004-0000-0000-C000-000000000046");
        public static readonly Guid PS_PUBLIC_STRINGS = new Guid("00020329-0000-0000-C000-000000000046");
        /// <summary>The product's own property set.</summary>
        public static readonly Guid PSETID_PA_DESKTOP = new Guid("5E1D0C6A-3C7B-4F4E-9B1D-2A6F0C8E7D41");
    }

    /// <summary>
    /// MAPI access bits of PR_ACCESS (MAPI_ACCESS_*); ACCESS_MODIFY is also the read-write value of
    /// PR_ACCESS_LEVEL.
    /// </summary>
    public static class OutlookConstants
    {
        public const int ACCESS_MODIFY = 0x00000001;
        public const int ACCESS_READ = 0x00000002;
        public const int ACCESS_DELETE = 0x00000004;
        public const int ACCESS_CREATE_CONTENTS = 0x00000010;
    }

    /// <summary>MAPI property types (the low 16 bits of a tag).</summary>
    public static class MapiDefinitions
    {
        public const uint PT_I2 = 0x0002;
        public const uint PT_LONG = 0x0003;
        public const uint PT_R4 = 0x0004;
        public const uint PT_DOUBLE = 0x0005;
        public const uint PT_BOOLEAN = 0x000B;
        public const uint PT_SYSTIME = 0x0040;
        public const uint PT_BINARY = 0x0102;
    }

    /// <summary>Compares byte arrays (entry IDs, blobs) by content.</summary>
    public class ByteArrayComparer : IEqualityComparer<byte[]>
    {
        public bool Equals(byte[] x, byte[] y)
        {
            if (ReferenceEquals(x, y))
                return true;
            if (x == null || y == null)
                return false;
            return x.SequenceEqual(y);
        }

        public int GetHashCode(byte[] obj)
        {
            if (obj == null)
                return 0;
            unchecked
            {
                int hash = 17;
                foreach (var b in obj)
                    hash = hash * 31 + b;
                return hash;
            }
        }
    }

    /// <summary>Hands the reminder folder the caches of the calendar folders attached at the time.</summary>
    public delegate IEnumerable<Cache> GetCache();
}
