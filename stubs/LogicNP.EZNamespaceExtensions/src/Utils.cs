// Plain stand-in for the LogicNP EZNamespaceExtensions host library, which can't be had here: its shell
// helpers that 001 calls. Written from the callers, not from the vendor's code.
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;

namespace LogicNP.EZNamespaceExtensions
{
    public static class Utils
    {
        private static readonly Dictionary<string, int> _iconIndexes = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// The index of an extension's icon in the system image list. This stand-in keeps its own list
        /// for the process: the first extension seen gets 1, the next 2, and so on; no extension is 0.
        /// </summary>
        public static int GetSystemIconIndexFromExtension(string extension, GetSystemIconIndexFlags flags)
        {
            if (string.IsNullOrEmpty(extension))
            {
                return 0;
            }

            lock (_iconIndexes)
            {
                int index;
                if (!_iconIndexes.TryGetValue(extension, out index))
                {
                    index = _iconIndexes.Count + 1;
                    _iconIndexes.Add(extension, index);
                }

                return index;
            }
        }

        /// <summary>A stream over an IStorage pointer; COM storages exist on Windows only.</summary>
        public static Stream GetStreamFromStorage(IntPtr storage)
        {
            throw new PlatformNotSupportedException("COM structured storage is not available outside Windows.");
        }

        /// <summary>A copy of the bytes of a global memory handle (Windows only).</summary>
        public static Stream GetStreamFromHGLOBAL(HandleRef hGlobal)
        {
            if (Environment.OSVersion.Platform != PlatformID.Win32NT)
            {
                throw new PlatformNotSupportedException("Global memory handles exist on Windows only.");
            }

            var size = (int)GlobalSize(hGlobal);
            var pointer = GlobalLock(hGlobal);
            try
            {
                var bytes = new byte[size];
                Marshal.Copy(pointer, bytes, 0, size);
                return new MemoryStream(bytes);
            }
            finally
            {
                GlobalUnlock(hGlobal);
            }
        }

        [DllImport("kernel32.dll")]
        private static extern UIntPtr GlobalSize(HandleRef hMem);

        [DllImport("kernel32.dll")]
        private static extern IntPtr GlobalLock(HandleRef hMem);

        [DllImport("kernel32.dll")]
        private static extern bool GlobalUnlock(HandleRef hMem);
    }
}
