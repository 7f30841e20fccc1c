/*
 * Null-tolerant readers for QuickBooks SDK value wrappers: each returns the wrapped value, or a
 * default when the wrapper itself is null. Strings and IDs default to null, and booleans default
 * to false.
 */
using System;
using MellaLor.QuickBooks.Models;
using QBFC13Lib;

namespace MellaLor.QuickBooks.Extensions
{
    public static class QBObjectExtensions
    {
        public static String SafeGetValue(this IQBStringType str)
        {
            if (str == null)
            {
                return null;
            }

            return str.GetValue();
        }

        public static String SafeGetValue(this IQBIDType id)
        {
            if (id == null)
            {
                return null;
            }

            return id.GetValue();
        }

        public static bool SafeGetValue(this IQBBoolType boolVal)
        {
            if (boolVal == null)
            {
                return false;
            }

            return boolVal.GetValue();
        }

        public static String SafeGetValue(this IQBENJobStatusType jobStatus)
        {
            if (jobStatus == null)
            {
                return null;
            }

            // The job status comes back as its enum member name through Enum.GetName, or null if
            // the number matches no member.
            return Enum.GetName(typeof(ENJobStatus), jobStatus.GetValue());
        }
    }
}
