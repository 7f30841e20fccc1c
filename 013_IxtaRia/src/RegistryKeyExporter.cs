using System;
using System.Diagnostics;
using System.IO;

namespace IxtaRia
{
    /// <summary>
    /// Static fields carry state between steps, so calls must not overlap; each export recomputes
    /// both fields before use.
    /// </summary>
    public static class RegistryKeyExporter
    {
        #region Fields

        private static string _directoryPath;

        private static string _exportedKeyfileName;

        #endregion

        #region Public Methods

        /// <summary>
        ///     Method services as a wrapper to encapsulate the different tasks needed for
        ///     exporting the registry key.
        /// </summary>
        /// <param name="nameTag">Descriptive tag <see cref="string"/> appened to the file name.</param>
        /// <param name="regKeyPath">Path to the specific registry key <see cref="string"/>.</param>
        /// <param name="hkcu">HKey.CurrentUser string</param>
        public static void ExportKeyToFile(string nameTag, string regKeyPath, string hkcu)
        {
            // Any failure in creating the folder, naming the file or starting reg is swallowed, so
            // a missing backup never stops the setup.
            try
            {
                CreateDirectoryIfNotExists();

                CreateFileName(nameTag);

                // Must run after the other two steps, which set the directory and file name it
                // combines.
                ExportKey(regKeyPath, hkcu);
            }
            catch
            {
                return;
            }
        }

        #endregion

        #region Private Methdos

        /// <summary>
        ///     Method evaluates the targeted registry key and exports it to a specified directory.
        /// </summary>
        /// <param name="regKeyPath">Path to the targeted registry key.</param>
        /// <param name="hkcu">HKey.CurrentuUser string</param>
        private static void ExportKey(string regKeyPath, string hkcu)
        {
            var filepath = Path.Combine(_directoryPath, _exportedKeyfileName);
            var cp = new Process();

            try
            {
                cp.StartInfo.FileName = "reg";
                cp.StartInfo.UseShellExecute = false;
                // The key path becomes hkcu joined to regKeyPath with a backslash, e.g.
                // HKEY_CURRENT_USER\Software\X, and both paths are quoted so spaces survive.
                cp.StartInfo.Arguments = string.Format("export \"{0}\\{1}\"  \"{2}\" ", hkcu, regKeyPath, filepath);

                cp.Start();
                // Blocks until reg finishes; its exit code is not checked, so a failed export goes
                // unnoticed.
                cp.WaitForExit();
            }
            finally
            {
                cp.Dispose();
            }
        }

        /// <summary>
        ///     Method checks to see whether or not a file with a name already exists.
        ///     If so, it appends more time stamp information to the file name.
        /// </summary>
        private static void CreateFileName(string nameTag)
        {
            var now = DateTime.Now;

            // First choice is one file per user, tag and day, e.g. jsmith_Profile_03-07-24.reg.
            _exportedKeyfileName = String.Format("{0}_{1}_{2:MM-dd-yy}.reg", Environment.UserName, nameTag, now);

            var filePath = Path.Combine(_directoryPath, _exportedKeyfileName);
            // Only one fallback is tried: a second export within the same second reuses the
            // timestamped name, and reg may then overwrite it.
            if (File.Exists(filePath))
            {
                // The timestamp adds hour, minute and second without AM/PM, so morning and evening
                // runs at the same clock time produce the same name.
                _exportedKeyfileName = String.Format("{0}_{1}_{2:M-d-yy_h_m_ss}.reg", Environment.UserName, nameTag, now);
            }
        }

        /// <summary>
        ///     Hard coded directory path within the current user's Temp folder
        ///     is created if it doesn't exist.
        /// </summary>
        private static void CreateDirectoryIfNotExists()
        {
            // Expanded per call, so the folder follows the temp directory of the account running
            // setup.
            _directoryPath = Path.Combine(Environment.ExpandEnvironmentVariables("%temp%"),
                                                       "Practice Suite ProfileBackup");

            if (!Directory.Exists(_directoryPath)) Directory.CreateDirectory(_directoryPath);
        }

        #endregion
    }
}
