/*
 * Event data for a network status change, with IsAvailable true when the network became available.
 */
using System;

namespace CyvaVio.Desktop.Agent.NetworkStatus
{
    public class NetworkStatusChangedArgs : EventArgs
    {
        public NetworkStatusChangedArgs(bool isAvailable)
        {
            IsAvailable = isAvailable;
        }

        public bool IsAvailable { get; private set; }
    }
}
