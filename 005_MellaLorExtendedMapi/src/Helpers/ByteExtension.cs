/*
 * Compares byte arrays such as entry ids in three ways: whole-array equality, prefix matching, and
 * equality of a slice at a given offset.
 */
namespace MellaLor.ExtendedMapi.Helpers
{
    public static class ByteExtension    {
        public static bool ArrayEquals(this byte[] entryId1,byte[] entryId2)
        {
            // A shared reference, including two nulls, counts as equal before the null check runs.
            if (entryId1 == entryId2)
            {
                return true;
            }
            if ((entryId1 == null) || (entryId2 == null))
            {
                return false;
            }
            if (entryId1.Length != entryId2.Length)
            {
                return false;
            }
            for (uint i = 0; i < entryId1.Length; i++)
            {
                if (entryId1[(int)i] != entryId2[(int)i])
                {
                    return false;
                }
            }
            return true;
        }
        public static bool ArrayStartsWith(this byte[] entryId1, byte[] entryId2)
        {
            if (entryId1 == entryId2)
            {
                return true;
            }
            if ((entryId1 == null) || (entryId2 == null))
            {
                return false;
            }
            // entryId2 is the prefix. For example, {1,2,3} starts with {1,2}, and an empty prefix
            // matches any non-null array.
            if (entryId1.Length < entryId2.Length)
            {
                return false;
            }
            for (uint i = 0; i < entryId2.Length; i++)
            {
                if (entryId1[(int)i] != entryId2[(int)i])
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// There are no null or bounds checks. The caller must keep offsetIntoData plus length
        /// within byteData, and length within compareTo, or indexing throws. A length of zero or
        /// less returns true. GlobalId calls this with offset 40 and the 12-byte leader.
        /// </summary>
        public static bool SubArrayEquals(this byte[] byteData, byte[] compareTo, uint offsetIntoData, int length)
        {
            var jOffset = offsetIntoData;
            for (uint i = 0; i < length; i++)
            {
                if (byteData[jOffset] != compareTo[i])
                {
                    return false;
                }
                jOffset++;
            }

            return true;
        }
    }
}
