namespace MellaLor.Utilities.ElvoLix.Notifications
{
    /// <summary>
    /// NotAttempted is 0, so an unset value reads as NotAttempted.
    /// </summary>
    public enum ConnectionStatus
    {
        NotAttempted = 0,
        NotConnected,
        Connected,
        Connecting,
        // Spellings used by the callers; names with equal values mean the same state.
        Disconnected = NotConnected,
        Online = Connected,
        Verified = Connected,
        SecurityTokenFound = Connected,
        UserLoggedOut = 4,
    }
}
