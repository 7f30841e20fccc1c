/*
 * Defines interop structs: ProtocolCounters holds fourteen int counters, two shorts and a 100-int
 * reserved array marshaled inline, and ProtocolStatus nests an output and an input set of
 * counters, a CacheStatistics block and two int signal fields.
 */
using System.Runtime.InteropServices;

namespace MellaLor.Utilities.Helpers
{

    public struct ProtocolCounters
    {
        public int WdBytes;
        public int WdFrames;
        public int WaitForOutBuf;
        public int Frames;
        public int Bytes;
        public int CompressedBytes;
        public int CompressFlushes;
        public int Errors;
        public int Timeouts;
        public int AsyncFramingError;
        public int AsyncOverrunError;
        public int AsyncOverflowError;
        public int AsyncParityError;
        public int TdErrors;
        public short ProtocolType;
        public short Length;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 100, ArraySubType = UnmanagedType.I4)]
        public int[] Reserved;
    }

    public struct ProtocolStatus
    {
        /// <summary>
        /// Output is declared before Input, and field order sets the marshaled layout.
        /// </summary>
        public ProtocolCounters Output;
        public ProtocolCounters Input;

        public CacheStatistics Statistics;

        public int AsyncSignal;
        public int AsyncSignalMask;
    }
}
