namespace MellaLor.Utilities.ElvoLix.Notifications
{
    public enum CalendarDataAction
    {
        /// <summary>
        /// Reset is -1, so the default value of 0 means AddOrUpdate.
        /// </summary>
        Reset = -1,
        AddOrUpdate = 0,
        Delete = 1,
    }
}
