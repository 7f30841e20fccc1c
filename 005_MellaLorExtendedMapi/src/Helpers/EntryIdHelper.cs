using System;
using System.Linq;

namespace MellaLor.ExtendedMapi.Helpers
{
    /// <summary>
    /// Builds entry ids for Outlook 2007, 2010 and new 1.x version (TEMP Entries).
    /// !!! Note:, from Outlook 2013, only the 1.x version is available by default, Outlook 2010 and before also support a new 2.x version.
    /// </summary>
    public class EntryIdHelper
    {

        /// <summary>
        /// Builds a new Outlook EntryID in 1.x version.
        /// </summary>
        /// <param name="providerUid">Provider UID.</param>
        /// <param name="specialFolderType">Special folder type.</param>
        /// <param name="uid">Item UID.</param>
        /// <param name="isTemporary">if its a TEMP entry set this to TRUE.</param>
        /// <param name="version">Default is 1, but this version can be used to generate both 1.x and also 2.x versions. The 2.x version is only supported in 2007 and 2010 and it offers special uids with extra information.</param>
        /// <returns></returns>
        public static byte[] BuildEntryId(byte[] providerUid, SpecialFolderType? specialFolderType, byte[] uid, bool isTemporary = false, int version = 1)
        {
            // A null uid gives a 32-byte id with a zero uid length.
            int cbUid = 0;
            if (uid != null)
                cbUid = uid.Length;

            int headerSize = 32;
            int offset32 = headerSize + cbUid;

            // Layout: byte 0 flags, bytes 4 to 19 provider UID, 20 to 23 version, 24 to 27 folder
            // type, 28 to 31 uid length, then the uid from byte 32.
            byte[] entryId = Enumerable.Repeat((byte)0, offset32).ToArray();

            // 0xFF in the first byte marks a temporary entry; otherwise it stays zero.
            if (isTemporary)
                entryId[0] = 0xFF;

            // Exactly 16 bytes are copied, so providerUid must hold at least 16.
            Array.Copy(providerUid, 0, entryId, 4, 16);

            // Version and uid length are written in host byte order, while the folder type below
            // is written big-endian; readers must use the same orders.
            byte[] bVer = BitConverter.GetBytes(version);
            Array.Copy(bVer, 0, entryId, 20, 4);

            if (specialFolderType.HasValue)
            {
                byte[] bSpecialFolderType = BitConverter.GetBytes((int)specialFolderType.Value);
                if (BitConverter.IsLittleEndian)
                    Array.Reverse(bSpecialFolderType);

                Array.Copy(bSpecialFolderType, 0, entryId, 24, 4);
            }

            byte[] bUidLength = BitConverter.GetBytes(cbUid);
            Array.Copy(bUidLength, 0, entryId, 28, 4);

            if (uid != null)
                Array.Copy(uid, 0, entryId, 32, cbUid);


            return entryId;
        }


        /// <summary>
        /// Builds a new Outlook EntryID in 2.x version.
        /// </summary>
        /// <param name="providerUid">Provider UID.</param>
        /// <param name="specialFolderType">Special folder type.</param>
        /// <param name="uid">Item UID.</param>
        /// <param name="extraInformation">The extra information.</param>
        /// <param name="isTemporary">if its a TEMP entry set this to TRUE.</param>
        /// <returns></returns>
        public static byte[] BuildEntryId_V2(byte[] providerUid, SpecialFolderType? specialFolderType, byte[] uid, byte[] extraInformation, bool isTemporary = false)
        {
            // Version 2 is the version-1 layout with the extra bytes appended after the uid.
            byte[] entryId = BuildEntryId(providerUid, specialFolderType, uid, isTemporary, 2);

            byte[] newEntryId = new byte[entryId.Length + extraInformation.Length];

            Array.Copy(entryId, newEntryId, entryId.Length);
            Array.Copy(extraInformation, 0, newEntryId, entryId.Length, extraInformation.Length);

            return newEntryId;
        }


        /// <summary>
        /// Gets the EntryID version.
        /// </summary>
        /// <param name="entryId">The entry id.</param>
        /// <returns></returns>
        public static int GetVersion(byte[] entryId)
        {
            byte[] vByte = SubArray(entryId, 20, 4);
            int version = BitConverter.ToInt32(vByte, 0);

            return version;
        }

        /// <summary>
        /// Gets the EntryID type
        /// </summary>
        /// <param name="entryId">The entry id.</param>
        /// <returns></returns>
        public static int GetIdType(byte[] entryId)
        {
            int idType = 0;
            if (entryId.Any())
            {
                byte[] typeBytes = SubArray(entryId, 24, 4);
                // Reversed to undo the big-endian write of the folder type.
                if (BitConverter.IsLittleEndian)
                    Array.Reverse(typeBytes);
                // An empty array gives 0.
                idType = BitConverter.ToInt32(typeBytes, 0);
            }

            return idType;
        }

        /// <summary>
        /// Gets the EntryID uid.
        /// </summary>
        /// <param name="entryId">The entry id.</param>
        /// <returns></returns>
        public static string GetUid(byte[] entryId)
        {
            string tempUid = String.Empty;

            if (entryId.Any())
            {
                byte[] uidLengthBuff = SubArray(entryId, 28, 4);
                int cbUid = BitConverter.ToInt32(uidLengthBuff, 0);
                // Assumes the uid bytes are UTF-8; a length beyond the array throws.
                tempUid = System.Text.Encoding.UTF8.GetString(entryId, 32, cbUid);
            }
            return tempUid;
        }


        /// <summary>
        /// Gets the EntryID extra information.
        /// </summary>
        /// <param name="entryId">The entry id.</param>
        /// <returns></returns>
        public static string GetExtraInformation(byte[] entryId)
        {
            string extraInfo = String.Empty;

            if (entryId.Any())
            {
                int version = GetVersion(entryId);

                if (version == 2)
                {
                    string tempUid = GetUid(entryId);

                    // Uses the decoded character count as the byte count, which matches only while
                    // the uid is single-byte UTF-8; for example a 10-character ASCII uid puts the
                    // extra data at byte 42.
                    int cbUid = tempUid.Length;

                    int headerSize = 32;
                    int offsetUid = headerSize + cbUid;
                    int extraInfoLen = entryId.Length - offsetUid;

                    extraInfo = System.Text.Encoding.UTF8.GetString(entryId, offsetUid, extraInfoLen);
                }
            }

            return extraInfo;
        }
        /// <summary>
        /// Gets a portion of an array.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="data">The data.</param>
        /// <param name="index">The index.</param>
        /// <param name="length">The length.</param>
        /// <returns></returns>
        private static T[] SubArray<T>(T[] data, int index, int length)
        {
            T[] result = new T[length];
            Array.Copy(data, index, result, 0, length);
            return result;
        }
    }
}
