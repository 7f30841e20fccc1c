/*
 * Writes and removes the Windows registry entries for a shell-folder COM class, keyed by the
 * braced GUID of the given Type. CreateRegEntries sets values on the class's existing ShellFolder
 * key under HKCR\CLSID. It then records the class ID under two HideDesktopIcons keys in HKLM,
 * creating those keys if they are absent. DeleteRegEntries reverses this: it first drops
 * RestrictedAttributes through RemoveRegRestrictions, then deletes the class ID values from both
 * HideDesktopIcons keys.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using Microsoft.Win32;

namespace MellaLor.ExplorerIntegration
{
    [ExcludeFromCodeCoverage]
    public class NSEInstaller
    {
        public static void CreateRegEntries(Type type)
        {
            // The "B" format gives the GUID wrapped in braces, the form used for subkey names
            // under CLSID.
            var extClassId = type.GUID.ToString("B");

            try
            {
                // Edit the shellfolder key.
                using (var nseKey = Registry.ClassesRoot.OpenSubKey("CLSID").OpenSubKey(extClassId).OpenSubKey("ShellFolder", true))
                {
                    // The CLSID entry and its ShellFolder subkey must already exist. Only values
                    // are written here, and any failure is passed to the caller.
                    SetRegValues(nseKey);
                    nseKey.Flush();
                }
            }
            catch (Exception)
            {
                throw;
            }

            // Runs only if the ShellFolder values were written without an exception.
            CreateHideDesktopIconKeys(Registry.LocalMachine, extClassId);
        }

        private static void CreateHideDesktopIconKeys(RegistryKey hklm, string classID)
        {
            try
            {
                // Opens the key for writing, or creates it when OpenSubKey returns null.
                // CreateSubKey returns a writable key, so both branches can set values.
                using (var hideDesktopIconsKey = hklm.OpenSubKey(@"Software\Microsoft\Windows\CurrentVersion\Explorer\HideDesktopIcons\ClassicStartMenu", true)
                                                 ?? hklm.CreateSubKey(@"Software\Microsoft\Windows\CurrentVersion\Explorer\HideDesktopIcons\ClassicStartMenu"))
                {
                    // An int argument is stored as a DWORD, so the class ID becomes a value named
                    // by the GUID with data 1.
                    hideDesktopIconsKey.SetValue(classID, 1);
                    hideDesktopIconsKey.Flush();
                }
            }
            catch (Exception)
            {
                throw;
            }

            try
            {
                // Same open-or-create pattern for the second start-menu variant, so the class ID
                // is registered under both keys.
                using (var hideDesktopIconsKey2 = hklm.OpenSubKey(@"Software\Microsoft\Windows\CurrentVersion\Explorer\HideDesktopIcons\NewStartPanel", true)
                                                  ?? hklm.CreateSubKey(@"Software\Microsoft\Windows\CurrentVersion\Explorer\HideDesktopIcons\NewStartPanel"))
                {
                    hideDesktopIconsKey2.SetValue(classID, 1);
                    hideDesktopIconsKey2.Flush();
                }
            }
            catch (Exception)
            {
                throw;
            }
        }

        private static void SetRegValues(RegistryKey nseKey)
        {
            // The number is written as a DWORD; the other three names are stored as empty string
            // values.
            nseKey.SetValue("RestrictedAttributes", 375);
            nseKey.SetValue("WantsParseDisplayName", "");
            nseKey.SetValue("WantsForDisplay", "");
            nseKey.SetValue("PinToNameSpaceTree", "");
        }

        public static void DeleteRegEntries(Type type)
        {
            // Any error in this step is swallowed inside RemoveRegRestrictions, so the
            // HideDesktopIcons cleanup still runs.
            RemoveRegRestrictions(type);

            var extClassId = type.GUID.ToString("B");

            using (var hideDesktopIconsKey = Registry.LocalMachine.OpenSubKey(@"Software\Microsoft\Windows\CurrentVersion\Explorer\HideDesktopIcons\ClassicStartMenu", true))
            {
                // Passing false means a missing value is ignored, but the key itself must be
                // openable.
                hideDesktopIconsKey.DeleteValue(extClassId, false);
            }

            using (var hideDesktopIconsKey = Registry.LocalMachine.OpenSubKey(@"Software\Microsoft\Windows\CurrentVersion\Explorer\HideDesktopIcons\NewStartPanel", true))
            {
                hideDesktopIconsKey.DeleteValue(extClassId, false);
            }
        }

        public static void RemoveRegRestrictions(Type type)
        {
            try
            {
                var extClassId = type.GUID.ToString("B");
                using (var nseKey = Registry.ClassesRoot.OpenSubKey("CLSID").OpenSubKey(extClassId).OpenSubKey("ShellFolder", true))
                {
                    // Without a second argument, DeleteValue throws when the value is missing; the
                    // catch below turns that case into a no-op.
                    nseKey.DeleteValue("RestrictedAttributes");
                    nseKey.Flush();
                }
            }
            catch (Exception)
            {
                // Just means key already deleted, or never existed.
            }
        }
    }
}
