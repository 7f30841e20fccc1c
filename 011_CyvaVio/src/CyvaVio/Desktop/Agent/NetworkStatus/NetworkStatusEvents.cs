/*
 * Delegates for network status changes and for speedbump and update notices, each notice carrying
 * a title, status description and update URL.
 */
namespace CyvaVio.Desktop.Agent.NetworkStatus
{
    public delegate void NetworkStatusChangedHandler(object sender, NetworkStatusChangedArgs e);

    public delegate void SpeedbumpEventHandler(string messageTitle, string statusDescription, string updateUrl);

    public delegate void UpdateEventHandler(string messageTitle, string statusDescription, string updateUrl);
}
