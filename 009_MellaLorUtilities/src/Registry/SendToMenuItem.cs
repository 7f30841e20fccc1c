/*
 * Builds context-menu entries from the registry and launches their programs with a list of files.
 * Each subkey under the SendTo key becomes one item: its leaf name is the caption and Arguments is
 * a format string. The executable path is read from a second registry location that the subkey
 * names. Invoke writes the chosen file names to a temporary file and starts the program with that
 * file's path placed into Arguments.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using MellaLor.Utilities.Helpers;
using Microsoft.Win32;

namespace MellaLor.Utilities.Registry
{
    public class SendToMenuItem
    {
        private const string _regPath = @"SOFTWARE\Minerex West\PA\SendTo";

        public string Caption { get; set; }

        public string Arguments { get; set; }

        public string ExePath { get; set; }

        public bool Show
        {
            // ExePath is empty whenever GetExPath hit any error, so such items report false.
            get { return !string.IsNullOrWhiteSpace(ExePath); }
        }

        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "No need for this code to throw.")]
        [SuppressMessage("Microsoft.Reliability", "CA2000:DisposeObjectsBeforeLosingScope", Justification = "Disposed through Linq")]
        [ExcludeFromCodeCoverage]
        public static List<SendToMenuItem> GetSendToMenuItemsFromRegistry()
        {
            var menuItems = new List<SendToMenuItem>();
            using (RegistryKey key = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32))
            using (RegistryKey mainkey = key.OpenSubKey(_regPath))
            {
                // Return inmeadiate if the product subkey is null
                if (mainkey != null)
                {
                    foreach (var item in mainkey.GetSubKeyNames())
                    {
                        RegistryKey subKey = mainkey.OpenSubKey(item);
                        if (subKey != null)
                        {
                            // Caption is the text after the last backslash of the full key name,
                            // e.g. ...\SendTo\Viewer gives Viewer; absent Arguments or lookup
                            // values become null.
                            menuItems.Add(new SendToMenuItem
                            {
                                Caption = subKey.Name.Substring(subKey.Name.LastIndexOf('\\') + 1),
                                Arguments = (string)subKey.GetValue("Arguments"),
                                ExePath = GetExPath((string)subKey.GetValue("ExeRegistryLocation"), (string)subKey.GetValue("ExeValueName"))
                            });
                            subKey.Close();
                        }
                    }
                }
            }
            // Empty when the SendTo key is absent.
            return menuItems;
        }

        [ExcludeFromCodeCoverage]
        public void Invoke(List<string> dropFileNames)
        {
            string filename;
            // The writer is disposed before the process starts, so the list is flushed to disk by
            // the time the program reads it.
            using (var sw = new StreamWriter(WindowsOSHelper.CreateTempFile(out filename)))
            {
                // One file name per line, in list order.
                dropFileNames.ForEach(sw.WriteLine);
            }

            //This is used by arguments to be send as parameter, so put filename in place first.
            var args = Arguments;

            // Arguments is a composite format string: with "/list {0}" and a temp file
            // C:\Temp\a.tmp the program gets /list C:\Temp\a.tmp; literal braces must be doubled.
            args = string.Format(args, filename);
            // Process.Start does not wait for the program, and the temp file is left in place.
            System.Diagnostics.Process.Start(ExePath, args);
        }

        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "No need for the code to throw")]
        [SuppressMessage("Microsoft.Performance", "CA1804:RemoveUnusedLocals", MessageId = "ex", Justification = "Temp solution")]
        [ExcludeFromCodeCoverage]
        private static String GetExPath(string exeRegistryLocation, string exeValueName)
        {
            // A null location makes OpenSubKey throw, which lands in the catch below like any
            // other failure.
            try
            {
                using (RegistryKey key = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32))
                using (RegistryKey mainkey = key.OpenSubKey(exeRegistryLocation))
                {
                    if (mainkey == null)
                    {
                        // Thrown only so the catch below turns a missing key into an empty path.
                        throw new RegkeyNotFound();
                    }
                    // A missing value gives null, which Show treats the same as empty.
                    return (string)mainkey.GetValue(exeValueName);
                }
            }
            catch (Exception)
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// The Modified on AF1 for SourceCode PDF need to be opend through Pdf Rendition reader 
        ///  in PDF viewer. For That here added one GetByCaption method.
        /// </summary>
        /// <param name="caption"></param>
        /// <returns></returns>
        [ExcludeFromCodeCoverage]
        public static SendToMenuItem GetByCaption(string caption)
        {
            List<SendToMenuItem> toMenuItems = SendToMenuItem.GetSendToMenuItemsFromRegistry();
            // Re-reads the registry on every call; the first item whose caption matches exactly
            // and case-sensitively wins, or null if none does.
            return toMenuItems.FirstOrDefault(menuItem => menuItem.Caption == caption);
        }
    }
}
