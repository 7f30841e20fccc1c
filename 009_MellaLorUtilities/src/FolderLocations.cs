using System;
using System.IO;

namespace MellaLor.Utilities
{
    /// <summary>
    /// Per-user working folders of the product. Every getter creates its folder when it is
    /// missing, so callers can write into it straight away.
    /// </summary>
    public static class FolderLocations
    {
        private const string CompanyFolder = "Minerex West";
        private const string ProductFolder = "PA";

        /// <summary>LocalApplicationData\Minerex West\PA (on Linux ~/.local/share/...).</summary>
        public static string AppDataFolder
        {
            get
            {
                return Ensure(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                                           CompanyFolder, ProductFolder));
            }
        }

        /// <summary>Uploads that could not be sent are moved here.</summary>
        public static string FailedUploadFolder
        {
            get { return Ensure(Path.Combine(AppDataFolder, "FailedUploads")); }
        }

        /// <summary>Copies kept for a while before files are replaced.</summary>
        public static string TempBackupFolder
        {
            get { return Ensure(Path.Combine(TempFolder, "Backup")); }
        }

        /// <summary>The translations the agent received from the web service (a .resx file).</summary>
        public static string ResourceFilePath
        {
            get { return Path.Combine(AppDataFolder, "Resources.resx"); }
        }

        /// <summary>Attachments and items written for Outlook.</summary>
        public static string OutlookDataFolder()
        {
            return Ensure(Path.Combine(AppDataFolder, "OutlookData"));
        }

        /// <summary>Files downloaded on behalf of Outlook.</summary>
        public static string OutlookDownloadFolder()
        {
            return Ensure(Path.Combine(AppDataFolder, "OutlookDownload"));
        }

        /// <summary>Snapshots of files queued for upload.</summary>
        public static string TempUploadFolder()
        {
            return Ensure(Path.Combine(TempFolder, "Upload"));
        }

        private static string TempFolder
        {
            get { return Path.Combine(Path.GetTempPath(), CompanyFolder, ProductFolder); }
        }

        private static string Ensure(string folder)
        {
            Directory.CreateDirectory(folder);
            return folder;
        }
    }
}
