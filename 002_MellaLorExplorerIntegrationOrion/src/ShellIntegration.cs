/*
 * Adds a SendTo menu entry that uploads the dropped files into a folder the user picks from the
 * DAV content store. A static constructor runs once before any use. It reads the current display
 * name and the last-written menu item name from the 32-bit current-user registry view, and when
 * they differ it renames the matching SendTo file and records the new name. On a drop the handler
 * checks that the content service is online, asks for a destination folder in a browse dialog,
 * turns each file into an upload request and hands the batch to the content manager service.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using LogicNP.EZShellExtensions;
using Microsoft.Win32;
using MellaLor.ExplorerIntegration.Presenters;
using MellaLor.Utilities;
using MellaLor.Utilities.Helpers;
using MellaLor.Utilities.ElvoLix.Files;
using MellaLor.Utilities.ElvoLix.Notifications;
using MellaLor.Utilities.Registry;
using MellaLor.Utilities.Services;
using MellaLor.Utilities.UI;
using DragDropEffects = System.Windows.Forms.DragDropEffects;
using SpecialFolder = System.Environment.SpecialFolder;

namespace MellaLor.ExplorerIntegration.Orion
{
    [AttributeEx]
    [ComVisible(true), Guid("A0972A17-E4DB-4A42-B9AD-2970C5352848")]
    // ReSharper disable once InconsistentNaming
    public class ShellIntegration : SendToExtension
    {
        /// <summary>
        /// Each subkey under this path describes one product; the subkey whose ProductFamily value
        /// equals the DAV family name is the one read and written.
        /// </summary>
        private const string Prdpath = @"Software\Minerex West\PA\SupportedProducts";
        private const string ProductFamily = "ProductFamily";
        /// <summary>
        /// Initial text only; the static constructor replaces it with the registry value, or with
        /// the same default text when the lookup fails.
        /// </summary>
        public static string DisplayName = "Minerex Calleria Concourse";


        static ShellIntegration()
        {
            DisplayName = GetRegValue("DisplayName");

            var menuItemName = GetRegValue("MenuItemName");

            try
            {
                // When the names already match, nothing is renamed and the registry is left
                // untouched.
                if (DisplayName != menuItemName)
                {
                    foreach (var file in Directory.GetFiles(Environment.GetFolderPath(SpecialFolder.SendTo)))
                    {
                        if (Path.GetFileNameWithoutExtension(file) == menuItemName)
                        {
                            // Copy with overwrite followed by delete acts as a rename that
                            // replaces any file already at the target name; only the first file
                            // whose base name matches is handled.
                            File.Copy(file, Path.Combine(Path.GetDirectoryName(file), DisplayName + ".ShellIntegration"), true);
                            File.Delete(file);
                            break;
                        }
                    }

                    // Runs even when no matching SendTo file was found, so the stored name follows
                    // DisplayName and the comparison passes on the next start.
                    SetRegValue("MenuItemName", DisplayName);
                }
            }
            catch (Exception e)
            {
                Context.Current.Logger.Error("Failed to change the menu item name.", e);
            }
        }

        /// <summary>
        /// Returns the default text when the product path or a DAV subkey is missing or any error
        /// occurs, and returns the raw value, which may be null, when a DAV subkey lacks the
        /// requested value.
        /// </summary>
        private static string GetRegValue(string regKey)
        {
            string value = "Minerex Calleria Concourse";


            try
            {
                // there are three view, registry, registry32 and registry64. we need to access
                // by registry 32 because we need to read it as a 32 bit program not 64.

                using (RegistryKey localKey = RegistryKey.OpenBaseKey(RegistryHive.CurrentUser, RegistryView.Registry32))
                {
                    using (RegistryKey regKeyRoot = localKey.OpenSubKey(Prdpath, false))
                    {
                        if (regKeyRoot != null)
                        {
                            string[] subkeyNames = regKeyRoot.GetSubKeyNames();

                            foreach (var name in subkeyNames)
                            {
                                using (RegistryKey productKey = regKeyRoot.OpenSubKey(name))
                                {
                                    // Only the first DAV subkey found is read. A subkey without a
                                    // ProductFamily value makes the Equals call throw, which ends
                                    // in the catch with the default text.
                                    if (productKey != null && productKey.GetValue(ProductFamily).Equals(PaProductFamily.DAV.ToString()))
                                    {
                                        value = (string) productKey.GetValue(regKey);
                                        return value;
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Context.Current.Logger.Error("Failed to get current name for menu item.", e);
            }

            return value;
        }

        private static void SetRegValue(string regKey, string name)
        {
            try
            {
                // there are three view, registry, registry32 and registry64. we need to access
                // by registry 32 because we need to read it as a 32 bit program not 64.

                using (RegistryKey localKey = RegistryKey.OpenBaseKey(RegistryHive.CurrentUser, RegistryView.Registry32))
                {
                    // CreateSubKey opens the product path writable and creates it if absent,
                    // though a freshly created path has no product subkeys to update.
                    using (RegistryKey regKeyRoot = localKey.CreateSubKey(Prdpath, RegistryKeyPermissionCheck.ReadWriteSubTree))
                    {
                        if (regKeyRoot != null)
                        {
                            string[] subkeyNames = regKeyRoot.GetSubKeyNames();
                            foreach (var subName in subkeyNames)
                            {
                                using (RegistryKey productKey = regKeyRoot.OpenSubKey(subName, true))
                                {
                                    if (productKey != null && productKey.GetValue(ProductFamily).Equals(PaProductFamily.DAV.ToString()))
                                    {
                                        // Written on each DAV subkey found. Nothing is written
                                        // when no DAV subkey
                                        // exists.
                                        productKey.SetValue(regKey, name);
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Context.Current.Logger.Error("Failed to get current name for the menu item.", e);
            }
        }

        protected override DragDropEffects OnDragEnter(DragDropEventArgs e)
        {
            // Every drag is accepted as a copy, so the drop handler is always reached whatever the
            // data type.
            return DragDropEffects.Copy;
        }

        protected override DragDropEffects OnDragDrop(DragDropEventArgs e)
        {
            try
            {
                var files = Files;

                var folderPath = string.Empty;
                // The offline check comes before the browse dialog, because the dialog lists
                // folders from the same content service.
                if (Context.Current.ContentManagerService.ConnectionStatus != ConnectionStatus.Online)
                {
                    PaMessageBox.ShowError(DisplayName + Context.Current.GetResourceByKey("DAV.Explorer.Orion.ShellIntegration.OnDragDrop.Offline.Text"), DisplayName, System.Windows.Forms.MessageBoxButtons.OK);
                    return DragDropEffects.None;
                }

                using (var dialog = new BrowseDialog(PaProducts.GetInstalledProducts()[PaProductFamily.DAV].DisplayName, PaProductFamily.DAV, Context.Current.ContentManagerService, false))
                {
                    var result = dialog.ShowDialog();
                    if (result == System.Windows.Forms.DialogResult.OK)
                    {
                        // Stays empty when the dialog is cancelled, and the empty check below then
                        // ends the drop with nothing uploaded.
                        folderPath = dialog._selectedPath;
                    }
                }


                if (string.IsNullOrEmpty(folderPath))
                {
                    return DragDropEffects.None;
                }


                var requestList = new List<FileMoveRequest>();
                foreach (var file in files)
                {
                    // The destination joins the chosen folder with the file's name, for example
                    // folder Cases\A and file C:\docs\x.pdf give Cases\A\x.pdf, which is then
                    // converted by CloudPath.HttpPath.
                    requestList.Add(new FileMoveRequest
                    {
                        Action = FileAction.Upload,
                        Type = file.GetIOType(),
                        CreationDate = File.GetCreationTime(file),
                        Destination = CloudPath.HttpPath(Path.Combine(folderPath, Path.GetFileName(file))),
                        Source = file,
                        UploadSnapshotAction = UploadSnapshotAction.Ignore,
                        UploadFailureDirectory = FolderLocations.FailedUploadFolder
                    });
                }

                if (requestList.Count > 0)
                {
                    // Sent as one batch; an empty drop skips the call entirely.
                    Context.Current.ContentManagerService.SendFiles(requestList, false);
                }
            }
            catch (Exception exception)
            {
                PaMessageBox.ShowError(Context.Current.GetResourceByKey("DAV.Explorer.Orion.ShellIntegration.OnDragDrop.Error.Text"), DisplayName, System.Windows.Forms.MessageBoxButtons.OK);
                Context.Current.Logger.Error("Failed to upload.", exception);
            }

            // None is returned on every path, including a successful upload, so the shell never
            // moves or deletes the source files itself.
            return DragDropEffects.None;
        }

        public static void Register(Type t)
        {
            RegisterExtension(typeof (ShellIntegration));
            // The default icon is read from this assembly's own file at resource index -32512.
            RegisterDefaultIcon(typeof (ShellIntegration), Assembly.GetExecutingAssembly().Location, -32512);
        }

        public static void UnRegister(Type t)
        {
            UnRegisterExtension(typeof (ShellIntegration));
        }
    }

    // ReSharper disable UnusedParameter.Local
    internal class AttributeEx : SendToDescriptionAttribute
        // ReSharper restore UnusedParameter.Local
    {
        /// <summary>
        /// The SendTo description is the installed DAV product's display name, looked up whenever
        /// the attribute is built rather than fixed at compile time.
        /// </summary>
        public AttributeEx() : base(PaProducts.GetInstalledProducts()[PaProductFamily.DAV].DisplayName)
        {
        }
    }
}
