using System;

namespace CyvaVio.Desktop.Agent.NetworkStatus
{
    /// <summary>
    /// Raised when a web service session has been started, so the agent can tell the chat room.
    /// </summary>
    public static class SessionCreatedNotifier
    {
        public static event Action OnSessionCreated;

        public static void SessionCreated()
        {
            var handler = OnSessionCreated;
            if (handler != null)
            {
                handler();
            }
        }
    }
}
