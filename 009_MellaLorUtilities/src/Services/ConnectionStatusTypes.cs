/*
 * Flag values where NotAttempted (0x03) and Connecting (0x11) both carry the NotFinal bit, 0x01.
 */
using System;

namespace MellaLor.Utilities.Services
{
    [Flags]
    public enum ConnectionStatusTypes
    {
        NotFinal = 0x01,
        NotAttempted = NotFinal | 0x02,
        XMPPDisconnected = 0x04,        // NotConnected
        ADCDisconnected = 0x08,
        Connecting = NotFinal | 0x10,
        Connected = 0x20
    }
}
