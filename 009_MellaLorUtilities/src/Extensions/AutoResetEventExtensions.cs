using System;
using System.Threading;

namespace MellaLor.Utilities.Extensions
{
    public static class AutoResetEventExtensions
    {
        /// <summary>
        /// Set() for an event that the waiting side may already have disposed; returns false then.
        /// </summary>
        public static bool TrySet(this AutoResetEvent resetEvent)
        {
            try
            {
                return resetEvent != null && resetEvent.Set();
            }
            catch (ObjectDisposedException)
            {
                return false;
            }
        }
    }
}
