/*
 * Supplies the Explorer namespace-extension presenter for folders of the DAV product family: it
 * picks each folder's icon from its metadata type and handles COM registration. The COM register
 * and unregister hooks handle this presenter under the DAV family and, in the same call, the
 * ShellIntegration SendTo extension, so one registration installs or removes both. CreateInstance
 * lets the base class build child presenters of this same concrete type, and the GUID property
 * must stay equal to the Guid attribute.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.InteropServices;
using LogicNP.EZNamespaceExtensions;
using MellaLor.ExplorerIntegration.Presenters;
using MellaLor.Utilities;
using MellaLor.Utilities.Helpers;
using MellaLor.Utilities.Registry;
using MellaLor.Utilities.Services;

namespace MellaLor.ExplorerIntegration.Orion
{
    [ComVisible(true), Guid("669B98C1-856B-4825-877E-8AAA005B4D9A")]
    // ReSharper disable once InconsistentNaming
    public class OrionFolderItemPresenter : FolderItemPresenter
    {
        public OrionFolderItemPresenter()
        {
        }

        public OrionFolderItemPresenter(IContentManagerService service, string fullPath)
            : base(service, fullPath)
        {
        }

        public OrionFolderItemPresenter(IContentManagerService service, IOModel model)
            : base(service, model)
        {
        }

        #region COM Registration

        [ComRegisterFunction]
        private static void Register(Type type)
        {
            // Registering the presenter first and then the SendTo extension means a single COM
            // registration of this assembly sets up both shell entry points.
            FolderItemPresenter.RegisterBase(typeof (OrionFolderItemPresenter), PaProductFamily.DAV);
            ShellIntegration.Register(typeof (ShellIntegration));
        }

        [ComUnregisterFunction]
        private static void Unregister(Type type)
        {
            // Mirrors Register in the same order, so unregistering removes the presenter and the
            // SendTo extension together.
            FolderItemPresenter.UnregisterBase(typeof (OrionFolderItemPresenter), PaProductFamily.DAV);
            ShellIntegration.UnRegister(typeof (ShellIntegration));
        }

        #endregion

        public override Guid GUID
        {
            get
            {
                // Must match the class's Guid attribute; if the two differ, the registered COM
                // class and the identity the presenter reports no longer agree.
                return new Guid("669B98C1-856B-4825-877E-8AAA005B4D9A");
            }
        }

        [ExcludeFromCodeCoverage]
        public override Product Product
        {
            get
            {
                // Resolves through the full product table rather than the installed-products list
                // used by ShellIntegration.
                return PaProducts.GetProducts()[PaProductFamily.DAV];
            }
        }

        public override FolderItemPresenter CreateInstance(IContentManagerService service, IOModel model)
        {
            // Factory used when the base creates presenters for child items, so children of this
            // folder also get Orion icon handling.
            return new OrionFolderItemPresenter(service, model);
        }

        public override void GetIconFileAndIndex(GetIconFileAndIndexEventArgs e)
        {
            // A failure in the type lookup or the system-folder call is only logged, and e keeps
            // whatever fields were set before the throw.
            try
            {
                if (IsRoot)
                {
                    e.IconExtractMode = IconExtractMode.FromFile;
                    e.IconFile = _iconAssemblyPath;
                }

                // Branches that read from the icon assembly set an explicit index, while the
                // system-folder branches leave e.IconIndex as it came in.
                switch (Model.Type)
                {
                    case MetaDataTypes.DAVOrionCaseFolder:
                        e.IconExtractMode = IconExtractMode.FromFile;
                        e.IconFile = _iconAssemblyPath;
                        // Only case folders change icon with connection state: a disconnected one
                        // gets -103, a connected one gets the shared -108 used by the other custom
                        // folder types.
                        e.IconIndex = Model.IsDisconnected ? -103 : -108;
                        break;

                    case MetaDataTypes.DAVOrionDefaultFolder:
                    case MetaDataTypes.DAVSafeBoxDefaultFolder:
                        e.IconExtractMode = IconExtractMode.FromFile;
                        e.IconFile = _iconAssemblyPath;
                        e.IconIndex = -108;
                        break;

                    case MetaDataTypes.DAVOrionWorkSpaceFolder:
                        e.IconExtractMode = IconExtractMode.FromFile;
                        e.IconFile = _iconAssemblyPath;
                        e.IconIndex = -108;
                        break;

                    case MetaDataTypes.DAVExpertExpertFolder:
                        e.IconExtractMode = IconExtractMode.FromFile;
                        e.IconFile = _iconAssemblyPath;
                        e.IconIndex = -108;
                        break;

                    case MetaDataTypes.DAVOrionSafeBoxCategory:
                        // Safe-box categories, generic case folders, disabled and root case items
                        // and unknown types all draw their icon from the system folder rather than
                        // the icon assembly.
                        e.IconExtractMode = IconExtractMode.FromSystemFolder;
                        e.IconFile = WindowsOSHelper.GetSystemFolder();
                        break;

                    case MetaDataTypes.DAVOrionGenericCaseFolder:
                        e.IconExtractMode = IconExtractMode.FromSystemFolder;
                        e.IconFile = WindowsOSHelper.GetSystemFolder();
                        break;

                    case MetaDataTypes.DAVLitigationCaseFolder:
                        e.IconExtractMode = IconExtractMode.FromFile;
                        e.IconFile = _iconAssemblyPath;
                        e.IconIndex = -108;
                        break;

                    case MetaDataTypes.DAVLitigationDefaultFolder:
                        e.IconExtractMode = IconExtractMode.FromFile;
                        e.IconFile = _iconAssemblyPath;
                        e.IconIndex = -108;
                        break;

                    case MetaDataTypes.DAVOrionCaseDisabled:
                    case MetaDataTypes.DAVOrionCaseRoot:
                        e.IconExtractMode = IconExtractMode.FromSystemFolder;
                        e.IconFile = WindowsOSHelper.GetSystemFolder();
                        break;
                    
                    default:
                        e.IconExtractMode = IconExtractMode.FromSystemFolder;
                        e.IconFile = WindowsOSHelper.GetSystemFolder();
                        break;
                }
            }
            catch (Exception exception)
            {
                // The error goes to the log instead of being rethrown, so the shell still gets an
                // answer and shows whatever e holds.
                _logger.Error("Can't get icon file and index.", exception);
            }
        }
    }
}
