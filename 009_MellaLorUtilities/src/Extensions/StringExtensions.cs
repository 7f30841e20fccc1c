using System;
using MellaLor.Utilities.ElvoLix.Resources;
using MellaLor.Utilities.NamespaceExtensions;

namespace MellaLor.Utilities.Extensions
{
    /// <summary>
    /// Prefix/suffix helpers for paths and names. Comparisons ignore case, as Windows paths do.
    /// </summary>
    public static class StringExtensions
    {
        private const StringComparison PathComparison = StringComparison.OrdinalIgnoreCase;

        /// <summary>
        /// Replaces the leading oldPrefix with newPrefix; a string that does not start with
        /// oldPrefix is returned unchanged.
        /// </summary>
        public static string ReplaceStart(this string value, string oldPrefix, string newPrefix)
        {
            if (value == null || string.IsNullOrEmpty(oldPrefix) || !value.StartsWith(oldPrefix, PathComparison))
                return value;
            return (newPrefix ?? string.Empty) + value.Substring(oldPrefix.Length);
        }

        /// <summary>Removes every leading occurrence of prefix.</summary>
        public static string TrimStart(this string value, string prefix)
        {
            if (value == null || string.IsNullOrEmpty(prefix))
                return value;
            while (value.StartsWith(prefix, PathComparison))
                value = value.Substring(prefix.Length);
            return value;
        }

        /// <summary>Removes every trailing occurrence of suffix.</summary>
        public static string TrimEnd(this string value, string suffix)
        {
            if (value == null || string.IsNullOrEmpty(suffix))
                return value;
            while (value.EndsWith(suffix, PathComparison))
                value = value.Substring(0, value.Length - suffix.Length);
            return value;
        }

        public static string EnsureEndsWith(this string value, string suffix)
        {
            value = value ?? string.Empty;
            return value.EndsWith(suffix, PathComparison) ? value : value + suffix;
        }

        public static string EnsureStartsWith(this string value, string prefix)
        {
            value = value ?? string.Empty;
            return value.StartsWith(prefix, PathComparison) ? value : prefix + value;
        }

        /// <summary>
        /// The text before the last occurrence of separator ("A\B\C" with "\" gives "A\B"); the
        /// whole string when the separator does not occur.
        /// </summary>
        public static string StripAtLastIndexOf(this string value, string separator)
        {
            if (value == null)
                return null;
            int index = value.LastIndexOf(separator, StringComparison.Ordinal);
            return index < 0 ? value : value.Substring(0, index);
        }

        /// <summary>True when the file at this path carries stub file metadata.</summary>
        public static bool IsStubFile(this string fullPath)
        {
            return StubFiles.IsStubFile(fullPath);
        }

        /// <summary>True when a stub file differs from the metadata stored with it.</summary>
        public static bool HasChanged(this string fullPath)
        {
            return StubFiles.HasChanged(fullPath);
        }

        /// <summary>The translation of this resource key.</summary>
        public static string Resource(this string key)
        {
            return ResourceMessagesManager.Instance().GetResourceTranslation(key);
        }
    }
}
