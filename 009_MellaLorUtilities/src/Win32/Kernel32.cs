using System;
using System.ComponentModel;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using Microsoft.Win32.SafeHandles;

namespace MellaLor.Win32
{
    /// <summary>
    /// File calls that the managed API does not cover on Windows: alternate data streams
    /// ("file:stream"), short path names and setting file times on an open handle. Outside Windows
    /// "file:stream" is an ordinary file name, so the managed calls are used there.
    /// </summary>
    public static class Kernel32
    {
        private const uint GENERIC_READ = 0x80000000;
        private const uint GENERIC_WRITE = 0x40000000;
        private const uint INVALID_FILE_ATTRIBUTES = 0xFFFFFFFF;

        [DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern SafeFileHandle CreateFileW(string lpFileName, uint dwDesiredAccess, uint dwShareMode,
                                                        IntPtr lpSecurityAttributes, uint dwCreationDisposition,
                                                        uint dwFlagsAndAttributes, IntPtr hTemplateFile);

        [DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern uint GetFileAttributesW(string lpFileName);

        [DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern uint GetShortPathNameW(string lpszLongPath, StringBuilder lpszShortPath, uint cchBuffer);

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool SetFileTime(IntPtr hFile, ref long lpCreationTime, ref long lpLastAccessTime, ref long lpLastWriteTime);

        [DllImport("libc", SetLastError = true)]
        private static extern int readlink(string path, byte[] buffer, int bufferSize);

        private static bool IsWindows
        {
            get { return Environment.OSVersion.Platform == PlatformID.Win32NT; }
        }

        /// <summary>Opens a file or an alternate data stream of a file.</summary>
        public static FileStream GetFileStream(string path, FileAccess access, FileMode mode, FileShare share)
        {
            if (!IsWindows)
                return new FileStream(path, mode, access, share);

            uint desired = 0;
            if ((access & FileAccess.Read) != 0) desired |= GENERIC_READ;
            if ((access & FileAccess.Write) != 0) desired |= GENERIC_WRITE;
            // FileMode values 1..5 are the CreateFile dispositions; Append opens or creates.
            uint disposition = mode == FileMode.Append ? (uint)FileMode.OpenOrCreate : (uint)mode;

            var handle = CreateFileW(path, desired, (uint)share, IntPtr.Zero, disposition, 0, IntPtr.Zero);
            if (handle.IsInvalid)
                throw new IOException(string.Format("Cannot open '{0}'.", path), new Win32Exception(Marshal.GetLastWin32Error()));

            var stream = new FileStream(handle, access);
            if (mode == FileMode.Append)
                stream.Seek(0, SeekOrigin.End);
            return stream;
        }

        /// <summary>True when the file (or alternate data stream) exists.</summary>
        public static bool FileExists(string path)
        {
            if (!IsWindows)
                return File.Exists(path);
            uint attributes = GetFileAttributesW(path);
            return attributes != INVALID_FILE_ATTRIBUTES && (attributes & (uint)FileAttributes.Directory) == 0;
        }

        /// <summary>The 8.3 form of a long path; other systems have no short names.</summary>
        public static string GetShortPathName(string path)
        {
            if (!IsWindows)
                return path;
            var buffer = new StringBuilder(260);
            uint length = GetShortPathNameW(path, buffer, (uint)buffer.Capacity);
            if (length > buffer.Capacity)
            {
                buffer = new StringBuilder((int)length);
                length = GetShortPathNameW(path, buffer, (uint)buffer.Capacity);
            }
            if (length == 0)
                throw new IOException(string.Format("No short path for '{0}'.", path), new Win32Exception(Marshal.GetLastWin32Error()));
            return buffer.ToString();
        }

        public static void GetFileTimes(string path, out DateTime creationTime, out DateTime lastAccessTime, out DateTime lastWriteTime)
        {
            creationTime = File.GetCreationTime(path);
            lastAccessTime = File.GetLastAccessTime(path);
            lastWriteTime = File.GetLastWriteTime(path);
        }

        /// <summary>
        /// Sets the times of the file behind an open handle (local times). Outside Windows the
        /// handle is a file descriptor whose path is read from /proc/self/fd; the creation time
        /// cannot be set there.
        /// </summary>
        public static void SetFileTimes(IntPtr handle, DateTime creationTime, DateTime lastAccessTime, DateTime lastWriteTime)
        {
            if (IsWindows)
            {
                long create = creationTime.ToFileTime(), access = lastAccessTime.ToFileTime(), write = lastWriteTime.ToFileTime();
                if (!SetFileTime(handle, ref create, ref access, ref write))
                    throw new Win32Exception(Marshal.GetLastWin32Error());
                return;
            }

            var buffer = new byte[4096];
            int length = readlink("/proc/self/fd/" + handle.ToInt64(), buffer, buffer.Length);
            if (length <= 0)
                throw new IOException("Cannot find the file of the handle.");
            var target = Encoding.UTF8.GetString(buffer, 0, length);
            File.SetLastAccessTime(target, lastAccessTime);
            File.SetLastWriteTime(target, lastWriteTime);
        }

        /// <summary>Deletes a file; false when it could not be deleted.</summary>
        public static bool TryDelete(string path)
        {
            try
            {
                File.Delete(path);
                return !File.Exists(path);
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
