/*
 * Connects the WB product to Windows Explorer in two ways: a Send To target that uploads dropped
 * files to a cloud folder, and a namespace folder presenter that shows WB items and picks their
 * icons. When files are dropped, ShellIntegration asks the user for a destination, builds one add
 * request per file and hands the batch to the shared content manager service.
 * WorkbenchFolderItemPresenter's COM register and unregister hooks also register and unregister
 * ShellIntegration, so both extensions are installed and removed together.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using LogicNP.EZShellExtensions;
using LogicNP.EZNamespaceExtensions;
using MellaLor.Utilities;
using MellaLor.Utilities.ElvoLix.Files;
using MellaLor.Utilities.Registry;
using MellaLor.Utilities.Services;
using MellaLor.Utilities.UI;
using MellaLor.Utilities.Helpers;

using File = System.IO.File;
using Path = System.IO.Path;
using FolderItemPresenter = MellaLor.ExplorerIntegration.Presenters.FolderItemPresenter;
using IOModel = MellaLor.ExplorerIntegration.Presenters.IOModel;
using IContentManagerService = MellaLor.Utilities.Services.IContentManagerService;
using PaProducts = MellaLor.Utilities.Registry.PaProducts;

namespace MellaLor.ExplorerIntegration.Workbench
{
    /// <summary>
    /// The Send To description comes from AttributeEx, so the menu entry shows the installed WB
    /// product's display name.
    /// </summary>
    [AttributeEx]
    [ComVisible(true)]
    [Guid("FBE89B48-0287-4EDC-A1C3-31496F56A727")]
    public class ShellIntegration : SendToExtension
    {
        /// <summary>
        /// Every drag entering the target is offered Copy, whatever the files are.
        /// </summary>
        protected override DragDropEffects OnDragEnter(DragDropEventArgs e)
        {
            return DragDropEffects.Copy;
        }

        /// <summary>
        /// A drop runs in this order: read Files, ask for a destination folder, build one request
        /// per file, then send all requests in one call. The method returns None on every path,
        /// including a successful upload.
        /// </summary>
        protected override DragDropEffects OnDragDrop(DragDropEventArgs e)
        {
            try
            {
                var files = Files;
                var path = string.Empty;
                // The dialog is built inside the try block, so any failure while building or
                // showing it ends in the warning-and-log handler.
                using (var dlg = new BrowseDialog(PaProducts.GetInstalledProducts()[PaProductFamily.WB].DisplayName, PaProductFamily.WB, Context.Current.ContentManagerService, false))
                {
                    var result = dlg.ShowDialog();
                    if (result == DialogResult.OK)
                    {
                        // The path stays empty unless the user confirms with OK.
                        path = dlg._selectedPath;
                    }                    
                }

                // Cancelling, or confirming with an empty selection, ends the drop without sending
                // anything.
                if (string.IsNullOrEmpty(path))
                {
                    return DragDropEffects.None;
                }

                var requests = new List<FileMoveRequest>();
                foreach (var file in files)
                {
                    // Each file keeps only its name under the chosen folder. For example, path
                    // "Cases\A" and file "C:\tmp\x.pdf" give Path.Combine "Cases\A\x.pdf", which
                    // is then passed to CloudPath.HttpPath.
                    var request = new FileMoveRequest
                    {
                        Action = FileAction.Add,
                        Type = WindowsOSHelper.GetIOType(file),
                        CreationDate = File.GetCreationTime(file),
                        Destination = CloudPath.HttpPath(Path.Combine(path, Path.GetFileName(file))),
                        Source = file,
                        UploadSnapshotAction = UploadSnapshotAction.SourceOnly,
                        UploadFailureDirectory = FolderLocations.FailedUploadFolder
                    };

                    requests.Add(request);
                }

                // This guard skips the service call when Files yields no entries.
                if (requests.Count > 0)
                {
                    Context.Current.ContentManagerService.SendFiles(requests, false);
                }
            }
            catch (Exception ex)
            {
                // Any exception from the dialog, the file metadata reads or SendFiles shows one
                // generic upload warning, then logs the details.
                PaMessageBox.ShowWarning(UserMessages.FileUploadError());
                Context.Current.Logger.Error("Failed to upload.", ex);
            }

            return DragDropEffects.None; 
        }

        /// <summary>
        /// This method is called from WorkbenchFolderItemPresenter's COM register function. It
        /// registers the extension and sets its default icon from this assembly's file at index
        /// -32512.
        /// </summary>
        public static void Register(Type t)
        {
            RegisterExtension(typeof(ShellIntegration));
            RegisterDefaultIcon(typeof(ShellIntegration), Assembly.GetExecutingAssembly().Location, -32512);
        }

        /// <summary>
        /// This mirrors Register and is called from the presenter's unregister function.
        /// </summary>
        public static void UnRegister(Type t)
        {
            UnRegisterExtension(typeof(ShellIntegration));
        }
    }

    /// <summary>
    /// The display name is looked up from the installed products each time the attribute is
    /// constructed.
    /// </summary>
    internal class AttributeEx : SendToDescriptionAttribute
    {
        public AttributeEx()
            : base(PaProducts.GetInstalledProducts()[PaProductFamily.WB].DisplayName)
        {
        }
    }

    [ComVisible(true)]
    [Guid("EB9113A1-603E-419B-9018-D89D5A3C0D02")]
    public class WorkbenchFolderItemPresenter : FolderItemPresenter
    {
        /// <summary>
        /// This is a cast numeric value, not a named enum member; the system folder icon cases use
        /// it as their extract mode.
        /// </summary>
        private const IconExtractMode SystemFolderIconExtractMode = (IconExtractMode)4;

        /// <summary>
        /// The parameterless constructor points the model at RootPath, so an instance created this
        /// way represents the root folder.
        /// </summary>
        public WorkbenchFolderItemPresenter()
        {
            Model.FullPath = RootPath;
        }

        public WorkbenchFolderItemPresenter(IContentManagerService service, string fullPath)
            : base(service, fullPath)
        {
        }

        /// <summary>
        /// CreateInstance uses this overload to wrap a child item's model.
        /// </summary>
        public WorkbenchFolderItemPresenter(IContentManagerService service, IOModel model)
            : base(service, model)
        {
        }

        /// <summary>
        /// The WB folder presenter is registered first, then the Send To extension. Unregister
        /// removes them in the same order.
        /// </summary>
        [ComRegisterFunction]
        static void Register(Type type)
        {
            RegisterBase(typeof(WorkbenchFolderItemPresenter), PaProductFamily.WB);

            ShellIntegration.Register(typeof(ShellIntegration));
        }

        [ComUnregisterFunction]
        static void Unregister(Type type)
        {
            UnregisterBase(typeof(WorkbenchFolderItemPresenter), PaProductFamily.WB);
            
            ShellIntegration.UnRegister(typeof(ShellIntegration));
        }
        
        public override Guid GUID
        {
            // This value must match the Guid attribute on the class.
            get { return new Guid("EB9113A1-603E-419B-9018-D89D5A3C0D02"); }
        }

        [ExcludeFromCodeCoverage]
        public override Product Product
        {
            // This reads GetProducts, while the dialog title and the Send To description read
            // GetInstalledProducts.
            get { return PaProducts.GetProducts()[PaProductFamily.WB]; }
        }

        /// <summary>
        /// Child items are created through this factory, so they are also
        /// WorkbenchFolderItemPresenter instances.
        /// </summary>
        public override FolderItemPresenter CreateInstance(IContentManagerService service, IOModel model)
        {
            return new WorkbenchFolderItemPresenter(service, model);
        }

        /// <summary>
        /// Icons come from one of two sources. Custom icons use this assembly's file with negative
        /// indexes, which shell icon lookup treats as resource identifiers. Other folder icons use
        /// the system folder path with SystemFolderIconExtractMode.
        /// </summary>
        public override void GetIconFileAndIndex(GetIconFileAndIndexEventArgs e)
        {
            try
            {
                // The root only sets the mode and file here; the switch below still runs on
                // Model.Type.
                if (IsRoot)
                {
                    e.IconExtractMode = IconExtractMode.ExplicitIconFileAndIndex;
                    e.IconFile = _iconAssemblyPath;
                }

                switch (Model.Type)
                {
                    case MetaDataTypes.MetaData:
                        e.IconExtractMode = IconExtractMode.ExplicitIconFileAndIndex;
                        e.IconFile = _iconAssemblyPath;
                        // Metadata items switch icons on connection state: -103 when
                        // Model.IsDisconnected is true, otherwise -102.
                        e.IconIndex = (Model.IsDisconnected ? -103 : -102);
                        break;
                    case MetaDataTypes.CaseFolder:
                        e.IconExtractMode = IconExtractMode.ExplicitIconFileAndIndex;
                        e.IconFile = _iconAssemblyPath;
                        e.IconIndex = -101;
                        break;
                    case MetaDataTypes.CaseBackupFolder:
                        e.IconExtractMode = SystemFolderIconExtractMode;
                        e.IconFile = WindowsOSHelper.GetSystemFolder();
                        break;
                    case MetaDataTypes.IndividualTaxFolder:
                        e.IconExtractMode = IconExtractMode.ExplicitIconFileAndIndex;
                        e.IconFile = _iconAssemblyPath;
                        e.IconIndex = -106;
                        break;
                    case MetaDataTypes.IndividualTaxBackupFolder:
                        e.IconExtractMode = IconExtractMode.ExplicitIconFileAndIndex;
                        e.IconFile = _iconAssemblyPath;
                        e.IconIndex = -104;
                        break;
                    case MetaDataTypes.BusinessTaxFolder:
                        e.IconExtractMode = IconExtractMode.ExplicitIconFileAndIndex;
                        e.IconFile = _iconAssemblyPath;
                        e.IconIndex = -104;
                        break;
                    case MetaDataTypes.BusinessTaxBackupFolder:
                        e.IconExtractMode = IconExtractMode.ExplicitIconFileAndIndex;
                        e.IconFile = _iconAssemblyPath;
                        e.IconIndex = -106;
                        break;
                    case MetaDataTypes.ExchangeFolder:
                        e.IconExtractMode = IconExtractMode.ExplicitIconFileAndIndex;
                        e.IconFile = _iconAssemblyPath;
                        e.IconIndex = -107;
                        break;
                    // These two types, like the default case, fall back to the system folder icon.
                    case MetaDataTypes.CaseAndTaxFolder:
                    case MetaDataTypes.ApplicationFolder:
                        e.IconExtractMode = SystemFolderIconExtractMode;
                        e.IconFile = WindowsOSHelper.GetSystemFolder();
                        break;
                    default:
                        e.IconExtractMode = SystemFolderIconExtractMode;
                        e.IconFile = WindowsOSHelper.GetSystemFolder();
                        break;
                }
            }
            catch (Exception ex)
            {
                // suppress error, just in case it is cause an exception, to prevent the Explorer window from hanging
                _logger.Error("Can't get icon file and index.", ex);
            }
        }
    }
}
