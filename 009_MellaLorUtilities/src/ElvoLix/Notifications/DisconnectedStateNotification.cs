namespace MellaLor.Utilities.ElvoLix.Notifications
{
    /// <summary>
    /// Tells the receiver that its sender is disconnected from the service.
    /// </summary>
    public class DisconnectedStateNotification
    {
    }
}
