namespace CyvaVio.Desktop.Agent.ADC
{
    /// <summary>
    /// Raised by a provider when its session to the web service starts (true) or ends (false); the
    /// provider passed is the one whose state changed.
    /// </summary>
    public delegate void ConnectionChanged(bool connectionStatus, IADCResourceProvider provider);
}
