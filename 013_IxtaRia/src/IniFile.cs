using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace IxtaRia
{
    /// <summary>
    /// Managed stand-in for Kernel32 GetPrivateProfileString / WritePrivateProfileString where
    /// Kernel32 is absent (Mono on Linux). Sections and keys match ignoring case; a null key removes
    /// the whole section, a null value removes the key, a missing file is created on write. Text is
    /// read and written byte for byte (Latin-1), so the rest of the file stays as it was.
    /// </summary>
    internal static class IniFile
    {
        private static readonly Encoding s_encoding = Encoding.GetEncoding(28591);

        public static string Read(string file, string section, string key, string defaultValue)
        {
            if (!File.Exists(file))
            {
                return defaultValue;
            }

            var lines = File.ReadAllLines(file, s_encoding).ToList();
            var start = FindSection(lines, section);
            if (start < 0)
            {
                return defaultValue;
            }

            var index = FindKey(lines, start, EndOfSection(lines, start), key);
            return index < 0 ? defaultValue : lines[index].Substring(lines[index].IndexOf('=') + 1).Trim();
        }

        public static int Write(string section, string key, string value, string file)
        {
            var exists = File.Exists(file);
            var lines = exists ? File.ReadAllLines(file, s_encoding).ToList() : new List<string>();
            var start = FindSection(lines, section);
            var end = start < 0 ? -1 : EndOfSection(lines, start);

            if (key == null || value == null)
            {
                // Nothing to delete in a file that is not there.
                if (!exists)
                {
                    return 1;
                }

                if (key == null && start >= 0)
                {
                    lines.RemoveRange(start, end - start);
                }
                else if (key != null && start >= 0)
                {
                    var index = FindKey(lines, start, end, key);
                    if (index >= 0)
                    {
                        lines.RemoveAt(index);
                    }
                }
            }
            else if (start < 0)
            {
                lines.Add("[" + section + "]");
                lines.Add(key + "=" + value);
            }
            else
            {
                var index = FindKey(lines, start, end, key);
                if (index >= 0)
                {
                    lines[index] = key + "=" + value;
                }
                else
                {
                    // New keys go after the section's last non-blank line, so blank separators stay.
                    var last = end - 1;
                    while (last > start && string.IsNullOrWhiteSpace(lines[last]))
                    {
                        last--;
                    }

                    lines.Insert(last + 1, key + "=" + value);
                }
            }

            // An existing file is opened rather than created, so under MONO_IOMAP a file found
            // under another letter case (MAPISVC.INF) is the one rewritten.
            var bytes = s_encoding.GetBytes(lines.Count == 0 ? "" : string.Join("\r\n", lines) + "\r\n");
            using (var stream = new FileStream(file, exists ? FileMode.Truncate : FileMode.CreateNew, FileAccess.Write))
            {
                stream.Write(bytes, 0, bytes.Length);
            }

            return 1;
        }

        private static bool IsSectionHeader(string line)
        {
            var trimmed = line.Trim();
            return trimmed.StartsWith("[") && trimmed.Contains("]");
        }

        private static int FindSection(List<string> lines, string section)
        {
            for (var i = 0; i < lines.Count; i++)
            {
                if (IsSectionHeader(lines[i]))
                {
                    var trimmed = lines[i].Trim();
                    var name = trimmed.Substring(1, trimmed.IndexOf(']') - 1).Trim();
                    if (name.Equals(section, StringComparison.OrdinalIgnoreCase))
                    {
                        return i;
                    }
                }
            }

            return -1;
        }

        /// <summary>
        /// Index of the next section header after start, or the line count.
        /// </summary>
        private static int EndOfSection(List<string> lines, int start)
        {
            var i = start + 1;
            while (i < lines.Count && !IsSectionHeader(lines[i]))
            {
                i++;
            }

            return i;
        }

        private static int FindKey(List<string> lines, int start, int end, string key)
        {
            for (var i = start + 1; i < end; i++)
            {
                var equals = lines[i].IndexOf('=');
                if (equals > 0 && !lines[i].TrimStart().StartsWith(";")
                    && lines[i].Substring(0, equals).Trim().Equals(key, StringComparison.OrdinalIgnoreCase))
                {
                    return i;
                }
            }

            return -1;
        }
    }
}
