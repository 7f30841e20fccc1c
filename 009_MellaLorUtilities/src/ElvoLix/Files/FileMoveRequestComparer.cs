using System;
using System.Collections.Generic;

namespace MellaLor.Utilities.ElvoLix.Files
{
    /// <summary>
    /// Two move requests are the same when they go to the same destination (ordinal comparison).
    /// </summary>
    public class FileMoveRequestComparer : IEqualityComparer<FileMoveRequest>
    {
        public bool Equals(FileMoveRequest x, FileMoveRequest y)
        {
            if (ReferenceEquals(x, y)) return true;
            if (x == null || y == null) return false;
            return string.Equals(x.Destination, y.Destination, StringComparison.Ordinal);
        }

        public int GetHashCode(FileMoveRequest obj)
        {
            return obj == null || obj.Destination == null ? 0 : obj.Destination.GetHashCode();
        }
    }
}
