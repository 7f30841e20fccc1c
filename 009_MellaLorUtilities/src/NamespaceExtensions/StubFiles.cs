using System;
using System.IO;
using MellaLor.Utilities.Helpers;
using MellaLor.Win32;

namespace MellaLor.Utilities.NamespaceExtensions
{
    public class StubFiles
    {
        private const string _stubFileADS = "StubFile";

        /// <summary>
        /// Checks to see if a stub file has changed since its metadata was attached.
        /// </summary>
        /// <param name="fullPath">Full path to file on disk to be checked.</param>
        /// <returns>True if the file size or hash differs from the metadata, false otherwise.</returns>
        public static bool HasChanged(string fullPath)
        {
            // Calling this for a file without the metadata stream is an error rather than a false
            // result.
            if (!IsStubFile(fullPath))
            {
                throw new Exception("not a stub file");
            }

            int fileSize;
            string hash;

            // The stream holds the hash on its first line and the byte size on its second;
            // FileShare.ReadWrite lets the read succeed while another handle has it open.
            using (
                var rdr = new StreamReader(Kernel32.GetFileStream(ADSFileName(fullPath), FileAccess.Read, FileMode.Open, FileShare.ReadWrite))
                )
            {
                hash = rdr.ReadLine();
                fileSize = int.Parse(rdr.ReadLine());
            }

            long filesize = WindowsOSHelper.GetFileSize(fullPath);
            
            // The size check comes first because it is cheaper than hashing the whole file.
            if (filesize != fileSize)
            {
                return true;
            }

            string checkHash = WindowsOSHelper.GetHashForFile(fullPath);
            if (checkHash != hash)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Checks to see if the file has stub file metadata.
        /// </summary>
        /// <param name="fullPath">Full path to file on disk to be checked.</param>
        /// <returns>True if file has metadata, false otherwise.</returns>
        public static bool IsStubFile(string fullPath)
        {
            string adsFile = ADSFileName(fullPath);
            return Kernel32.FileExists(adsFile);
        }

        /// <summary>
        /// Constructs the path to the stub file within the alternate data stream.
        /// </summary>
        /// <param name="fullPath">Full path to file on disk.</param>
        /// <returns></returns>
        private static string ADSFileName(string fullPath)
        {
            // Metadata lives in an NTFS alternate data stream named "StubFile" on the same file,
            // so it travels with the file on NTFS volumes.
            string rv = fullPath + ":" + _stubFileADS;
            // Paths longer than 255 characters fall back to the short 8.3 path; if that is still
            // too long the stream cannot be addressed.
            if (rv.Length > 255)
            {
                rv = Kernel32.GetShortPathName(fullPath) + ":" + _stubFileADS;
            }

            if (rv.Length > 255)
            {
                throw new PathTooLongException();
            }

            return rv;
        }
    }
}
