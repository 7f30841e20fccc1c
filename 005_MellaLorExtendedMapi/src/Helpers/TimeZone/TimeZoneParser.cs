using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using log4net;
using TimeZoneConverter;

namespace MellaLor.ExtendedMapi.Helpers.TimeZone
{
    /// <summary>
    /// Class to parse microsoft outlook appointment timezones from PidLidAppointmentTimeZoneDefinitionStartDisplay
    /// </summary>
    public class TimeZoneParser
    {
        /// <summary>
        /// The TZRULE_FLAG_RECUR_CURRENT_TZREG flag can be set so that the current information in the TZREG structure can be applied before it is updated based on the TZRULE. 
        /// </summary>
        private const ushort TZRULE_FLAG_RECUR_CURRENT_TZREG = 0x0001;

        /// <summary>
        /// The TZRULE_FLAG_EFFECTIVE_TZREG flag can be set to indicate which TZREG structure in the array of rules is applicable for the current set of values and is defined by a TZRULE element. If this flag is set, lCurrentSimpleYear will be ignored. 
        /// </summary>
        private const ushort TZRULE_FLAG_EFFECTIVE_TZREG = 0x0002;

        /// <summary>
        /// Version constant
        /// </summary>
        private const ushort TZ_BIN_VERSION = 0x0102;

        /// <summary>
        /// Size constant
        /// </summary>
        private const ushort TZ_BIN_CBSIZE = 62;

        /// <summary>
        /// Time zone rules
        /// </summary>
        private TZRULE[] TZRules;

        /// <summary>
        /// Time Zone information
        /// </summary>
        private TZREG EffectiveTZReg;

        /// <summary>
        /// Initializes a new instance of the <see cref="TimeZoneParser" /> class.
        /// </summary>
        /// <param name="timeZoneBytes">The time zone bytes.</param>
        public TimeZoneParser(IEnumerable<byte> timeZoneBytes)
        {
            // The blob is consumed front to back, each read removing its bytes, so the reads must
            // stay in this exact order: two skipped bytes, the header size, two more skipped
            // bytes, the key name length, the key name, the rule count, then the rules.
            List<byte> propertyList = timeZoneBytes.ToList();
            GetAndRemoveProperty(propertyList, 2);
            CbHeader = Parse2Bytes(GetAndRemoveProperty(propertyList, 2).ToArray());

            GetAndRemoveProperty(propertyList, 2);
            CchKeyName = Parse2Bytes(GetAndRemoveProperty(propertyList, 2).ToArray());
            // The key name is UTF-16, so a length of 20 characters takes 40 bytes.
            int byteLength = CchKeyName * 2; //2 bytes per char
            KeyName = ParseUnicodeString(GetAndRemoveProperty(propertyList, byteLength).ToArray());

            // Any exception while reading rules, including a too-short blob or an unexpected
            // version or size, leaves TZRules null instead of failing construction; the key name
            // is already read by then.
            CRules = Parse2Bytes(GetAndRemoveProperty(propertyList, 2).ToArray());
            try
            {
                TZRules = new TZRULE[CRules];
                for (int i = 0; i < CRules; i++)
                {
                    // Each rule is read as the marshalled size of TZRULE, which with Pack = 1 is 6
                    // bytes of header, 16 of SYSTEMTIME and 44 of TZREG, 66 bytes in all.
                    TZRules[i] = ParseTzRule(GetAndRemoveProperty(propertyList, Marshal.SizeOf(typeof(TZRULE))).ToArray());

                    if ((TZRules[i].wVersion != TZ_BIN_VERSION) || (TZRules[i].cbRule != TZ_BIN_CBSIZE))
                    {
                        throw new Exception("Unrecognized TZRULE format.");
                    }

                    // If several rules carry the effective flag, the last one wins; if none do,
                    // EffectiveTZReg keeps its all-zero default.
                    if ((TZRules[i].wFlags & TZRULE_FLAG_EFFECTIVE_TZREG) != 0)
                    {
                        EffectiveTZReg = TZRules[i].TZReg;
                    }
                }
            }
            catch (Exception)
            {
                TZRules = null;
            }
        }

        /// <summary>
        /// Determines whether [is day light saving time supported].
        /// </summary>
        /// <returns>
        ///   <c>true</c> if [is day light saving time supported]; otherwise, <c>false</c>.
        /// </returns>
        private bool IsDaylightSavingTimeSupported()
        {
            // A zero month in the daylight date is read as no daylight saving; this is also the
            // result when no effective rule was found.
            return EffectiveTZReg.stDaylightDate.wMonth != 0;
        }

        /// <summary>
        /// Gets and removes property.
        /// </summary>
        /// <param name="propertyList">The property list.</param>
        /// <param name="propertySize">Size of the property.</param>
        /// <returns></returns>
        private IEnumerable<byte> GetAndRemoveProperty(List<byte> propertyList, int propertySize)
        {
            List<byte> outByteList = propertyList.Take(propertySize).ToList();
            // RemoveRange throws when fewer than propertySize bytes remain, which is what ends
            // parsing on a truncated blob.
            propertyList.RemoveRange(0, propertySize);
            return outByteList;
        }

        /// <summary>
        /// Gets the time zone id.
        /// </summary>
        /// <returns></returns>
        public string GetTimeZoneId()
        {
            return KeyName;
        }

        /// <summary>
        /// Converts a microsoft blob of bytes to a windows TimeZoneInfo
        /// </summary>
        /// <param name="timeZoneBytes">The time zone bytes.</param>
        /// <returns></returns>
        public static TimeZoneInfo ParseTimeZone(byte[] timeZoneBytes)
        {
            var tzParser = new TimeZoneParser(timeZoneBytes);
            // FindSystemTimeZoneById throws when the key name is not a time zone id known to this
            // machine.
            var timeZone = TZConvert.GetTimeZoneInfo(tzParser.GetTimeZoneId());

            // Only when the id matches the local zone but the daylight support differs, and the
            // stored rule has no daylight dates, is the local zone returned in place of the system
            // one.
            if ((timeZone.Id == TimeZoneInfo.Local.Id) &&
                (timeZone.SupportsDaylightSavingTime != TimeZoneInfo.Local.SupportsDaylightSavingTime))
            {
                if (!tzParser.IsDaylightSavingTimeSupported())
                {
                    timeZone = TimeZoneInfo.Local;
                }
            }

            return timeZone;
        }

        /// <summary>
        /// Converts 2 bytes read of a 2 byte array
        /// </summary>
        /// <param name="bytes">The bytes.</param>
        /// <returns></returns>
        private static ushort Parse2Bytes(byte[] bytes)
        {
            // Reads little-endian on little-endian hosts; expects at least two bytes.
            return BitConverter.ToUInt16(bytes, 0);
        }

        /// <summary>
        /// Parses the unicode string.
        /// </summary>
        /// <param name="bytes">The bytes.</param>
        /// <returns></returns>
        private static string ParseUnicodeString(byte[] bytes)
        {
            return Encoding.Unicode.GetString(bytes);
        }

        /// <summary>
        /// Parses the microsoft timezone rule.
        /// </summary>
        /// <param name="bytes">The bytes.</param>
        /// <returns></returns>
        private static TZRULE ParseTzRule(byte[] bytes)
        {
            // The array is pinned so its address stays fixed while PtrToStructure copies from it;
            // the handle is always freed.
            GCHandle handle = GCHandle.Alloc(bytes, GCHandleType.Pinned);
            TZRULE result;
            try
            {
                result =
                (TZRULE)Marshal.PtrToStructure(
                    handle.AddrOfPinnedObject(),
                    typeof(TZRULE));
            }
            finally
            {
                handle.Free();
            }

            return result;
        }

        /// <summary>
        /// Microsoft TZREG structure
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        private struct TZREG
        {
            public Int32 lBias;
            public Int32 lStandardBias;
            public Int32 lDaylightBias;
            public SYSTEMTIME stStandardDate;
            public SYSTEMTIME stDaylightDate;
        }

        /// <summary>
        /// Microsoft TZRULE structure
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        private struct TZRULE
        {
            public UInt16 wVersion;
            public UInt16 cbRule;
            public UInt16 wFlags;
            public SYSTEMTIME stStart;
            public TZREG TZReg;
        };


        /// <summary>
        /// Microsoft SYSTEMTIME structure
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        private struct SYSTEMTIME
        {
            [MarshalAs(UnmanagedType.U2)]
            public ushort wYear;
            [MarshalAs(UnmanagedType.U2)]
            public ushort wMonth;
            [MarshalAs(UnmanagedType.U2)]
            public ushort wDayOfWeek;
            [MarshalAs(UnmanagedType.U2)]
            public ushort wDay;
            [MarshalAs(UnmanagedType.U2)]
            public ushort wHour;
            [MarshalAs(UnmanagedType.U2)]
            public ushort wMinute;
            [MarshalAs(UnmanagedType.U2)]
            public ushort wSecond;
            [MarshalAs(UnmanagedType.U2)]
            public ushort wMilliseconds;
        }

        internal UInt16 CbHeader { get; private set; }
        internal UInt16 CchKeyName { get; private set; }
        internal string KeyName { get; private set; }
        internal UInt16 CRules { get; private set; }
    }



}
