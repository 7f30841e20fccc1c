// Stand-in for the JCS OSVersionInfo helper class, which is not served: only the member the overlay
// handler reads, written from that caller.
using System;

namespace JCS
{
    public static class OSVersionInfo
    {
        /// <summary>The version of the running operating system.</summary>
        public static Version Version
        {
            get { return Environment.OSVersion.Version; }
        }
    }
}
