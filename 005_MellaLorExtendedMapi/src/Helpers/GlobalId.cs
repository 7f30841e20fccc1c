/*
 * Builds and reads global object ids as byte arrays. A hex string that starts with the known
 * 16-byte header is parsed into its fields and reassembled. Any other string is wrapped as text in
 * a third-party layout. ExportToString reverses either form back to a string. Every id also keeps
 * a cleaned copy with bytes 16 to 19 set to zero.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace MellaLor.ExtendedMapi.Helpers
{
    class GlobalId
    {
        private static readonly byte[] GlobalIDHeader = new byte[] { 0x04, 0x00, 0x00, 0x00, 0x82, 0x00, 0xE0, 0x00, 0x74, 0xC5, 0xB7, 0x10, 0x1A, 0x82, 0xE0, 0x08 };
        private static readonly byte[] ThirdPartyLeader = new byte[] { 0x76, 0x43, 0x61, 0x6c, 0x2d, 0x55, 0x69, 0x64, 0x01, 0x00, 0x00, 0x00 };
        private static readonly byte[] FourByteNull = new byte[] { 0, 0, 0, 0 };
        private static readonly byte[] EightByteNull = new byte[] { 0, 0, 0, 0, 0, 0, 0, 0 };
        /// <summary>
        /// A copy of _id with bytes 16 to 19 zeroed; the constructors always set it together with
        /// _id.
        /// </summary>
        private byte[] _cleanId;
        private byte[] _id;

        /// <summary>
        /// Parse errors are caught and swallowed. If the header was not read or does not match, the
        /// whole input string is treated as third-party text instead.
        /// </summary>
        internal GlobalId(String idData)
        {
            byte[] header, instanceDate, creationTime, reserved, dataSizeBytes, Data;
            var dataSize = 0;
            byte[] ByteData = null;

            header = instanceDate = creationTime = reserved = dataSizeBytes = Data = null;
            //PR_GLOBALOBJECTID (OutlookID)
            try
            {
                // Offsets are in hex characters, two per byte: character 32 is byte 16, so instanceDate
                // is bytes 16-19 and creationTime bytes 20-27.
                header = BinStringToBytes(idData, 0, 16);
                instanceDate = BinStringToBytes(idData, 32, 4);
                creationTime = BinStringToBytes(idData, 40, 8);
                reserved = BinStringToBytes(idData, 56, 8);
                dataSizeBytes = BinStringToBytes(idData, 72, 4);
                // BitConverter reads the four size bytes in the host's byte order.
                dataSize = BitConverter.ToInt32(dataSizeBytes, 0);
                // Data starts at character 80 (byte 40), e.g. dataSize 16 reads characters 80 to 111.
                ByteData = Enumerable.Range(0,dataSize).Aggregate(new List<byte>(), (bytes, index) =>
                {
                    bytes.Add(Convert.ToByte(idData.Substring((40 * 2) + (index * 2), 2), 16));
                    return bytes;
                }).ToArray();
            }
            catch { }

            if (header != null && Enumerable.SequenceEqual(header, GlobalIDHeader))
            {
                // header, instanceDate, creationTime, reserved and dataSizeBytes add up to 40 bytes, so the data
                // always begins at byte 40.
                _id = Combine(header, instanceDate, creationTime, reserved, dataSizeBytes, ByteData);
            }
            else
            {
                // The raw input string, not its hex decoding, becomes the payload of the
                // third-party layout.
                _id = CreateIDFromThirdParty(idData);
            }

            _cleanId = Clean(_id);
        }

        /// <summary>
        /// A null property yields empty arrays for both ids; any identifier other than the two
        /// global object id properties throws FormatException.
        /// </summary>
        internal GlobalId(Property idProp)
        {
            if (idProp == null)
            {
                _id = new byte[0];
                _cleanId = new byte[0];

                return;
            }

            if (idProp.Identifier == PropertyIDs.PR_GLOBALOBJECTID || idProp.Identifier == PropertyIDs.PR_CLEANGLOBALOBJECTID)
            {
                _id = idProp.Value as byte[];
                _cleanId = Clean(_id);
            }
            else
                throw new FormatException();
        }

        internal String ExportToString()
        {
            if (_id.Length <= 0)
            {
                return "";
            }
            // The third-party form is recognised by the 12-byte leader at offset 40. The length at
            // offset 36 counts the leader, so a payload of "abc" has length 15 and 3 bytes are
            // decoded from offset 52.
            if (ByteExtension.SubArrayEquals(_id, ThirdPartyLeader, 40, ThirdPartyLeader.Length))
            {
                var len = BitConverter.ToInt32(_id, 36);
                var _iid = new byte[len - 12];
                Buffer.BlockCopy(_id, 52, _iid, 0, len - 12);
                return Encoding.UTF8.GetString(_iid);
            }

            // PR_GLOBALOBJECTID
            int numberOfBytes;
            string xID, yID;

            // For the header form, the first 40 bytes and then the data bytes are written as
            // uppercase hex without dashes, which reproduces the constructor's hex input in
            // uppercase.
            numberOfBytes = BitConverter.ToInt32(_id, 36);

            var data = new byte[numberOfBytes];

            xID = BitConverter.ToString(_id, 0, 40);
            Buffer.BlockCopy(_id, 40, data, 0, numberOfBytes);
            yID = BitConverter.ToString(data, 0, numberOfBytes);
            return (xID + yID).Replace("-", "").ToUpper();
        }

        internal byte[] ID
        {
            get
            {
                return _id;
            }
        }

        internal byte[] CleanID
        {
            get
            {
                return _cleanId;
            }
        }

        /// <summary>
        /// Zeroes the four bytes parsed as instanceDate in a copy, leaving the original unchanged.
        /// A non-empty id shorter than 20 bytes makes BlockCopy throw.
        /// </summary>
        private byte[] Clean(byte[] id)
        {
            var cleanID = id.Clone() as byte[];

            if (cleanID.Length <= 0)
            {
                return cleanID;
            }

            Buffer.BlockCopy(FourByteNull, 0, cleanID, 16, FourByteNull.Length);
            return cleanID;
        }

        /// <summary>
        /// Offset counts hex characters and length counts bytes. For example, offset 72 with length
        /// 4 needs at least 80 characters. A zero length, an odd offset or a string that is too
        /// short throws ArgumentException, which the string constructor catches.
        /// </summary>
        private byte[] BinStringToBytes(String binString, int offset, int length)
        {
            if (length == 0)
            {
                throw new ArgumentException();
            }
            if (offset % 2 != 0)
            {
                throw new ArgumentException();
            }
            if (binString.Length < offset + (length * 2))
            {
                throw new ArgumentException();
            }

            var byteData = new byte[length];
            var idx = offset;
            for (int i = 0; i < length; i++)
            {
                byteData[i] = Convert.ToByte(binString.Substring(idx, 2), 16);
                idx += 2;
            }

            return byteData;
        }

        /// <summary>
        /// Layout: the header, then 4 and 8 and 8 zero bytes, then a 4-byte size, the 12-byte
        /// leader and the UTF-8 text. A 10-byte text gives a 62-byte id whose size field is 22.
        /// </summary>
        private byte[] CreateIDFromThirdParty(string data)
        {
            var datalen = System.Text.Encoding.UTF8.GetByteCount(data);
            var size = 40 + datalen + 12;

            var thirdPartyId = new byte[size];

            Buffer.BlockCopy(GlobalIDHeader, 0, thirdPartyId, 0, GlobalIDHeader.Length);
            Buffer.BlockCopy(FourByteNull, 0, thirdPartyId, 16, FourByteNull.Length);
            Buffer.BlockCopy(EightByteNull, 0, thirdPartyId, 20, EightByteNull.Length);
            Buffer.BlockCopy(EightByteNull, 0, thirdPartyId, 28, EightByteNull.Length);
            Buffer.BlockCopy(BitConverter.GetBytes(datalen + 12), 0, thirdPartyId, 36, 4);
            Buffer.BlockCopy(ThirdPartyLeader, 0, thirdPartyId, 40, ThirdPartyLeader.Length);
            Buffer.BlockCopy(System.Text.Encoding.UTF8.GetBytes(data), 0, thirdPartyId, 52, datalen);
            return thirdPartyId;
        }

        /// <summary>
        /// Concatenates the arrays in argument order into one new array sized by their total
        /// length.
        /// </summary>
        private static byte[] Combine(params byte[][] arrays)
        {
            var rv = new byte[arrays.Sum(a => a.Length)];
            var offset = 0;
            foreach (var array in arrays)
            {
                System.Buffer.BlockCopy(array, 0, rv, offset, array.Length);
                offset += array.Length;
            }
            return rv;
        }
    }
}
