/*
 * Keeps a start time, set from the local clock on construction and reassignable, from which
 * elapsed time can be measured.
 */
using System;
using System.Diagnostics.CodeAnalysis;

namespace MellaLor.ExplorerIntegration.Helpers
{
    [ExcludeFromCodeCoverage]
    internal class DebugTracker
    {
        public DebugTracker()
        {
            StartTime = DateTime.Now;
        }

        public DateTime StartTime { get; set; }

        public void PrintTime(string comment)
        {
            DateTime.Now.Subtract(StartTime);
        }
    }
}
