namespace CyvaVio.Desktop.Agent
{
    /// <summary>
    /// Whether a failed web service call is worth retrying after the session is reset. Retry is
    /// set by WebServiceCallResponse for gateway errors, DNS failures, refused and closed
    /// connections.
    /// </summary>
    public enum ConnectivityFailure
    {
        None,
        Retry
    }
}
