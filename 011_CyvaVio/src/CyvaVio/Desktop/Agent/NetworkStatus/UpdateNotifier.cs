namespace CyvaVio.Desktop.Agent.NetworkStatus
{
    /// <summary>
    /// Passes the web service's "update required" notice to whoever listens (the agent broadcasts
    /// it to the chat room).
    /// </summary>
    public static class UpdateNotifier
    {
        public static event UpdateEventHandler UpdateRequired;

        public static void OnUpdateRequired(string messageTitle, string statusDescription, string updateUrl)
        {
            var handler = UpdateRequired;
            if (handler != null)
            {
                handler(messageTitle, statusDescription, updateUrl);
            }
        }
    }
}
