using System.Runtime.InteropServices;

namespace MellaLor.Utilities.Helpers
{
    /// <summary>
    /// Buffer of winsta.dll WinStationQueryInformation, information class 8 (WinStationInformation):
    /// the session's state, times, protocol counters and the interactive user's domain and name.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public struct WinStationInformation
    {
        public ConnectionState State;

        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 33)]
        public string WinStationName;

        public int LogonId;
        public long ConnectTime;
        public long DisconnectTime;
        public long LastInputTime;
        public long LogonTime;
        public ProtocolStatus Status;

        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 18)]
        public string Domain;

        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 21)]
        public string UserName;

        public long CurrentTime;
    }
}
