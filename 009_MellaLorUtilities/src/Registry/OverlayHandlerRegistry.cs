/*
 * Moves a Windows Explorer icon overlay handler ahead of the others, or back again, by renaming
 * its subkey under ShellIconOverlayIdentifiers in the 64-bit view of HKEY_LOCAL_MACHINE.
 * ForwardOverlayHandlerName gives the name one more leading space than the first subkey name the
 * registry returns. NormalizeOverlayHandlerName finds the padded subkey by its trimmed name and
 * renames it back. Each public method catches and logs its own exceptions instead of passing them
 * to the caller, and renaming needs the right to open the key for writing.
 */
using System;
using Microsoft.Win32;

namespace MellaLor.Utilities.Registry
{
    public static class OverlayHandlerRegistry
    {
        private const string ShellIconOverlayIdentifiersKey = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Explorer\ShellIconOverlayIdentifiers";

        public static void ForwardOverlayHandlerName(string overlayHandlerName)
        {
            try
            {
                // Registry64 is asked for explicitly, so a 32-bit process reaches the 64-bit key
                // rather than its redirected 32-bit copy.
                using (var localMachineKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64))
                {
                    using (var overlayIdentifierKey = localMachineKey.OpenSubKey(ShellIconOverlayIdentifiersKey, true))
                    {
                        // A missing overlay key or a missing handler subkey ends the method
                        // quietly: nothing is renamed and nothing is logged.
                        if (overlayIdentifierKey != null)
                        {
                            var maxNameSpacesCount = GetMaxSpacesCount(overlayIdentifierKey.GetSubKeyNames());
                            using (var overlayHandlerKey = overlayIdentifierKey.OpenSubKey(overlayHandlerName))
                            {
                                if (overlayHandlerKey != null)
                                {
                                    // Example: if the first subkey name is "  Other" (two leading
                                    // spaces), the handler "Mine" becomes "   Mine" with three
                                    // spaces, one more than that name has.
                                    var modifiedOverlayHandlerName = $"{string.Empty.PadLeft(maxNameSpacesCount + 1)}{overlayHandlerName}";
                                    overlayIdentifierKey.RenameSubKey(overlayHandlerName, modifiedOverlayHandlerName);
                                    Context.Current.Logger.InfoFormat("Successfully renamed '{0}' to '{1}' overlay identifier.", overlayHandlerName, modifiedOverlayHandlerName);
                                    return;
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Context.Current.Logger.Error($"Failed to make {overlayHandlerName} overlay handler first in the list.", ex);
            }
        }

        public static void NormalizeOverlayHandlerName(string overlayHandlerName)
        {
            try
            {
                using (var localMachineKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64))
                {
                    using (var overlayIdentifierKey = localMachineKey.OpenSubKey(ShellIconOverlayIdentifiersKey, true))
                    {
                        if (overlayIdentifierKey != null)
                        {
                            // The match is on trimmed names, so the handler is found whatever
                            // padding it was given, and a name that was never padded matches
                            // itself.
                            var overlayHandlerSpacingName = GetSpacingOverlayName(overlayIdentifierKey.GetSubKeyNames(), overlayHandlerName);
                            if (overlayHandlerSpacingName != null)
                            {
                                using (var overlayHandlerKey = overlayIdentifierKey.OpenSubKey(overlayHandlerSpacingName))
                                {
                                    if (overlayHandlerKey != null)
                                    {
                                        overlayIdentifierKey.RenameSubKey(overlayHandlerSpacingName, overlayHandlerName);
                                        Context.Current.Logger.InfoFormat("Successfully renamed '{0}' to '{1}' overlay identifier.", overlayHandlerSpacingName, overlayHandlerName);
                                        return;
                                    }
                                }
                            }                            
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Context.Current.Logger.Error($"Failed to normalize {overlayHandlerName} overlay handler name.", ex);
            }
        }

        public static int GetOverlayHandlersCount()
        {
            try
            {
                using (var localMachineKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64))
                {
                    using (var overlayIdentifierKey = localMachineKey.OpenSubKey(ShellIconOverlayIdentifiersKey))
                    {
                       // The key is opened read-only here; a missing key counts as zero handlers,
                       // and so does any exception below.
                       return overlayIdentifierKey?.SubKeyCount ?? 0;
                    }
                }
            }
            catch (Exception ex)
            {
                Context.Current.Logger.Error("Failed to get overlay handlers count.", ex);
                return 0;
            }
        }

        /// <summary>
        /// Only the first name in the array is inspected, and TrimStart strips any leading
        /// whitespace, not only spaces. Example: "  A" has length 3 and trims to length 1, giving
        /// 2; an empty array gives 0.
        /// </summary>
        private static int GetMaxSpacesCount(string[] subkeys)
        {
            if (subkeys.Length > 0)
                return subkeys[0].Length - subkeys[0].TrimStart().Length;

            return 0;
        }

        private static string GetSpacingOverlayName(string[] subkeys, string overlayHandlerName)
        {
            foreach (var subkey in subkeys)
            {
                // The first subkey in enumeration order whose name, after trimming leading
                // whitespace, equals the handler name exactly (case-sensitive) is returned; null
                // when none matches.
                if (subkey.TrimStart().Equals(overlayHandlerName, StringComparison.InvariantCulture))
                {
                    return subkey;
                }
            }

            return null;
        }
    }
}
