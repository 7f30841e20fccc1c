using System;

namespace MellaLor.Utilities.ElvoLix.Calendar
{
    /// <summary>
    /// Asks for the matters used last; Count limits the number (0 leaves it to the service).
    /// </summary>
    [Serializable]
    public class RecentMattersRequest
    {
        public string ResourcePath { get; set; }

        public string Client { get; set; }

        public int Count { get; set; }

        public RecentMattersRequest Clone()
        {
            return (RecentMattersRequest)MemberwiseClone();
        }
    }
}
