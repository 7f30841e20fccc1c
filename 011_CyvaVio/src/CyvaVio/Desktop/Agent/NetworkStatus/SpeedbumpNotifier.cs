namespace CyvaVio.Desktop.Agent.NetworkStatus
{
    /// <summary>
    /// Passes the web service's speedbump notice to whoever listens (the agent broadcasts it to the
    /// chat room).
    /// </summary>
    public static class SpeedbumpNotifier
    {
        public static event SpeedbumpEventHandler NotifySpeedbump;

        public static void OnSpeedbumpNotify(string messageTitle, string statusDescription, string updateUrl)
        {
            var handler = NotifySpeedbump;
            if (handler != null)
            {
                handler(messageTitle, statusDescription, updateUrl);
            }
        }
    }
}
