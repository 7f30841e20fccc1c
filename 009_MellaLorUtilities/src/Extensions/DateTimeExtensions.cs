using System;

namespace MellaLor.Utilities.Extensions
{
    public static class DateTimeExtensions
    {
        /// <summary>Drops the part of the time below one millisecond, keeping the Kind.</summary>
        public static DateTime StripPastMs(this DateTime value)
        {
            return new DateTime(value.Ticks - (value.Ticks % TimeSpan.TicksPerMillisecond), value.Kind);
        }
    }
}
