/*
 * Keeps calendar item content as files named "<identifier>.cic" in one root directory, with a new
 * GUID string as each item's identifier. Configure must run first, because every path is built
 * from RootDirectory. Create writes a new file and returns its identifier, which Update, GetStream
 * and Remove then use to reach the same file. Clear prepares the directory by emptying it, or by
 * creating it when it is absent.
 */
using System.IO;
using MellaLor.Utilities.Helpers;

namespace CyvaVio.Desktop.Agent.ADC.Calendars
{
    public class CalendarItemCacheStorageFileSystem : ICalendarItemCacheStorage
    {
        public string RootDirectory { get; private set; }

        public CalendarItemCacheStorageFileSystem() { }

        public void Configure(string rootDirectory)
        {
            RootDirectory = rootDirectory;
        }


        /// <summary>
        /// Only files directly in the root are deleted and subdirectories are left alone. If the
        /// root is missing it is created instead, so the directory exists after any Clear that
        /// succeeds.
        /// </summary>
        public void Clear()
        {
            if (Directory.Exists(RootDirectory))
            {
                foreach (string file in Directory.EnumerateFiles(RootDirectory))
                {
                    File.Delete(Path.Combine(RootDirectory, file));
                }
            }
            else
            {
                Directory.CreateDirectory(RootDirectory);
            }
        }

        private static string GetFileName(string identifier)
        {
            return string.Format("{0}.cic", identifier);
        }

        public string Create(Stream content)
        {
            string identifier = System.Guid.NewGuid().ToString();
            string filePath = Path.Combine(RootDirectory, GetFileName(identifier));

            // FileMode.Create truncates any existing file. A null content still leaves an empty
            // file and still returns the new identifier.
            using (var outputStream = File.Open(filePath, FileMode.Create, FileAccess.Write, FileShare.None))
            {
                if (content != null)
                {
                    content.CopyTo(outputStream);
                    outputStream.Flush();
                }
            }

            return identifier;
        }

        public void Update(string identifier, Stream content)
        {
            string filePath = Path.Combine(RootDirectory, GetFileName(identifier));

            // OpenOrCreate keeps the old bytes, so the length has to be cut below.
            using (var outputStream = File.Open(filePath, FileMode.OpenOrCreate, FileAccess.Write, FileShare.None))
            {
                if (content != null)
                {
                    content.CopyTo(outputStream);
                    // Truncates at the end of the new content. For example, old content of 100
                    // bytes replaced by 60 bytes leaves a 60-byte file instead of 60 new bytes
                    // followed by 40 stale ones. A null content leaves an existing file unchanged.
                    outputStream.SetLength(outputStream.Position);
                }
            }
        }

        public Stream GetStream(string identifier)
        {
            string filePath = Path.Combine(RootDirectory, GetFileName(identifier));
            // OpenOrCreate means an unknown identifier yields an empty new file rather than an
            // exception. The caller owns the returned stream and must dispose it.
            return File.Open(filePath, FileMode.OpenOrCreate, FileAccess.Read, FileShare.Read);
        }

        public bool Remove(string identifier)
        {
            string filePath = Path.Combine(RootDirectory, GetFileName(identifier));
            return WindowsOSHelper.TryDeleteFileIfExists(filePath);
        }
    }
}
