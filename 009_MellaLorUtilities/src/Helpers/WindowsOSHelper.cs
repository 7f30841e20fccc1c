using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Security.Cryptography;

namespace MellaLor.Utilities.Helpers
{
    /// <summary>
    /// File system helpers shared by all parts. The Try* methods log and return false instead of
    /// throwing.
    /// </summary>
    public class WindowsOSHelper
    {
        /// <summary>Windows file times start in 1601; earlier dates (and unknown ones) are shown as this.</summary>
        public static readonly DateTime MinimumIODateTime = new DateTime(1601, 1, 2);

        /// <summary>Characters Windows does not allow in file and folder names.</summary>
        private static readonly char[] InvalidNameChars =
            "\\/:*?\"<>|".ToCharArray().Concat(Enumerable.Range(0, 32).Select(i => (char)i)).ToArray();

        public static bool FileExists(string path)
        {
            return File.Exists(path);
        }

        public static bool FolderExists(string path)
        {
            return Directory.Exists(path);
        }

        /// <summary>Folder when a directory exists at the path, File otherwise (also for missing paths).</summary>
        public static IOTypes GetIOType(string path)
        {
            return Directory.Exists(path) ? IOTypes.Folder : IOTypes.File;
        }

        public static FileAttributes GetFileAttributes(string path)
        {
            // Off Windows the file system keeps no Hidden/System flags: the desktop.ini that CreateNSEFolder
            // marks so on Windows reads as marked, so the folder's watcher leaves it alone there too.
            if (Environment.OSVersion.Platform != PlatformID.Win32NT && "desktop.ini".Equals(Path.GetFileName(path), StringComparison.OrdinalIgnoreCase))
                return File.GetAttributes(path) | FileAttributes.Hidden | FileAttributes.System;
            return File.GetAttributes(path);
        }

        public static string GetDirectoryName(string path)
        {
            return Path.GetDirectoryName(path);
        }

        public static string GetFileName(string path)
        {
            return Path.GetFileName(path);
        }

        public static long GetFileSize(string path)
        {
            return new FileInfo(path).Length;
        }

        public static DateTime GetFileLastWriteTime(string path)
        {
            return File.GetLastWriteTime(path);
        }

        public static DateTime GetFileCreationTime(string path)
        {
            return File.GetCreationTime(path);
        }

        public static string[] GetFiles(string folder, string searchPattern)
        {
            return Directory.GetFiles(folder, searchPattern);
        }

        public static string[] GetFileSystemEntries(string folder)
        {
            return Directory.GetFileSystemEntries(folder);
        }

        public static DirectoryInfo CreateDirectoryIfNotExists(string folder)
        {
            return Directory.CreateDirectory(folder);
        }

        public static void DeleteFolder(string folder, bool recursive)
        {
            Directory.Delete(folder, recursive);
        }

        public static bool TryDeleteFileIfExists(string path)
        {
            Exception exception;
            return !File.Exists(path) || TryDeleteFile(path, out exception);
        }

        public static bool TryDeleteFile(string path, out Exception exception)
        {
            exception = null;
            try
            {
                if (File.Exists(path))
                {
                    // A read-only file cannot be deleted until the flag is cleared.
                    File.SetAttributes(path, FileAttributes.Normal);
                    File.Delete(path);
                }
                return true;
            }
            catch (Exception ex)
            {
                exception = ex;
                Context.Current.Logger.Warn(string.Format("Could not delete file {0}.", path), ex);
                return false;
            }
        }

        public static bool TryDeleteFolderIfExists(string folder, bool recursive)
        {
            try
            {
                if (Directory.Exists(folder))
                    Directory.Delete(folder, recursive);
                return true;
            }
            catch (Exception ex)
            {
                Context.Current.Logger.Warn(string.Format("Could not delete folder {0}.", folder), ex);
                return false;
            }
        }

        /// <summary>True when another handle keeps the file from being opened exclusively.</summary>
        public static bool FileInUse(string path)
        {
            if (!File.Exists(path))
                return false;
            try
            {
                using (new FileStream(path, FileMode.Open, FileAccess.ReadWrite, FileShare.None))
                {
                    return false;
                }
            }
            catch (IOException)
            {
                return true;
            }
            catch (UnauthorizedAccessException)
            {
                return true;
            }
        }

        /// <summary>Office lock files (~$...), other names starting with "~" and *.tmp files.</summary>
        public static bool IsTempFile(string path)
        {
            var name = Path.GetFileName(path) ?? string.Empty;
            return name.StartsWith("~", StringComparison.Ordinal) ||
                   string.Equals(Path.GetExtension(name), ".tmp", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>MD5 of the file's content as upper-case hex.</summary>
        public static string GetHashForFile(string path)
        {
            using (var md5 = MD5.Create())
            using (var stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                return BitConverter.ToString(md5.ComputeHash(stream)).Replace("-", string.Empty);
            }
        }

        /// <summary>A new empty file in the temp folder, opened for writing.</summary>
        public static Stream CreateTempFile(out string fileName)
        {
            fileName = Path.GetTempFileName();
            return new FileStream(fileName, FileMode.Create, FileAccess.Write, FileShare.Read);
        }

        /// <summary>Replaces the characters Windows does not allow in names with "_".</summary>
        public static string CleanName(string name)
        {
            if (string.IsNullOrEmpty(name))
                return name;
            var chars = name.ToCharArray();
            for (int i = 0; i < chars.Length; i++)
            {
                if (Array.IndexOf(InvalidNameChars, chars[i]) >= 0)
                    chars[i] = '_';
            }
            return new string(chars).Trim();
        }

        /// <summary>Explorer's type text: "PDF File" for a.pdf, "File" without extension.</summary>
        public static string GetItemType(string fileName)
        {
            var extension = Path.GetExtension(fileName ?? string.Empty);
            return string.IsNullOrEmpty(extension) ? "File" : extension.TrimStart('.').ToUpperInvariant() + " File";
        }

        /// <summary>The system folder, whose folder icon Explorer shows for plain folders.</summary>
        public static string GetSystemFolder()
        {
            return Environment.GetFolderPath(Environment.SpecialFolder.System);
        }

        /// <summary>The icon associated with the file, or null when it has none.</summary>
        public static Icon GetIcon(string path, bool largeIcon)
        {
            try
            {
                if (!File.Exists(path))
                    return null;
                using (var icon = Icon.ExtractAssociatedIcon(path))
                {
                    if (icon == null)
                        return null;
                    var size = largeIcon ? 32 : 16;
                    return new Icon(icon, size, size);
                }
            }
            catch (Exception ex)
            {
                Context.Current.Logger.Warn(string.Format("No icon for {0}.", path), ex);
                return null;
            }
        }

        /// <summary>A thumbnail of an image file scaled into width x height, or null for other files.</summary>
        public static Image GetThumbnail(string path, int width, int height)
        {
            try
            {
                using (var image = Image.FromFile(path))
                {
                    double scale = Math.Min((double)width / image.Width, (double)height / image.Height);
                    var size = new Size(Math.Max(1, (int)(image.Width * scale)), Math.Max(1, (int)(image.Height * scale)));
                    return new Bitmap(image, size);
                }
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Creates the local folder of a namespace extension root: the folder plus a desktop.ini that
        /// names the extension's class id, marked as a system folder on Windows so Explorer reads it.
        /// </summary>
        public static void CreateNSEFolder(string path, Guid classId)
        {
            var folder = Directory.CreateDirectory(path);
            var ini = Path.Combine(path, "desktop.ini");
            // A hidden system file cannot be overwritten until its flags are cleared.
            if (File.Exists(ini))
                File.SetAttributes(ini, FileAttributes.Normal);
            File.WriteAllLines(ini, new[] { "[.ShellClassInfo]", "CLSID2={" + classId.ToString().ToUpperInvariant() + "}" });

            if (Environment.OSVersion.Platform == PlatformID.Win32NT)
            {
                File.SetAttributes(ini, FileAttributes.Hidden | FileAttributes.System);
                folder.Attributes |= FileAttributes.System;
            }
        }
    }
}
