namespace MellaLor.Utilities.Jabber.Messages
{
    /// <summary>
    /// Holds the progress states that upload, folder and notification messages carry over the channel.
    /// </summary>
    public class ProgressInformation
    {
        /// <summary>
        /// The values are fixed: the agent stores them as integers in its database, and they travel
        /// between processes. Several names stand for states the callers spell differently; each has
        /// its own value so they can share a switch.
        /// </summary>
        public enum ProgressType
        {
            None = 0,
            New = 1,
            Queued = 2,
            Start = 3,
            Started = 4,
            Working = 5,
            InProgress = 6,
            In_Progress = 7,
            InitProgress = 8,
            Not_Started = 9,
            Paused = 10,
            Retrying = 11,
            Creating = 12,
            Folder = 13,
            AvailableToUpload = 14,
            MessageWithProgress = 15,
            Messages = 16,
            Success = 17,
            Completed = 18,
            Finished = 19,
            End = 20,
            CloseProgress = 21,
            Ignored = 22,
            Cancelled = 23,
            Fail = 24,
            Failed = 25,
            Failure = 26,
            Error = 27
        }
    }
}
