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
        /// <summary>
        /// Items changed in the cache.
        /// </summary>
        Edit = 2,
        /// <summary>
        /// Items left the cache.
        /// </summary>
        OnlyRemove = 3,
    }
}
