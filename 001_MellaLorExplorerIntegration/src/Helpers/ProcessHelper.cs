/*
 * Opens a file with the system's default handler, but first rejects any extension listed in the
 * PATHEXT variable by logging an error and throwing. On Windows the shell resolves the handler; on
 * other platforms xdg-open is started with the quoted path. The private enums and constants mirror
 * the Shlwapi association API declared by the AssocQueryString import.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;


namespace MellaLor.ExplorerIntegration.Helpers
{
    public class ProcessHelper
    {
        /// <summary>
        /// Bit flags meant to be combined with | for AssocQueryString's flags argument;
        /// Init_ByExeName and Open_ByExeName share 0x2, so either name sets the same bit.
        /// </summary>
        [Flags]
        private enum AssocF
        {
            Init_NoRemapCLSID = 0x1,
            Init_ByExeName = 0x2,
            Open_ByExeName = 0x2,
            Init_DefaultToStar = 0x4,
            Init_DefaultToFolder = 0x8,
            NoUserSettings = 0x10,
            NoTruncate = 0x20,
            Verify = 0x40,
            RemapRunDll = 0x80,
            NoFixUps = 0x100,
            IgnoreBaseClass = 0x200
        }
        /// <summary>
        /// Starts at 1, so the following members take 2 through 10 in declaration order, matching
        /// the association string kinds of the Shlwapi API.
        /// </summary>
        private enum AssocStr
        {
            Command = 1,
            Executable,
            FriendlyDocName,
            FriendlyAppName,
            NoOpen,
            ShellNewValue,
            DDECommand,
            DDEIfExec,
            DDEApplication,
            DDETopic
        }

        /// <summary>
        /// HRESULT result codes as returned by shell functions such as AssocQueryString.
        /// </summary>
        private const int S_OK = 0;
        private const int S_FALSE = 1;

        public static void OpenFile(string filename)
        {
            var ext = Path.GetExtension(filename);
            // If PATHEXT is undefined, the text "%PATHEXT%" comes back unchanged; it is non-empty
            // but matches no extension, so the file is allowed.
            var pathExtensions = Environment.ExpandEnvironmentVariables("%PATHEXT%");
            if (!string.IsNullOrEmpty(pathExtensions))
            {
                var executableExtensions = pathExtensions.Split(';');
                // Case-insensitive: with PATHEXT ".COM;.EXE", "setup.exe" is rejected. A file with
                // no extension yields "" and is rejected only if PATHEXT has an empty entry, such
                // as after a trailing ';'.
                if (executableExtensions.Contains(ext, StringComparer.OrdinalIgnoreCase))
                {
                    var error = string.Format("Invalid file type {0}", ext);
                    Context.Current.Logger.Error(error);
                    throw new Exception(error);
                }
            }
            // Outside Windows the desktop's opener (xdg-open) does what the shell's open does there.
            var info = Environment.OSVersion.Platform == PlatformID.Win32NT
                           ? new ProcessStartInfo(filename) {UseShellExecute = true}
                           : new ProcessStartInfo("xdg-open", "\"" + filename + "\"") {UseShellExecute = false};
            Process.Start(info);
        }

        /// <summary>
        /// Unicode import; pcchOut carries pszOut's capacity in characters on input and the length
        /// written on output.
        /// </summary>
        [DllImport("Shlwapi.dll", CharSet = CharSet.Unicode)]
        private static extern UInt32 AssocQueryString(AssocF flags,
                                                      AssocStr str,
                                                      string pszAssoc,
                                                      string pszExtra,
                                                      [Out] StringBuilder pszOut,
                                                      [In, Out] ref UInt32 pcchOut
            );
    }
}
