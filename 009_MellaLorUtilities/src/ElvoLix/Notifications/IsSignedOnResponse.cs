/*
 * Result of a sign-on status query: whether signed on, whether the user signed off, and a profile
 * string.
 */
namespace MellaLor.Utilities.ElvoLix.Notifications
{
    public class IsSignedOnResponse
    {
        public bool IsSignedOn { get; set; }
        public bool UserHasSignedOff { get; set; }
        public string UserProfile { get; set; }
    }
}
