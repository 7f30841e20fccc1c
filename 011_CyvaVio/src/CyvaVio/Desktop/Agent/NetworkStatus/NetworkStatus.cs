using System.Net.NetworkInformation;

namespace CyvaVio.Desktop.Agent.NetworkStatus
{
    /// <summary>
    /// Tells whether a network is available and raises AvailabilityChanged when that changes. It
    /// listens to the system's network change notice from its first use.
    /// </summary>
    public static class NetworkStatus
    {
        static NetworkStatus()
        {
            NetworkChange.NetworkAvailabilityChanged += (sender, e) => OnAvailabilityChanged(e.IsAvailable);
        }

        public static event NetworkStatusChangedHandler AvailabilityChanged;

        public static bool IsAvailable
        {
            get { return NetworkInterface.GetIsNetworkAvailable(); }
        }

        internal static void OnAvailabilityChanged(bool isAvailable)
        {
            var handler = AvailabilityChanged;
            if (handler != null)
            {
                handler(null, new NetworkStatusChangedArgs(isAvailable));
            }
        }
    }
}
