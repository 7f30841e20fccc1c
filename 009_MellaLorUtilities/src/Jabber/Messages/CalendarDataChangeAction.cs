namespace MellaLor.Utilities.Jabber.Messages
{
    /// <summary>
    /// Action carried by a calendar change message. Clear asks the agent to drop its cached data for
    /// the folder; the others mirror <see cref="MellaLor.Utilities.ElvoLix.Notifications.CalendarDataAction"/>.
    /// </summary>
    public enum CalendarDataChangeAction
    {
        Clear = 0,
        AddOrUpdate = 1,
        Delete = 2,
        Edit = 3,
        OnlyRemove = 4
    }
}
