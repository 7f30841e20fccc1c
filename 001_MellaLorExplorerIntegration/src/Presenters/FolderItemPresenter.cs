/*
 * Presents a folder, or the product root, inside Windows Explorer as a shell namespace folder
 * built on EZNamespaceExtensions' NSEFolder, backed by an IOModel and a remote
 * IContentManagerService. Explorer calls the overrides for attributes, children, columns, display
 * names, menus, drag and drop, common-dialog events and item serialization. Children are looked up
 * and cached through the shared Context.Current.NSEFactory, while downloads, uploads, moves and
 * deletes go through the service. Init must run before most members are used; it stores the
 * service and model and records each distinct root instance in Context.Current.RootFolders. Menu
 * building and menu execution are tied together only by the verb strings below, and subclasses
 * supply GUID, Product and CreateInstance, which deserialization relies on.
 */
namespace MellaLor.ExplorerIntegration.Presenters
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Diagnostics.CodeAnalysis;
    using System.Drawing;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Reflection;
    using System.Runtime.InteropServices;
    using System.Text.RegularExpressions;
    using System.Threading;
    using System.Windows.Forms;

    using LogicNP.EZNamespaceExtensions;

    using log4net;

    using MellaLor.ExplorerIntegration.Helpers;
    using MellaLor.Utilities;
    using MellaLor.Utilities.ComUtils;
    using MellaLor.Utilities.Extensions;
    using MellaLor.Utilities.Helpers;
    using MellaLor.Utilities.Logger;
    using MellaLor.Utilities.NamespaceExtensions;
    using MellaLor.Utilities.ElvoLix.Files;
    using MellaLor.Utilities.ElvoLix.Notifications;
    using MellaLor.Utilities.ElvoLix.ResourceMapping;
    using MellaLor.Utilities.Registry;
    using MellaLor.Utilities.Services;
    using MellaLor.Utilities.UI;
    using MellaLor.Win32;

    using Constants = MellaLor.Utilities.NamespaceExtensions.Constants;
    using Context = MellaLor.ExplorerIntegration.Context;

    /// <summary>
    /// Represents a folder in the ElvoLixClient
    /// Must be a class since it is serialized
    /// </summary>
    public abstract class FolderItemPresenter : NSEFolder, IPresenterItem
    {
        /// <summary>
        /// Verb that GetMenuItems gives the version-history item and that OnExecuteMenuItem
        /// compares against, so the two uses must stay the same string.
        /// </summary>
        private const string _versionHistVerb = "GoToVersionHistory";

        /// <summary>
        /// Verb of the Refresh item inserted near the top of folder menus; OnExecuteMenuItem
        /// matches it to refresh either the selected folders or this folder.
        /// </summary>
        private const string _refreshVerb = "RefreshFolderItem";

        /// <summary>
        /// Verb of the attach-to-email item; OnExecuteMenuItem matches it and starts the
        /// download-and-mail work on a separate STA thread.
        /// </summary>
        private const string _attachToEmailVerb = "AttachToEmail";

        /// <summary>
        /// File items captured by OnSelectionChanged while hosted in an open or unknown common
        /// dialog. Each entry has had CreateEmptyFile called on it and gets DeleteEmptyFile before
        /// the list is cleared, and OnOpenDialogOkClicked downloads every entry when the dialog's
        /// OK is pressed.
        /// </summary>
        private List<FileItemPresenter> _selectedFileItems = new List<FileItemPresenter>();

        // Used to add verbs for the "Send to" submenu.
        private const string _sendToMarker = "TRSENDTO_B03248ECBA4B4490A12AE80A21611B61_";

        // Email attachments should not exceed this value in bytes, 20 megabytes.
        private const long _fileAttachmentLimit = 20480000;

        // separate this out for mockibility in test
        protected WindowsOSHelper _osHelper;

        // Separate from above for mocking in testing as well
        protected IContentManagerService _service;

        /// <summary>
        /// Taken from Context.Current in Init, so it stays unset when the parameterless constructor
        /// takes its registration branch. Most overrides log through it and return a neutral value
        /// instead of letting an exception reach Explorer.
        /// </summary>
        protected ILog _logger;

        /// <summary>
        /// Backing field for RootPath, filled on the first read and reused afterwards.
        /// </summary>
        private string _rootPath;

        /// <summary>
        /// Format identifier stamped on every entry of Columns; GetColumnValueEx answers only for
        /// columns that carry this same identifier.
        /// </summary>
        private static readonly Guid _folderGuid = new Guid("B725F130-47EF-101A-A5F1-02608C9EEBAC");

        /// <summary>
        /// Icon resource library expected next to the executing assembly; used as the IconFile for
        /// the disconnected overlay and for every target info, addressed by negative resource
        /// indices.
        /// </summary>
        protected static readonly string _iconAssemblyPath =
            Path.Combine(
                Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location),
                "MellaLor.ExplorerIntegration.Icons.dll");

        /// <summary>
        /// Static, so one lock serializes the check-and-add on Context.Current.RootFolders across
        /// all instances and threads.
        /// </summary>
        private static readonly object _lockObject = new object();

        /// <summary>
        /// Null until IsOutlookInstalled first runs; the check is then done at most once per
        /// instance.
        /// </summary>
        private bool? _isOutlookInstalled = null;

        /// <summary>
        /// Per-instance guard for _service_UploadStatusChanged; Monitor.TryEnter lets a
        /// notification that arrives during a running refresh skip its own refresh instead of
        /// waiting in line.
        /// </summary>
        private readonly object _lockRefresh = new object();

        /// <summary>
        /// Cached answer of IsRoot, computed from Model on first read; Model only changes inside
        /// Init, so the cached value stays consistent.
        /// </summary>
        private bool? _isRoot;

        /// <summary>
        /// Static and shared by every folder instance: the time of the last completed Save As
        /// handling. Starting at DateTime.MinValue means the first save is never treated as a
        /// repeat.
        /// </summary>
        protected static DateTime _lastSaveAsTime = DateTime.MinValue;

        /// <summary>
        /// Used after the Outlook message window is displayed, to bring its inspector window in
        /// front of Explorer.
        /// </summary>
        [DllImport("User32.dll", EntryPoint = "SetForegroundWindow", ExactSpelling = true)]
        private static extern bool SetForegroundWindow(IntPtr hWnd);

        /// <summary>
        /// During RegisterBase or UnregisterBase only a bare root model is assigned, with no
        /// service, logger or root registration; otherwise Init runs with the service from
        /// Context.Current. Either way the model points at RootPath and carries
        /// Product.DisplayName, so the subclass's Product must be ready when this constructor runs.
        /// </summary>
        [ExcludeFromCodeCoverage]
        protected FolderItemPresenter()
        {
            // Set only for the duration of RegisterBase and UnregisterBase; this branch keeps
            // instances built then from reaching Context.Current.ContentManagerService or Init.
            if (_isRegisterInProcess)
            {
                Model = new IOModel
                            {
                                FullPath = RootPath,
                                Name = Product.DisplayName,
                                FileType = "File Folder"
                            };
            }
            else
            {
                Init(Context.Current.ContentManagerService,
                     new IOModel
                         {
                             FullPath = RootPath,
                             Name = Product.DisplayName,
                             FileType = "File Folder"
                         });
            }
        }

        /// <summary>
        /// Names the model after the last path segment, e.g. a full path ending in "\Audits" gives
        /// Name "Audits"; a path ending in a separator gives an empty name.
        /// </summary>
        [ExcludeFromCodeCoverage]
        protected FolderItemPresenter(IContentManagerService service, string fullPath)
            : this(service, new IOModel { FullPath = fullPath, Name = Path.GetFileName(fullPath) })
        {
        }

        /// <summary>
        /// All validation and root registration happen in Init.
        /// </summary>
        [ExcludeFromCodeCoverage]
        protected FolderItemPresenter(IContentManagerService service, IOModel model)
        {
            Init(service, model);
        }

        /// <summary>
        /// Stores the service and model after null checks, then, for a root whose path is not yet
        /// listed, adds this instance to Context.Current.RootFolders and creates the native folder.
        /// The logger is assigned first so it is available even when an argument exception is
        /// thrown.
        /// </summary>
        protected void Init(IContentManagerService service, IOModel model)
        {
            _logger = Context.Current.Logger;

            if (service == null)
            {
                throw new ArgumentNullException("service");
            }

            if (model == null)
            {
                throw new ArgumentNullException("model");
            }

            _service = service;
            // Must come before the IsRoot test below, because IsRoot reads Model and caches its
            // answer on the first call.
            Model = model;

            // If root folder is unique then store it. This is used for accessing ContentManagerService etc. 
            if (IsRoot && (!Context.Current.RootFolders.Exists(
                             folder => folder.Model.FullPath.Equals(
                                 Model.FullPath,
                                 StringComparison.InvariantCultureIgnoreCase))))
            {
                // Double-checked add: the unlocked Exists test avoids the lock in the usual case,
                // and the repeat inside the lock stops two threads adding the same path. Paths
                // compare case-insensitively, so "C:\A" and "c:\a" count as one root.
                // CreateNSEFolder still runs inside the lock even when the inner check finds the
                // root already listed.
                lock (_lockObject)
                {
                    if (!Context.Current.RootFolders.Exists(folder =>
                    folder.Model.FullPath.Equals(
                        Model.FullPath,
                        StringComparison.InvariantCultureIgnoreCase)))
                    {
                        Context.Current.RootFolders.Add(this);
                    }
                    
                    // Create windows native folders so that direct file operation can succeed.
                    WindowsOSHelper.CreateNSEFolder(model.FullPath, GUID);
                }
            }
        }

        #region Properties

        /// <summary>
        /// Assigned only by the constructors and Init; nearly every member reads it, so it must be
        /// set before Explorer calls in.
        /// </summary>
        public IOModel Model { get; private set; }

        /// <summary>
        /// Gets FileRepository root path.
        /// </summary>
        [ExcludeFromCodeCoverage] // no logic, no need to cover with tests
        public string RootPath
        {
            // Joins Constants.RootPathBase with the subclass's Product.LocalDisplayName and caches
            // the result, so later changes to the product name are not seen by this instance.
            get { return _rootPath ?? (_rootPath = Path.Combine(Constants.RootPathBase, Product.LocalDisplayName)); }
        }

        /// <summary>
        /// Gets possible installed locations of PA Explorer root.
        /// </summary>
        [ExcludeFromCodeCoverage] // no logic, no need to cover with tests
        public List<string> InstalledLocations
        {
            // Builds a new list on every read with the three forms under which the root can
            // appear: the file-system RootPath, the junction point behind a fixed shell path
            // prefix, and the bare junction point. GetNSETargetInfoEx and RefreshRootFolder both
            // iterate it.
            get
            {
                return new List<string>
                           {
                               RootPath,
                               @"::{20D04FE0-3AEA-1069-A2D8-08002B30309D}\" + JunctionPoint,
                               JunctionPoint,
                           };
            }
        }

        /// <summary>
        /// Gets the junction point where desktop points to myComputer/Root extension.
        /// </summary>
        [ExcludeFromCodeCoverage] // no logic, no need to cover with tests
        public string JunctionPoint
        {
            // The "B" format wraps the GUID in braces, giving "::{...}"; GetNSETargetInfoEx
            // recognises the junction entry by StartsWith on this exact text.
            get { return "::" + GUID.ToString("B"); }
        }

        public bool IsConnected
        {
            // False both when no service has been set (registration branch) and when the service
            // reports it is disconnected; most overrides test this before doing any work.
            get { return _service != null && _service.IsConnected; }
        }

        #endregion

        /// <summary>
        /// Valid as long as the shared factory can still resolve this folder's full path; any
        /// exception from the lookup is logged and reported as invalid instead of reaching the
        /// shell.
        /// </summary>
        [ExcludeFromCodeCoverage]
        public override bool IsValid()
        {
            try
            {
                NSEItem item;
                return Context.Current.NSEFactory.TryGetChild(Model.FullPath, out item);
            }
            catch (Exception ex)
            {
                _logger.Error(string.Format("FolderItem is not valid:  {0}", Model.FullPath), ex);
                return false;
            }
        }

        [ExcludeFromCodeCoverage]
        public override FileDescriptor GetFileDescriptor()
        {
            return Model.ToFileDescriptor();
        }

        /// <summary>
        /// The incoming flags only decide whether HasSubFolder is worked out; every other flag
        /// comes from the fixed base set plus either ReadOnly or FileSystem. A disconnected
        /// non-root folder gets no flags at all, and an exception returns the set built so far.
        /// Example: a connected non-root folder whose type has AllowDrop and that holds one child
        /// folder gets the base set, HasSubFolder and FileSystem.
        /// </summary>
        public override NSEItemAttributes GetAttributes(NSEItemAttributes attributes)
        {
            var retVal = NSEItemAttributes.Folder | NSEItemAttributes.FileSysAncestor |
                         NSEItemAttributes.Browsable | NSEItemAttributes.IsSlow |
                         NSEItemAttributes.DropTarget | NSEItemAttributes.CanCopy;
            try
            {
                if (!IsRoot && !IsConnected)
                {
                    _logger.Warn("Not connected, calling GetAttributes.");
                    return default(NSEItemAttributes);
                }

                if (attributes.HasFlag(NSEItemAttributes.HasSubFolder))
                {
                    // Starts as true, so when the factory cannot supply the children the folder is
                    // still reported as expandable.
                    bool hasSubFolders = true;

                    // check if the Model is a camera folder and see if it has children
                    Dictionary<string, NSEItem> childs;
                    if (Context.Current.NSEFactory.TryGetChildren(Model.FullPath, out childs))
                    {
                        // When children are known only folder children count; a folder that holds
                        // nothing but files gets no HasSubFolder flag and shows no expand arrow.
                        hasSubFolders = childs.Any(child => child.Value is FolderItemPresenter);
                    }

                    if (hasSubFolders)
                    {
                        retVal |= NSEItemAttributes.HasSubFolder;
                    }
                }

                // The root and any folder whose model type lacks the AllowDrop flag are marked
                // read-only. The rest are marked as file-system folders.
                if ((IsRoot) || ((int)Model.Type & (int)MetaDataTypes.AllowDrop) != (int)MetaDataTypes.AllowDrop)
                {
                    retVal |= NSEItemAttributes.ReadOnly;
                }
                else
                {
                    retVal |= NSEItemAttributes.FileSystem;
                }
            }
            catch (Exception e)
            {
                _logger.Error("Get attributes of the item in the namespace extension.", e);
            }

            return retVal;
        }

        /// <summary>
        /// Rejects a drop onto the root, an empty drop list, or a folder whose type lacks
        /// AllowDrop. Each dragged item that lies in a known repository, while this folder does
        /// too, is refused if it is a folder, comes from another repository UID, or comes from
        /// another client folder when Product.AcceptsOtherClientDocs is false. Items outside every
        /// repository pass these checks, and the first failing item rejects the whole drop.
        /// </summary>
        protected bool AllowDrop(NSEDragEventArgs args)
        {
            // The RootFolder should NOT allow drop
            if (IsRoot)
            {
                return false;
            }

            var items = DragDropHelper.GetFileDropList(args, false);
            if (!items.Any())
            {
                return false;
            }

            // Only folders whose type carries AllowDrop accept drops.
            if (((int)Model.Type & (int)MetaDataTypes.AllowDrop) != (int)MetaDataTypes.AllowDrop)
            {
                return false;
            }

            // Find the FolderResourceMapper containing this dir from the list
            // of all FolderResourceMappers
            ResourceMapper thisFolderResourceMapper;

            // The lookup's return value is ignored; when nothing matches, thisFolderResourceMapper
            // stays null and the repository checks inside the loop are skipped for every item.
            _service.FolderResourceMappers.TryFindByDisplayPath(Model.FullPath.TrimStart(Constants.RootPathBase), out thisFolderResourceMapper);

            // Depends only on this folder, so it is resolved once before the loop instead of per
            // item.
            FolderItemPresenter thisClientFolder = GetClientFolder(Model.FullPath);

            foreach (var item in items)
            {
                var path = Path.GetDirectoryName(item);
                // Path.GetDirectoryName returns null for a root such as "C:\", so dragging a drive
                // root rejects the whole drop.
                if (path == null)
                {
                    return false;
                }

                ResourceMapper itemFolderResourceMapper;

                // Find the FolderResourceMapper containing this dir from the list
                // of all FolderResourceMappers
                _service.FolderResourceMappers.TryFindByDisplayPath(item.TrimStart(Constants.RootPathBase), out itemFolderResourceMapper);
                
                // Determine if the resources are from the same repository So we don't copy from one to another
                if (itemFolderResourceMapper != null && thisFolderResourceMapper != null)
                {
                    // Only folders from inside a mapped repository reach this test and are refused
                    // outright; folders from outside any repository are not tested here.
                    if (WindowsOSHelper.GetIOType(item) == IOTypes.Folder)
                    {
                        return false;
                    }

                    if (!itemFolderResourceMapper.UID.Equals(thisFolderResourceMapper.UID))
                    {
                        return false;
                    }

                    // Walks up from the dragged item's path to its client folder; when either side
                    // has no client folder the per-client rule below is not applied.
                    FolderItemPresenter itemFolderItemPresenter = GetClientFolder(item);

                    if (itemFolderItemPresenter != null && thisClientFolder != null)
                    {
                        // Prevent a copy of an item from one client to another
                        if (!thisClientFolder.Product.AcceptsOtherClientDocs && 
                            !itemFolderItemPresenter.Model.FullPath.Equals(
                                thisClientFolder.Model.FullPath, 
                                StringComparison.InvariantCultureIgnoreCase))
                        {
                            return false;
                        }
                    }
                }
            }
            
            // made it this far, should be good to go.
            return true;
        }

        /// <summary>
        /// True when the model's StrippedPath is exactly a directory separator followed by the
        /// local or the regular display name; e.g. with separator '\' and name "Docs", "\Docs" is
        /// root while "\Docs\Sub" is not. The answer is cached in _isRoot.
        /// </summary>
        public bool IsRoot
        {
            get
            {
                if (!_isRoot.HasValue)
                {
                    _isRoot = Model.StrippedPath == Path.DirectorySeparatorChar + Product.LocalDisplayName
                                      || Model.StrippedPath == Path.DirectorySeparatorChar + Product.DisplayName;
                }

                return _isRoot.Value;
            }
        }

        /// <summary>
        /// Asks OutlookFeatureKeys once per instance and caches the answer; GetMenuItems uses it to
        /// decide whether to offer attach-to-email.
        /// </summary>
        public bool IsOutlookInstalled
        {
            get
            {
                if (!_isOutlookInstalled.HasValue)
                {
                    _isOutlookInstalled = OutlookFeatureKeys.IsOutlookInstalled();
                }

                return _isOutlookInstalled.Value;
            }
        }

        /// <summary>
        /// Builds both context and frame menus in a fixed order: base items, root cleanup, an
        /// attribute mask intersected over the selection, the default Open item or default-verb
        /// cleanup, Send To, hand-added edit verbs when the ContextMenus flag is absent, and
        /// finally a Refresh block unless only files are selected. Any exception is logged and
        /// Explorer keeps whatever was added up to that point.
        /// </summary>
        public override void GetMenuItems(GetMenuitemsEventArgs e)
        {
            using (new LoggableTimer(_logger))
            {
                try
                {
                    base.GetMenuItems(e);

                    if (IsRoot)
                    {
                        // Only the base items are cleared for the root; Open, Send To and Refresh
                        // are still added by the steps below.
                        e.Menu.RemoveAll();
                    }
                    // Both flags are false for an empty selection and also for a mixed selection
                    // of files and folders, so a mixed selection gets no custom Open item.
                    bool selectionHasFolders = e.Children.Any() && e.Children.All(c => c is FolderItemPresenter);
                    bool selectionHasFiles = e.Children.Any() && e.Children.All(c => c is FileItemPresenter);
                    bool contextMenuInvoked = e.Flags.HasFlag(QueryContextMenuFlags.ContextMenus);

                    // The first selected child seeds the mask; with no selection this folder's own
                    // attributes are used alone.
                    NSEItemAttributes attribs = (e.Children.Any())
                                                    ? e.Children[0].GetAttributes(
                                                        NSEItemAttributes.Folder
                                                        | NSEItemAttributes.DropTarget
                                                        | NSEItemAttributes.CanDelete
                                                        | NSEItemAttributes.CanRename
                                                        | NSEItemAttributes.CanMove
                                                        | NSEItemAttributes.CanCopy)
                                                    : GetAttributes(
                                                        NSEItemAttributes.Folder
                                                        | NSEItemAttributes.DropTarget
                                                        | NSEItemAttributes.CanDelete
                                                        | NSEItemAttributes.CanRename
                                                        | NSEItemAttributes.CanMove
                                                        | NSEItemAttributes.CanCopy);

                    // iterate result from all selected items, to ensure GetAttributes describes the selections at least once
                    for (int i = 1; i < e.Children.Length; i++)
                    {
                        // AND keeps a flag only when every selected item has it; e.g. if one of
                        // two selected items lacks CanDelete, the Delete item added later is
                        // disabled.
                        attribs &= e.Children[i].GetAttributes(
                            NSEItemAttributes.Folder
                            | NSEItemAttributes.DropTarget
                            | NSEItemAttributes.CanDelete
                            | NSEItemAttributes.CanRename
                            | NSEItemAttributes.CanMove
                            | NSEItemAttributes.CanCopy);
                    }

                    // Set our own Open Default verb when there's any files/folders are selected.
                    // The custom items is opened when EnableDefaultVerb is false due to items are mixed with file and folders.
                    if (e.Children.Any())
                    {
                        if (selectionHasFiles)
                        {
                            // Files get the item Open verb and folders the folder Open verb;
                            // captions and verbs come from resources, so they may differ by
                            // language.
                            e.Menu.AddItem(Context.Current.GetResourceByKey("DAV.Explorer.FolderItemPresenter.MenuItem.ItemAndFolderCaptionOpen"),
                                           Context.Current.GetResourceByKey("DAV.Explorer.FolderItemPresenter.MenuItem.ItemVerbOpen"), 
                                           Context.Current.GetResourceByKey("DAV.Explorer.FolderItemPresenter.MenuItem.ItemAndFolderCaptionOpen")).DefaultItem = true;
                        }
                        else if (selectionHasFolders)
                        {
                            e.Menu.AddItem(Context.Current.GetResourceByKey("DAV.Explorer.FolderItemPresenter.MenuItem.ItemAndFolderCaptionOpen"), 
                                           Context.Current.GetResourceByKey("DAV.Explorer.FolderItemPresenter.MenuItem.FolderVerbOpen"), 
                                           Context.Current.GetResourceByKey("DAV.Explorer.FolderItemPresenter.MenuItem.ItemAndFolderCaptionOpen")).DefaultItem = true;
                        }
                    }
                    else
                    {
                        // Use the custom default verb when there are no selected items.
                        for (int i = e.Menu.ItemCount - 1; i >= 0; i--)
                        {
                            // The loop runs from the last item down so that removing index i never
                            // shifts an item that is still to be visited.
                            if (e.Menu.Getitem(i).DefaultItem)
                            {
                                ShellMenuItem defaultItem = e.Menu.Getitem(i);
                                // The default item is copied to the top; the insertion pushes the
                                // original from i to i + 1, which is why i + 1 is removed.
                                // Example: a default at index 3 is inserted at 0 and the original,
                                // now at 4, is removed.
                                e.Menu.InsertItem(defaultItem.Caption, defaultItem.Verb, defaultItem.HelpString, 0);
                                e.Menu.RemoveItem(i + 1);
                            }
                            else
                            {
                                // Don't want to show these default verbs
                                switch (e.Menu.Getitem(i).Caption)
                                {
                                    // Captions are matched literally, including the ampersand
                                    // accelerators, so only menus with exactly these English
                                    // captions are affected.
                                    case "Create &shortcut":
                                    case "Paste &shortcut":
                                    case "Customize this &folder...":
                                        e.Menu.RemoveItem(i);
                                        break;
                                    case "&Paste":
                                        // With no selection the mask is this folder's own
                                        // attributes, which always include DropTarget except for a
                                        // disconnected non-root folder, so only that case disables
                                        // Paste here.
                                        e.Menu.Getitem(i).Enabled = attribs.HasFlag(NSEItemAttributes.DropTarget);
                                        break;
                                }
                            }
                        }
                    }

                    // Called for every menu; GetSendToMenu itself checks whether the selection
                    // qualifies.
                    GetSendToMenu(e);

                    // The cut, copy, delete and rename entries are added by hand only when the
                    // ContextMenus flag is absent; each one's Enabled state comes from the
                    // intersected mask.
                    if (!contextMenuInvoked)
                    {
                        if (e.Children.Any())
                        {
                            string cutVerb = Context.Current.GetResourceByKey("DAV.Explorer.FolderItemPresenter.MenuItem.CaptionAndHelpStringCut");
                            string copyVerb = Context.Current.GetResourceByKey("DAV.Explorer.FolderItemPresenter.MenuItem.CaptionAndHelpStringCopy");
                            string deleteVerb = Context.Current.GetResourceByKey("DAV.Explorer.FolderItemPresenter.MenuItem.CaptionAndHelpStringDelete");
                            string renameVerb = Context.Current.GetResourceByKey("DAV.Explorer.FolderItemPresenter.MenuItem.CaptionAndHelpStringRename");

                            // explicitly add these things we'll need
                            e.Menu.AddItem("", "", "").Separator = true;
                            e.Menu.AddItem(cutVerb, "cut", cutVerb).Enabled = attribs.HasFlag(NSEItemAttributes.CanMove);
                            e.Menu.AddItem(copyVerb, "copy", copyVerb).Enabled = attribs.HasFlag(NSEItemAttributes.CanCopy);

                            e.Menu.AddItem("", "", "").Separator = true;
                            e.Menu.AddItem(deleteVerb, "Delete", deleteVerb).Enabled = attribs.HasFlag(NSEItemAttributes.CanDelete);
                            e.Menu.AddItem(renameVerb, "Rename", renameVerb).Enabled = attribs.HasFlag(NSEItemAttributes.CanRename);
                            e.Menu.AddItem("", "", "").Separator = true;

                            // Version history is offered only for a single selected file whose
                            // model carries a VersionHistoryUri.
                            if ((selectionHasFiles) && (e.Children.Count() == 1))
                            {
                                // A null VersionHistoryUri becomes an empty string, so the single
                                // comparison below covers both null and empty.
                                string fileName = ((FileItemPresenter)e.Children.FirstOrDefault()).Model.VersionHistoryUri != null ? ((FileItemPresenter)e.Children.FirstOrDefault()).Model.VersionHistoryUri : string.Empty;
                                if (fileName != string.Empty)
                                {
                                    e.Menu.AddItem(Context.Current.GetResourceByKey("DAV.Explorer.FolderItemPresenter.MenuItem.CaptionVersionHistory"),
                                        _versionHistVerb, Context.Current.GetResourceByKey("DAV.Explorer.FolderItemPresenter.MenuItem.HelpStringVersionHistory"));
                                }
                            }

                            // Attach-to-email needs a files-only selection, no common-dialog host
                            // and an installed Outlook; the count test is already implied by
                            // selectionHasFiles.
                            if ((selectionHasFiles) && (e.Children.Count() > 0)
                                && (HostType == CommonDialogType.None) && (IsOutlookInstalled))
                            {
                                e.Menu.AddItem("", "", "").Separator = true;

                                string attachToEmail = Context.Current.GetResourceByKey("DAV.Explorer.FolderItemPresenter.MenuItem.AttachToEmail");

                                e.Menu.AddItem(attachToEmail, _attachToEmailVerb, attachToEmail);
                            }
                        }
                    }

                    // A files-only selection stops here and gets no Refresh item; folder, mixed
                    // and empty selections continue.
                    if (selectionHasFiles)
                    {
                        return;
                    }

                    // On a non-empty menu the block starts below the first item, so the default
                    // entry stays on top. The post-increments keep the three entries consecutive,
                    // e.g. starting at 1 gives a separator at 1, Refresh at 2 and a separator at
                    // 3.
                    int mainItemIndex = e.Menu.ItemCount == 0 ? 0 : 1;

                    // Add Separator
                    var separator1 = e.Menu.InsertItem(string.Empty, mainItemIndex++);
                    separator1.Separator = true;

                    // Put Refresh option
                    string refreshText = Context.Current.GetResourceByKey("DAV.Explorer.FolderItemPresenter.MenuItem.RefreshCaption1");

                    // Caption examples: no selection gives the resource text plus this folder's
                    // name in quotes, one selected item gives that item's name in quotes, and
                    // several selected items give this folder's name unquoted followed by the
                    // second resource text.
                    if (!e.Children.Any()) // No Children, so selected item is a folder
                    {
                        refreshText = refreshText + "\"" + Model.Name + "\"";
                    }
                    else if (e.Children.Count() == 1)
                    {
                        refreshText = refreshText + "\"" + ((IPresenterItem)e.Children[0]).Model.Name + "\"";
                    }
                    else if (e.Children.Count() > 1)
                    {
                        refreshText = refreshText + Model.Name + Context.Current.GetResourceByKey("DAV.Explorer.FolderItemPresenter.MenuItem.RefreshCaption2");
                    }

                    // Carries _refreshVerb so the click is handled by the refresh branch of
                    // OnExecuteMenuItem.
                    e.Menu.InsertItem(refreshText, _refreshVerb, string.Empty, mainItemIndex++);

                    // Add Separator
                    var lastMenuItem = e.Menu.InsertItem(string.Empty, mainItemIndex);
                    lastMenuItem.Separator = true;
                }
                catch (Exception ex)
                {
                    _logger.Error("Can't get menu items.", ex);
                }
            }
        }

        /// <summary>
        /// Adds a Send To submenu only when the selection has at least one file and no folder, and
        /// at least one registry entry is marked Show. Each visible entry gets the verb
        /// _sendToMarker plus its caption; OnExecuteMenuItem spots the marker and looks the handler
        /// up again by caption alone.
        /// </summary>
        protected void GetSendToMenu(GetMenuitemsEventArgs e)
        {
            using (new LoggableTimer(_logger))
            {
                // Only enable Send To when files and no folders are selected.
                if (!e.Children.Any(item => item is FileItemPresenter) || (e.Children.Any(item => item is FolderItemPresenter)))
                {
                    return;
                }

                var items = SendToMenuItem.GetSendToMenuItemsFromRegistry();

                if (!items.Any(item => item.Show))
                {
                    return;
                }

                // Create the Send To drop-down menu.
                e.Menu.AddItem(string.Empty).Separator = true;
                var sendTo = e.Menu.AddItem(Context.Current.GetResourceByKey("DAV.Explorer.FolderItemPresenter.MenuItem.SendTo"));
                sendTo.HasSubMenu = true;

                // Add the contents from the registry to the drop-down menu.
                items.ForEach(item =>
                {
                    if (item.Show)
                    {
                        var subMenuItem = sendTo.SubMenu.AddItem(
                            item.Caption, _sendToMarker + item.Caption, string.Empty);
                        // The handler executable's icon is turned into a bitmap for the menu item;
                        // the icon and the bitmap are both disposed here, and an entry without an
                        // icon just has no image.
                        using (Icon icon = WindowsOSHelper.GetIcon(item.ExePath, true))
                        {
                            if (icon != null)
                            {
                                Bitmap bitmap = icon.ToBitmap();
                                subMenuItem.SetBitmap(bitmap);
                                bitmap.Dispose();
                            }
                        }
                    }
                });
            }
        }

        /// <summary>
        /// Any status other than Connected shows the error overlay from the icon library; Connected
        /// falls back to the base overlay. The branch for major versions below 6 and the switch
        /// give the same result for every status.
        /// </summary>
        public override void GetOverlayIcon(GetOverlayIconEventArgs e)
        {
            if (Environment.OSVersion.Version.Major < 6)
            {
                if (_service.ConnectionStatus != ConnectionStatus.Connected)
                {
                    e.IconFile = _iconAssemblyPath;
                    e.IconIndex = -103;// Red Device exclamation Mark
                    e.OverlayIconType = OverlayIconType.Error;
                }
                else
                {
                    base.GetOverlayIcon(e);
                }
                return;
            }

            switch (_service.ConnectionStatus)
            {
                case ConnectionStatus.Connected:
                    base.GetOverlayIcon(e);
                    break;
                default:
                    e.IconFile = _iconAssemblyPath;
                    e.IconIndex = -103; // Red Device exclamation Mark
                    e.OverlayIconType = OverlayIconType.Error;
                    break;
            }
        }

        /// <summary>
        /// Returns an empty list while disconnected or when anything throws. Folders plus Files
        /// returns every child, one flag alone filters by presenter type, and neither flag throws
        /// an ArgumentException that is caught here, so the caller again gets an empty list.
        /// </summary>
        public override IEnumerable GetChildren(GetChildrenEventArgs e)
        {
            using (new LoggableTimer(_logger, "Full time"))
            {
                var retVal = new List<NSEItem>();

                if (!IsConnected)
                {
                    _logger.Warn("Not connected, calling GetChildren.");
                    return retVal;
                }

                try
                {
                    Dictionary<string, NSEItem> children;
                    // Unlike the TryGetChildren call in GetAttributes, this result is used
                    // directly, so failures surface as exceptions and end in the catch below.
                    children = Context.Current.NSEFactory.GetChildren(Model.FullPath);

                    // add folders and/or files only when undesired type of children is not included 
                    using (new LoggableTimer(_logger))
                    {
                        // Bit tests on the flags; e.g. Folders | Files takes the first branch,
                        // while Files alone falls through to the third.
                        if (((int)e.ChildrenType & (int)ChildrenType.Folders) != 0
                            && ((int)e.ChildrenType & (int)ChildrenType.Files) != 0)
                        {
                            retVal.AddRange(children.Values);
                        }
                        else if (((int)e.ChildrenType & (int)ChildrenType.Folders) != 0)
                        {
                            retVal.AddRange(children.Values.Where(item => item is FolderItemPresenter));
                        }
                        else if (((int)e.ChildrenType & (int)ChildrenType.Files) != 0)
                        {
                            retVal.AddRange(children.Values.Where(item => item is FileItemPresenter));
                        }
                        else
                        {
                            throw new ArgumentException(string.Format("unknown ChildrenType:{0}", e.ChildrenType));
                        }

                        // Set the parent for each child. This is required when
                        // the children have been retrieved from the cache.
                        foreach (var child in children.Values)
                        {
                            // Every folder child gets this folder as ParentFolder, including when
                            // only files were requested; file children are left unchanged.
                            var childAsFolderItem = child as FolderItemPresenter;
                            if (childAsFolderItem != null)
                            {
                                childAsFolderItem.ParentFolder = this;
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    _logger.Error("Can't return folder children.", ex);
                }

                return retVal;
            }
        }

        /// <summary>
        /// Applies only in open and unknown common dialogs: the previous placeholder files are
        /// removed, the new file selection is captured, and placeholders are created for it. With
        /// nothing selected the previous list and its placeholders stay as they were. While
        /// disconnected the service is told and nothing else happens.
        /// </summary>
        public override void OnSelectionChanged()
        {
            try
            {
                if (!IsConnected)
                {
                    _logger.Warn("Not connected, calling _selectedItems.");
                    AnnounceDisconnectedState();
                    return;
                }

                if (HostType == CommonDialogType.OpenDialog
                    || HostType == CommonDialogType.UnknownCommonDialog)
                {
                    if (GetSelectedItemCount() > 0)
                    {
                        // Reset the cut flags and delete empty cut items.
                        this.DeleteEmptySelectedItems();

                        // Get the selected items.
                        _selectedFileItems = GetSelectedItems().OfType<FileItemPresenter>().ToList();

                        // Set the cut flags and create new empty cut items.
                        this.CreateEmptySelectedItems();
                    }
                }
            }
            catch (Exception e)
            {
                _logger.Error("Can't select or deselect item.", e);
                PaMessageBox.ShowError(UserMessages.GenericError());
            }
        }

        /// <summary>
        /// Calls CreateEmptyFile on every tracked item; DeleteEmptySelectedItems is the matching
        /// undo and must run before the list is replaced.
        /// </summary>
        private void CreateEmptySelectedItems()
        {
            // Create an empty file for each selected file item and set the cut flag.
            _selectedFileItems.ForEach(item => item.CreateEmptyFile());
        }

        /// <summary>
        /// Clearing after the deletes makes a second call do nothing, which lets OnViewDestroyed
        /// call this safely after OnSelectionChanged already has.
        /// </summary>
        private void DeleteEmptySelectedItems()
        {
            // Reset the cut flags and delete the empty files.
            _selectedFileItems.ForEach(item => item.DeleteEmptyFile());
            _selectedFileItems.Clear();
        }

        /// <summary>
        /// Unsubscribing first stops upload notifications from refreshing a view that is going
        /// away, and dialog placeholders are removed before the base teardown.
        /// </summary>
        public override void OnViewDestroyed()
        {
            Context.Current.UploadCompleted -= _service_UploadStatusChanged;

            if (HostType == CommonDialogType.OpenDialog
                || HostType == CommonDialogType.UnknownCommonDialog)
            {
                this.DeleteEmptySelectedItems();
            }

            base.OnViewDestroyed();
        }

        /// <summary>
        /// Paired with the removal in OnViewDestroyed; each initialization adds one handler, so the
        /// two must stay balanced or one upload completion would refresh several times.
        /// </summary>
        public override void OnViewInitialized()
        {
            Context.Current.UploadCompleted += _service_UploadStatusChanged;
            base.OnViewInitialized();
        }

        /// <summary>
        /// Routes the dialog's OK by HostType: a save dialog goes to OnSaveDialogOkClicked with the
        /// typed name, and open or unknown dialogs download the tracked selection. The connection
        /// exception and the unknown-host exception are both caught below and only logged, so the
        /// user sees no message.
        /// </summary>
        public override void OnCommonDialogOKButtonClicked(CommonDialogOKButtonClickedEventArgs e)
        {
            try
            {
                if (!IsConnected)
                {
                    _logger.Warn("Not connected, calling OnCommonDialogOKButtonClicked.");
                    throw _service.GetConnectionException();
                }

                using (AutoCursor.WaitCursor())
                {
                    switch (HostType)
                    {
                        case CommonDialogType.SaveDialog:
                            _logger.InfoFormat("SaveDialog clicked, calling OnSaveDialogClicked for {0}.", e.TextBoxFileName);
                            OnSaveDialogOkClicked(e.TextBoxFileName);
                            break;
                        case CommonDialogType.OpenDialog:
                        case CommonDialogType.UnknownCommonDialog:
                            // NOTE: During MyComputer's file dialog opening,it always recieves OpenDialog event but not UnknownCommonDialog!
                            _logger.InfoFormat("OpenDialog or UnknownCommonDialog clicked, calling OnOpenDialogOkClicked for {0}.", e.TextBoxFileName);
                            OnOpenDialogOkClicked();
                            break;
                        default:
                            throw new InvalidEnumArgumentException(string.Format("Unknown value in OnCommonDialogOkButtonClicked. HostType: {0}", HostType));
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.Error("Can't run event on dialog button click.", ex);
            }
        }

        /// <summary>
        /// Downloads tracked items one at a time, so an unexpected exception on one item is logged
        /// and the others still download.
        /// </summary>
        protected void OnOpenDialogOkClicked()
        {
            this._selectedFileItems.ForEach(item =>
            {
                try
                {
                    DownloadFilesFromServer(new List<IOModel> { item.Model });
                }
                catch (Exception e)
                {
                    _logger.Error("Can't open file.", e);
                }
            });
        }

        /// <summary>
        /// Prefers the name remembered by GetChildFromDisplayName and clears it after use. With an
        /// extension, an existing server item is downloaded so the local copy matches, otherwise
        /// any local file at that path is deleted. Without an extension the children are
        /// force-refreshed, every server file with the same base name is downloaded, and other
        /// local files with that base name are deleted. Example: "Report" with Report.docx on the
        /// server and local Report.docx and Report.tmp downloads Report.docx and deletes
        /// Report.tmp.
        /// </summary>
        protected void OnSaveDialogOkClicked(string textBoxFileName)
        {
            try
            {
                var fileName = _saveAsFullFileName ?? textBoxFileName;
                _saveAsFullFileName = null; //Null out the SaveAsFullFileName after using it so don't try to open next time, the file may have been deleted.

                //Validation
                if (string.IsNullOrEmpty(fileName))
                {
                    PaMessageBox.ShowError(UserMessages.FileUploadFileNotFoundError(textBoxFileName));
                    return;
                }

                //combining path if chosen filename doesn't contain it
                var fileAtPath = Path.Combine(Model.FullPath, fileName);

                //stopping the event from firing multiple times especially for word 2003 because it does silly things on save.
                if (DateTime.Now.Subtract(_lastSaveAsTime).TotalMilliseconds < 200)
                {
                    return;
                }

                //The last portion is overwriting
                if (Path.HasExtension(fileAtPath))
                {
                    NSEItem exists;
                    // The boolean result is ignored; exists stays null when the child is not
                    // found, which selects the delete branch.
                    Context.Current.NSEFactory.TryGetChild(fileAtPath, out exists);
                    if (exists != null)
                    {
                        DownloadFilesFromServer(new List<IOModel> { 
                            ((IPresenterItem)exists).Model});
                    }
                    else
                    {
                        WindowsOSHelper.TryDeleteFileIfExists(fileAtPath);
                    }
                }
                else //Open Save As dialog
                {
                    // MustRefresh makes the children loaded next reflect the server, so the name
                    // match below sees files saved by others.
                    Context.Current.NSEFactory.RefreshChildren(Model.FullPath, FolderMetaDataRequest.CacheUsageOptions.MustRefresh);
                    var rootFileName = Path.GetFileNameWithoutExtension(fileAtPath);
                    var existingFileItems = new List<string>();
                    foreach (NSEItem child in GetChildren(new GetChildrenEventArgs(ChildrenType.Files)))
                    {
                        // Compares base names case-insensitively, so "report" matches both
                        // "Report.docx" and "Report.pdf" and both are downloaded.
                        if (rootFileName.Equals(Path.GetFileNameWithoutExtension(child.GetDisplayName()), StringComparison.InvariantCultureIgnoreCase))
                        {
                            existingFileItems.Add(((IPresenterItem)child).Model.FullPath);
                            DownloadFilesFromServer(new List<IOModel> { 
                                ((IPresenterItem)child).Model
                            });
                        }
                    }

                    //Delete any local versions that exist that we didn't download from the server.
                    foreach (var file in WindowsOSHelper.GetFiles(Model.FullPath, rootFileName + ".*"))
                    {
                        // Files just downloaded are kept, matched by full path ignoring case;
                        // every other local match of "name.*" is removed.
                        if (!existingFileItems.Any(s => s.Equals(file, StringComparison.InvariantCultureIgnoreCase)))
                        {
                            WindowsOSHelper.TryDeleteFileIfExists(file);
                        }
                    }
                }

                _lastSaveAsTime = DateTime.Now;
            }
            catch (Exception ex)
            {
                _logger.Error("Can't save file.", ex);
            }
        }

        /// <summary>
        /// While disconnected a non-root folder returns null at once; the root makes one connection
        /// attempt through EnsureChannelConnected with the arguments 2000 and true and continues
        /// only when IsConnected is true afterwards.
        /// </summary>
        public override NSEItem GetChildFromDisplayNameEx(GetChildFromDisplayNameEventArgs e)
        {
            using (new LoggableTimer(_logger))
            {
                // Less logic than in GetChildFromDisplayName, so we can check if connected first.
                if (!IsConnected)
                {
                    if (!IsRoot || !_service.EnsureChannelConnected(2000, true) || !IsConnected)
                    {
                        _logger.Warn("Not connected, calling GetChildFromDisplayNameEx.");
                        return null;
                    }
                }

                // If connected on the first attempt
                var result = base.GetChildFromDisplayNameEx(e);
                return result;
            }
        }

        /// <summary>
        /// Rejects names containing invalid file-name characters, then looks the child up, loads
        /// the children and looks again if needed. When the name is still unknown and the shell
        /// says the child should exist, a FileItemPresenter is created for it and the name is
        /// remembered for the next Save OK click. While disconnected, or on any exception, it
        /// returns null.
        /// </summary>
        public override NSEItem GetChildFromDisplayName(GetChildFromDisplayNameEventArgs e)
        {
            using (new LoggableTimer(_logger))
            {
                try
                {
                    if (!IsConnected)
                    {
                        _logger.Warn("Not connected, calling GetChildFromDisplayName.");
                        return null;
                    }

                    //Invalid character checks for all cases (file open, file save, etc.) Not just Save As
                    var sysInvalids = System.IO.Path.GetInvalidFileNameChars();
                    // Example: "a?b.txt" yields the array {'?'}; a name containing a directory
                    // separator is rejected the same way, because separators are invalid in file
                    // names.
                    var invalids = e.DisplayName.Where(c => sysInvalids.Contains(c)).ToArray();
                    if (invalids.Any())
                    {
                        // The message appears only when AssumeChildExists is set and a common
                        // dialog hosts the view; null is returned in every case.
                        if (e.AssumeChildExists)
                            if (HostType == CommonDialogType.SaveDialog
                                || HostType == CommonDialogType.OpenDialog
                                || HostType == CommonDialogType.UnknownCommonDialog)
                            {
                                // Remove the None CommonDialogType to prevent duplicated popup.
                                PaMessageBox.ShowInfo(UserMessages.InvalidFileSystemCharacters(invalids));
                            }

                        return null;
                    }

                    NSEItem returnItem;

                    if (!TryGetChildByName(e.DisplayName, out returnItem))
                    {
                        // The returned list is discarded; the call is made so the factory lookup
                        // retried next can find children that were not loaded yet.
                        GetChildren(new GetChildrenEventArgs(ChildrenType.Files | ChildrenType.Folders));
                        if (!TryGetChildByName(e.DisplayName, out returnItem) && e.AssumeChildExists)
                        {
                            // Read and cleared by OnSaveDialogOkClicked, which uses it in place of
                            // the dialog's text box.
                            _saveAsFullFileName = e.DisplayName;
                            returnItem = new FileItemPresenter(_service, Model.FullPath, e.DisplayName);
                        }
                    }

                    return returnItem;
                }
                catch (Exception ex)
                {
                    _logger.Error("Can't get child from DisplayName.", ex);
                    return null;
                }
            }
        }

        /// <summary>
        /// Polls while there is no service or it is not Connected, at most 25 times at 200 ms, so
        /// up to 5 seconds in all; the elapsed time is logged only when it looped more than once.
        /// </summary>
        private void WaitForConnect()
        {
            using (new LoggableTimer(_logger))
            {
                int i = 0;
                DateTime starttime = DateTime.Now;
                while ((_service == null || (_service.ConnectionStatus != ConnectionStatus.Connected)) && i < 25)
                {
                    Thread.Sleep(200);
                    i++;
                }

                if (i > 1)
                    _logger.DebugFormat("WaitForConnect total wait time:{0} total milliseconds", DateTime.Now.Subtract(starttime).TotalMilliseconds);
            }
        }

        /// <summary>
        /// Builds the child path from this folder's path, e.g. "...\Docs" and "a.txt" give
        /// "...\Docs\a.txt"; a rooted name is used unchanged by Path.Combine.
        /// </summary>
        private bool TryGetChildByName(string name, out NSEItem child)
        {
            return Context.Current.NSEFactory.TryGetChild(Path.Combine(Model.FullPath, name), out child);
        }

        /// <summary>
        /// Gets the client folder for the give item.
        /// </summary>
        /// <example>
        ///     GET ?command=PROPFIND &uri=/root/Client/audits/initial/document.pdf
        /// 
        ///     would retrieve the FolderItemPresenter for:
        ///         /root/Client
        /// </example>
        /// <param name="fullPath"></param>
        /// <returns></returns>
        public FolderItemPresenter GetClientFolder(string fullPath)
        {
            // Drill backwards from the full path until you get to the
            // root.  Determine what client (type) that folder belongs to.
            for (var folderPath = fullPath;
                !string.IsNullOrEmpty(folderPath) && !folderPath.Equals(this.RootPath, StringComparison.InvariantCultureIgnoreCase);
                folderPath = Path.GetDirectoryName(folderPath))
            {
                // Checks the given path and then each parent in turn, stopping at RootPath, an
                // empty path, or the first path the factory cannot resolve. Example:
                // RootPath\Client\audits\doc.pdf checks doc.pdf, audits and Client, and returns
                // Client if its type is MetaDataTypes.Client; RootPath itself is never checked.
                NSEItem child;
                if (!Context.Current.NSEFactory.TryGetChild(folderPath, out child))
                {
                    break;
                }

                // Assumes every item in the factory implements IPresenterItem; any other type
                // makes the cast throw.
                if (((IPresenterItem)child).Model.Type == MetaDataTypes.Client)
                {
                    return (FolderItemPresenter)child;
                }
            }

            return null;
        }
        
        #region Column properties and methods

        /// <summary>
        /// Array order fixes the indices returned by the Get*ColumnIndices methods: 0 Name, 1 Size,
        /// 2 Type, 3 Date modified, 4 Date created.
        /// </summary>
        static readonly ShellColumn[] Columns =
            new[]
                {
                    new ShellColumn("Name") { FormatIdentifier = _folderGuid, PropertyIdentifier = (int)ColumnIdentifiers.ItemNameDisplay },
                    new ShellColumn("Size") { FormatIdentifier = _folderGuid, PropertyIdentifier = (int)ColumnIdentifiers.Size, Format = ShellColumnFormat.Right },
                    new ShellColumn("Type") { FormatIdentifier = _folderGuid, PropertyIdentifier = (int)ColumnIdentifiers.ItemTypeText },
                    new ShellColumn("Date modified") { FormatIdentifier = _folderGuid, PropertyIdentifier = (int)ColumnIdentifiers.DateModified, DefaultVisible = true },
                    new ShellColumn("Date created") { FormatIdentifier = _folderGuid, PropertyIdentifier = (int)ColumnIdentifiers.DateCreated, DefaultVisible = true }
            };

        #endregion

        #region Drag and Drop

        /// <summary>
        /// Packs the selection as a map from full path to size under the "NSEInternalDrop" format
        /// and marks the data object as carrying file data. Children that are not presenters are
        /// skipped, and a repeated full path makes ToDictionary throw, which is logged and leaves
        /// that format unset.
        /// </summary>
        public override void GetDataObject(GetDataObjectEventArgs e)
        {
            try
            {
                var internalList = e.Children.OfType<IPresenterItem>()
                    .ToDictionary(fi => fi.Model.FullPath, fi => fi.Model.Size);

                e.DataObject.SetData("NSEInternalDrop", internalList);
                e.DataObject.SetHasFileData();
            }
            catch (Exception ex)
            {
                _logger.Error("Can't get DataObject for drag drop.", ex);
            }
        }

        /// <summary>
        /// Copies each model from its StrippedPath on the server to its FullPath on disk, one file
        /// at a time. The returned list holds successful downloads plus files skipped because they
        /// were in use; failed files are reported to the user, logged and left out. An empty input
        /// returns an empty list.
        /// </summary>
        public List<IOModel> DownloadFilesFromServer(List<IOModel> models)
        {
            var downloaded = new List<IOModel>();

            foreach (var model in models)
            {
                //do not allow overwrite
                if (WindowsOSHelper.FileInUse(model.FullPath))
                {
                    downloaded.Add(model);
                    continue;
                }

                var request = new FileDownloadRequest
                              {
                                  Source = model.StrippedPath,
                                  Destination = model.FullPath
                              };

                try
                {
                    _service.GetFileFromServer(request);
                    downloaded.Add(model);
                }
                catch (Exception ex)
                {
                    // A ServiceRequestException with Code 404 gets the not-found message; every
                    // other failure gets a message naming the file.
                    var msg = (ex is ServiceRequestException && (ex as ServiceRequestException).Code == 404)
                                  ? UserMessages.FileNotFoundError()
                                  : UserMessages.FileDownloadError(model.Name);

                    PaMessageBox.ShowError(msg);
                    _logger.Error(
                        string.Format("Error occurred in DownloadFilesFromServer: request destination:{0}, source:{1}.",
                        model.FullPath, model.StrippedPath),
                        ex);
                }
            }

            return downloaded;
        }

        #endregion Drag and Drop

        #region overrides for display of files

        /// <summary>
        /// A parsing name requested outside a folder context gets the full path; every other
        /// request gets the display name. A disconnected non-root folder, or any exception, gives
        /// an empty string.
        /// </summary>
        public override string GetDisplayNameEx(DisplayNameFlags flags)
        {
            try
            {
                if (!IsRoot && !IsConnected)
                {
                    _logger.Warn("Is not root folder or not connected, calling GetDisplayNameEx.");
                    return string.Empty;
                }

                if ((flags & DisplayNameFlags.InFolder) == 0 && (flags & DisplayNameFlags.ForParsing) != 0)
                {
                    return Model.FullPath;
                }

                return GetDisplayName();
            }
            catch (Exception ex)
            {
                _logger.Error("Can't get DisplayNameEx.", ex);
                return string.Empty;
            }
        }

        /// <summary>
        /// Indices into Columns: Name, Type and Date modified.
        /// </summary>
        public override int[] GetXPTaskPaneColumnIndices()
        {
            //These are the columns to display when using Tasks
            return new[] { 0, 2, 3 };
        }

        /// <summary>
        /// Index 0 is the Name column.
        /// </summary>
        public override int[] GetContentViewColumnIndices()
        {
            //This might be used for the small Icons view
            return new[] { 0 };
        }

        /// <summary>
        /// Index 2 is the Type column.
        /// </summary>
        public override int[] GetTileViewColumnIndices()
        {
            //These are the columns for the Tile View
            return new[] { 2 };
        }

        /// <summary>
        /// Type and Date modified.
        /// </summary>
        public override int[] GetPreviewDetailsColumnIndices()
        {
            return new[] { 2, 3 };
        }

        /// <summary>
        /// Uses the full path as the text form, falling back to the base text when reading Model
        /// throws.
        /// </summary>
        public override string ToString()
        {
            try
            {
                return Model.FullPath;
            }
            catch (Exception ex)
            {
                _logger.Error("Can't get full path for model.", ex);
                return base.ToString();
            }
        }

        /// <summary>
        /// The root keeps only Name and Type; other folders get the shared static Columns array
        /// itself rather than a copy.
        /// </summary>
        public override ShellColumn[] GetColumns()
        {
            try
            {
                if (IsRoot)
                {
                    var ignoredCols = new HashSet<int>
                                          {
                                              (int)ColumnIdentifiers.Size,
                                              (int)ColumnIdentifiers.DateModified,
                                              (int)ColumnIdentifiers.DateCreated,
                                          };

                    return Columns.Where(c => !ignoredCols.Contains(c.PropertyIdentifier)).ToArray();
                }

                return Columns;
            }
            catch (Exception ex)
            {
                _logger.Error("Can't get columns.", ex);
                return new ShellColumn[0];
            }
        }

        /// <summary>
        /// Replace removes every occurrence of Constants.RootPathBase, so the tip shows the path
        /// below the base.
        /// </summary>
        public override string GetInfoTip()
        {
            try
            {
                return Model.FullPath.Replace(Constants.RootPathBase, "");
            }
            catch (Exception ex)
            {
                _logger.Error("Can't get Info tip.", ex);
                return string.Empty;
            }
        }

        /// <summary>
        /// The root shows the trimmed Product.DisplayName, with a fixed fallback when Product is
        /// null; every other folder shows Model.Name.
        /// </summary>
        public override string GetDisplayName()
        {
            try
            {
                if (IsRoot)
                {
                    string dispName = Product != null ? Product.DisplayName.Trim() : "Example Vendor";
                    return (dispName);
                }

                return Model.Name;
            }
            catch (Exception ex)
            {
                _logger.Error("Can't get DisplayName.", ex);
                return string.Empty;
            }
        }

        /// <summary>
        /// Fills the cell value only for columns stamped with _folderGuid. Name and Type come
        /// straight from the model, Size and FileAttributes are declined for folders, and dates
        /// equal to WindowsOSHelper.MinimumIODateTime are written as a null string so the cell
        /// stays blank. Disconnected non-root folders and unknown columns return false.
        /// </summary>
        public override bool GetColumnValueEx(ref VARIANT value, ShellColumn column)
        {
            try
            {
                if (!IsRoot && !IsConnected)
                {
                    _logger.Warn("Is not root folder or not connected, calling GetColumnValueEx.");
                    return false;
                }

                if (_folderGuid != column.FormatIdentifier)
                {
                    return false;
                }

                var columnid = (ColumnIdentifiers)column.PropertyIdentifier;

                switch (columnid)
                {
                    case ColumnIdentifiers.ItemNameDisplay:
                        value.SetValue(Model.Name);
                        return true;
                    case ColumnIdentifiers.Size:
                        return false;
                    case ColumnIdentifiers.ItemTypeText:
                        value.SetValue(Model.FileType);
                        return true;
                    case ColumnIdentifiers.DateModified:
                        if (Model.LastWriteTime == WindowsOSHelper.MinimumIODateTime)
                        {
                            // The cast selects the string overload of SetValue so a null can be
                            // stored.
                            value.SetValue((string)null);
                        }
                        else
                        {
                            value.SetValue(Model.LastWriteTime);
                        }
                        return true;
                    case ColumnIdentifiers.DateCreated:
                        if (Model.CreationTime == WindowsOSHelper.MinimumIODateTime)
                        {
                            value.SetValue((string)null);
                        }
                        else
                        {
                            value.SetValue(Model.CreationTime);
                        }
                        return true;
                    case ColumnIdentifiers.FileAttributes:
                        return false;
                    default:
                        _logger.WarnFormat(
                            "Unknown column identifier: {0}", ((int)columnid).ToString(CultureInfo.InvariantCulture));
                        return false;
                }
            }
            catch (Exception ex)
            {
                _logger.Error("Can't get ColumnValueEx.", ex);
                return false;
            }
        }

        #endregion

        /// <summary>
        /// Produces one target info for each installed location that matches a known form: the
        /// fixed shell prefix gets the default target, a path under RootPath gets both virtual and
        /// file-system targets, and the junction point gets UseTargetFolder. All share the caption,
        /// icon, attributes and tip built above. Unlike most overrides, errors are logged and then
        /// rethrown.
        /// </summary>
        public override NSETargetInfo[] GetNSETargetInfoEx()
        {
            try
            {
                var iconLocation = _iconAssemblyPath;
                var infotip = Product.DisplayName + " Items";
                var mapGoCaption = Product.DisplayName;
                var targetAttributes = NSEItemAttributes.HasSubFolder | NSEItemAttributes.Folder |
                                       NSEItemAttributes.FileSysAncestor | NSEItemAttributes.Browsable;

                var targetInfos = new List<NSETargetInfo>();

                // We don't always need these different configurations, but they don't hurt
                // anything and allow us to support different installation types.
                foreach (var location in InstalledLocations)
                {
                    if (location.StartsWith(@"::{20D04FE0-3AEA-1069-A2D8-08002B30309D}"))
                    {
                        targetInfos.Add(new NSETargetInfo(
                            mapGoCaption,
                            default(NSETarget),
                            targetAttributes)
                        {
                            FileSystemFolder = RootPath,
                            IconFile = iconLocation,
                            IconIndex = -101,           // -101 Icon Resource ID
                            InfoTip = infotip,
                        });
                    }
                    //if the string starts with the root path then use the virtual folder
                    if (location.StartsWith(RootPath))
                    {
                        targetInfos.Add(new NSETargetInfo(
                                            mapGoCaption,
                                            NSETarget.UseTargetVirtualFolder | NSETarget.UseTargetFileSystemFolder,
                                            targetAttributes)
                                            {
                                                FileSystemFolder = RootPath,
                                                IconFile = iconLocation,
                                                IconIndex = -101,           // -101 Icon Resource ID
                                                InfoTip = infotip,
                                            });
                    }

                    if (location.StartsWith(JunctionPoint))
                    {
                        targetInfos.Add(new NSETargetInfo(
                            mapGoCaption,
                            NSETarget.UseTargetFolder,
                            targetAttributes)
                            {
                                FileSystemFolder = RootPath,
                                IconFile = iconLocation,
                                IconIndex = -101,           // -101 Icon Resource ID
                                InfoTip = infotip
                            });
                    }
                }

                return targetInfos.ToArray();
            }
            catch (Exception ex)
            {
                _logger.Error("Can't get NSETargetInfoEx.", ex);
                throw;
            }
        }

        /// <summary>
        /// After a drop from outside completes: while disconnected the service is told and nothing
        /// else runs. An invalid drop shows a message, and source items are deleted only when the
        /// drop was valid and asks for the source to be removed. Exceptions clear the effect and
        /// show a generic error.
        /// </summary>
        public override void OnExternalDrop(NSEDragEventArgs e)
        {
            try
            {
                if (!IsConnected)
                {
                    _logger.Warn("Not connected, calling OnExternalDrop.");
                    AnnounceDisconnectedState();
                    return;
                }

                if (!e.Data.DidValidDrop())
                {
                    ShowInvalidOperationMessage();
                }

                using (AutoCursor.WaitCursor())
                {
                    // The Source Delete happens when the file is dragged from outside the drive.  When you drag and
                    // drop within the Drive it just calls OnDropCopy or OnDropMove.
                    if (e.Data.ShouldDeleteSource() && e.Data.DidValidDrop())
                    {
                        // Because cut source are already deleted when being cut (moving step 1).
                        // We should not delete the source files that were already deleted when the copy attempt fails.
                        DeleteItems(e.Data.Children, false);
                    }
                }
            }
            catch (Exception ex)
            {
                e.Effect = DragDropEffects.None;
                _logger.Error("Can't ExternalDrop operation.", ex);
                PaMessageBox.ShowError(UserMessages.GenericError());
            }
        }

        /// <summary>
        /// Asks for confirmation when showDialog is set, and returns true when the user declines.
        /// Every item must be a FileItemPresenter, since the foreach casts each one and a folder
        /// would throw. Each file is sent as its converted path paired with its full path, then the
        /// cache, view and listeners are refreshed. Returns true when no file was deleted and false
        /// after a deletion.
        /// </summary>
        private bool DeleteItems(IEnumerable<NSEItem> items, bool showDialog)
        {
            if (showDialog && !ShowDeleteConfirmationMessage(Context.Current.GetResourceByKey("DAV.Explorer.FolderItemPresenter.DeleteItems.ConfirmationMessageText")))
            {
                return true;
            }
            
            using (AutoCursor.WaitCursor())
            {
                var filePaths = new List<FilePaths>();
                foreach (FileItemPresenter item in items)
                {
                    var file = item;
                    var httpPath = file.Model.FullPath;
                    var convertedPath = CloudPath.HttpPath(httpPath);
                    filePaths.Add(new FilePaths(convertedPath, httpPath));
                }

                if (filePaths.Count > 0)
                {
                    _service.DeleteFiles(filePaths);

                    // After a file is deleted, we need to refresh the cache.
                    Context.Current.NSEFactory.RefreshChildren(Model.FullPath, FolderMetaDataRequest.CacheUsageOptions.UseCacheOrFetch, true);
                    // Runs after the cache refresh above, so the view redraws from updated
                    // children before listeners are told.
                    RefreshView();
                    NotifyUpdated();
                }

                return filePaths.Count == 0;
            }
        }

        /// <summary>
        /// Recomputed on every move so key changes during the drag take effect at once.
        /// </summary>
        public override void DragOver(NSEDragEventArgs e)
        {

            try
            {
                SetDropEffect(e);
            }
            catch (Exception ex)
            {
                _logger.Error("Can't DragOver operation.", ex);
            }
        }

        /// <summary>
        /// While disconnected the drop is refused and the service is told; the effect is then
        /// computed by SetDropEffect.
        /// </summary>
        public override void DragEnter(NSEDragEventArgs e)
        {
            try
            {
                if (!IsConnected)
                {
                    _logger.Warn("Not connected, calling DragEnter.");
                    e.Effect = DragDropEffects.None;
                    AnnounceDisconnectedState();
                }

                SetDropEffect(e);
            }
            catch (Exception ex)
            {
                _logger.Error("Can't DragEnter operation.", ex);
                PaMessageBox.ShowError(UserMessages.GenericError());
            }
        }

        /// <summary>
        /// Refuses drops that AllowDrop rejects. With key bit 8 or 4 set, bit 8 asks for Copy and
        /// bit 4 for Move, each only if the source allows it, otherwise nothing. With neither bit
        /// set, Copy is preferred, then Move, then none. Example: key state 4 with Copy and Move
        /// allowed gives Move; key state 0 with only Move allowed gives Move.
        /// </summary>
        protected void SetDropEffect(NSEDragEventArgs args)
        {
            if (!AllowDrop(args))
            {
                args.Effect = DragDropEffects.None;
                return;
            }

            if ((args.KeyState & 12) > 0)
            {
                // Mask 12 covers both bits 8 and 4; when both are set, bit 8 is tested first and
                // wins. The values 1 and 2 are the DragDropEffects.Copy and Move bits.
                if ((args.KeyState & 8) > 0 && ((int)args.AllowedEffect & 1) > 0)
                {
                    args.Effect = DragDropEffects.Copy;
                }
                else if ((args.KeyState & 4) > 0 && ((int)args.AllowedEffect & (int)DragDropEffects.Move) > 0)
                {
                    args.Effect = DragDropEffects.Move;
                }
                else
                {
                    args.Effect = DragDropEffects.None;
                }
            }
            else if (((int)args.AllowedEffect & 1) > 0)
            {
                args.Effect = DragDropEffects.Copy;
            }
            else if (((int)args.AllowedEffect & 2) > 0)
            {
                args.Effect = DragDropEffects.Move;
            }
            else
            {
                args.Effect = DragDropEffects.None;
            }
        }

        /// <summary>
        /// A disconnected drop throws into the catch below, which reports no effect and shows the
        /// upload error. Otherwise the dropped files become move requests through
        /// ConfirmDropAction, where a Move effect asks for a snapshot Add, and all requests go to
        /// the service in one call.
        /// </summary>
        public override void DragDrop(NSEDragEventArgs e)
        {
            try
            {
                if (!IsConnected)
                {
                    _logger.Warn("Not connected, calling DragDrop.");
                    AnnounceDisconnectedState();
                    throw _service.GetConnectionException();
                }

                using (AutoCursor.AppStartingCursor())
                {
                    List<DroppedFile> droppedItems = DragDropHelper.GetDroppedFileInfo(e);

                    if (droppedItems.Count == 0)
                    {
                        e.Data.PerformedDropEffect = DragDropEffects.None;
                        return;
                    }

                    var moveRequests = ConfirmDropAction(droppedItems, e.Effect == DragDropEffects.Move);

                    // When every item was cancelled nothing is sent, yet the drop is still
                    // reported as a copy below.
                    if (moveRequests.Count > 0)
                    {
                        _service.SendFiles(moveRequests, false);
                    }

                    // Reported as Copy even when the effect was Move, so the drag source is told
                    // that no move took place.
                    e.Data.PerformedDropEffect = DragDropEffects.Copy;
                }
            }
            catch (Exception ex)
            {
                e.Data.PerformedDropEffect = DragDropEffects.None;
                _logger.Error("Can't DragDrop operation.", ex);
                PaMessageBox.ShowError(UserMessages.FileUploadError());
            }
        }

        /// <summary>
        /// Handler for Context.Current.UploadCompleted: acts only when the uploaded folder is this
        /// one, compared ignoring case, and only when no refresh is already running on this
        /// instance.
        /// </summary>
        private void _service_UploadStatusChanged(string folderPath)
        {
            if (Model.FullPath.Equals(folderPath, StringComparison.CurrentCultureIgnoreCase)
                && Monitor.TryEnter(_lockRefresh))
            {
                try
                {
                    RefreshView(true);
                    NotifyUpdated();
                }
                finally
                {
                    // Released in finally so a throwing refresh cannot leave the guard held and
                    // block later refreshes.
                    Monitor.Exit(_lockRefresh);
                }
            }
        }

        /// <summary>
        /// For each dropped item that comes from inside RootPath, a folder is refused with a
        /// message, and a file prompts with MoveCopyCancelDialog unless an earlier answer covered
        /// all items. The choice and cancel state carry over to later items, e.g. OK with "do this
        /// for all" reuses that action silently, and cancel with it skips the rest. Items from
        /// inside keep their converted path and no failure folder; items from outside upload from
        /// their local path and fall back to the FailedUpload folder.
        /// </summary>
        private List<FileMoveRequest> ConfirmDropAction(List<DroppedFile> droppedItems, bool deleteSourcefiles)
        {
            var allItemsChecked = false;
            var moveRequests = new List<FileMoveRequest>();
            var actionType = FileAction.Upload;
            var cancelled = false;

            droppedItems.ForEach(dropped =>
            {
                var itemPath = dropped.FilePath;

                // After the first item, if the user selected to do this for all items with the last dialog,
                // don't show the dialog for the rest of the items.
                if (!allItemsChecked && itemPath.Contains(RootPath))
                {
                    // Folders from inside the namespace are cancelled rather than moved or copied;
                    // the next item may still show the dialog and reset the cancel state.
                    if (WindowsOSHelper.GetIOType(itemPath) == IOTypes.Folder)
                    {
                        // Copy or move operations between namespaces are not currently supported
                        cancelled = true;
                        PaMessageBox.ShowInfo(UserMessages.FolderCopyMoveNotAllowed);
                    }
                    else
                    {
                        using (var dlg = new MoveCopyCancelDialog())
                        {
                            var dlgResult = dlg.ShowDialog();
                            if (dlgResult == DialogResult.OK)
                            {
                                cancelled = false;
                                // The button pressed supplies the FileAction used for this item
                                // and, with "do this for all", for every later item.
                                actionType = dlg.ButtonClicked;
                                allItemsChecked = dlg.DoThisForAllItems;
                            }
                            else
                            {
                                allItemsChecked = dlg.DoThisForAllItems;
                                cancelled = true;
                            }
                        }
                    }
                }

                if (!cancelled)
                {
                    string sourcePath;
                    string failureDirectory;

                    // Compared ignoring the current culture's case, so a path inside RootPath is
                    // recognised whatever its casing.
                    if (itemPath.StartsWith(RootPath, StringComparison.CurrentCultureIgnoreCase))
                    {
                        // If the source path starts with the Root Path, the item
                        // is within PA.
                        sourcePath = CloudPath.HttpPath(itemPath);
                        failureDirectory = string.Empty;
                    }
                    else
                    {
                        // Otherwise, it's an item that's being imported from outside the explorer window.
                        // If the upload fails, we want to store the file in the "FailedUpload" folder to
                        // make it easier for the user to retrieve.
                        sourcePath = dropped.FilePath;
                        failureDirectory = FolderLocations.FailedUploadFolder;
                    }

                    // Do the file upload/move/copy
                    moveRequests.Add(new FileMoveRequest
                    {
                        Action = actionType,
                        CreationDate = File.GetCreationTime(itemPath),
                        Destination = CloudPath.HttpPath(Path.Combine(Model.FullPath, dropped.FileNameMap)),
                        Source = sourcePath,
                        UploadSnapshotAction = deleteSourcefiles ? UploadSnapshotAction.Add : UploadSnapshotAction.NoAction,
                        UploadFailureDirectory = failureDirectory,
                        Type = WindowsOSHelper.GetIOType(sourcePath),
                    });
                }
            });

            return moveRequests;
        }

        /// <summary>
        /// Announce that the the Service is not connected.
        /// </summary>
        public void AnnounceDisconnectedState(string message = null)
        {
            // Failures to notify are only logged, so callers can use this on any disconnected path
            // without their own try block.
            try
            {
                _service.AnnounceDisconnectedState();
            }
            catch (Exception ex)
            {
                _logger.Error("Can't send disconnected notification to agent.", ex);
            }
        }

        /// <summary>
        /// Refresh the local cache before the next request for this folder.
        /// </summary>
        public void RefreshCache()
        {
            // While disconnected the service is told directly and no refresh happens.
            if (!IsConnected)
            {
                _logger.Warn("Not connected, calling RefreshCache.");
                _service.AnnounceDisconnectedState();
                return;
            }

            // Refresh the cache associated with this folder.
            Context.Current.NSEFactory.RefreshChildren(Model.FullPath, FolderMetaDataRequest.CacheUsageOptions.MustRefresh);

            // Update only this folder (1-way refresh)
            RefreshView(true);
        }

        /// <summary>
        /// Yes/No prompt with Yes as the default; only Yes returns true, and DeleteItems skips
        /// deleting otherwise.
        /// </summary>
        [ExcludeFromCodeCoverage] // no logic, no need to cover with tests
        public bool ShowDeleteConfirmationMessage(string message)
        {
            return PaMessageBox.GetResponse(message, Context.Current.GetResourceByKey("DAV.Explorer.FolderItemPresenter.ShowDeleteConfirmationMessageCaption"),
                                                        MessageBoxButtons.YesNo, MessageBoxIcon.None, MessageBoxDefaultButton.Button1) == DialogResult.Yes;
        }

        /// <summary>
        /// Shown for every rename attempt, because OnChangeName never performs a rename.
        /// </summary>
        [ExcludeFromCodeCoverage] // no logic, no need to cover with tests
        public void ShowPermissionDeniedMessage()
        {
            PaMessageBox.ShowError(Context.Current.GetResourceByKey("DAV.Explorer.FolderItemPresenter.ShowPermissionDeniedMessageText"), 
                                                    Context.Current.GetResourceByKey("DAV.Explorer.FolderItemPresenter.ShowPermissionDeniedMessageCaption"), 
                                                    System.Windows.Forms.MessageBoxButtons.OK);
        }

        /// <summary>
        /// Shown by OnExternalDrop when the drop was not valid.
        /// </summary>
        [ExcludeFromCodeCoverage] // no logic, no need to cover with tests
        public void ShowInvalidOperationMessage()
        {
            PaMessageBox.ShowInfo(Context.Current.GetResourceByKey("DAV.Inbox.FolderEventHandlers.Error.NotSupported"), Context.Current.GetResourceByKey("DAV.Utilities.UserMessages.ActionNotSupportedError"), MessageBoxButtons.OK);
        }

        /// <summary>
        /// Files always sort after folders because this folder returns -1 against any file. Folder
        /// against folder compares by Name in natural order or by Date modified; every other
        /// column, disconnection, an undefined column id or an exception gives 0. A non-presenter
        /// item is logged and then its cast throws into the catch, which also gives 0.
        /// </summary>
        public override int CompareTo(NSEItem item2, ShellColumn column)
        {
            try
            {
                if (!IsConnected)
                {
                    _logger.Warn("Not connected, calling CompareTo.");
                    return 0;
                }

                if (!(item2 is IPresenterItem))
                    _logger.Error("Unknown NSE Item type was expecting IViewItem.");

                // Example: folder "Z" against file "a.txt" gives -1 whatever the column, so "Z" is
                // listed first.
                if (item2 is FileItemPresenter)
                {
                    return -1;
                }

                if (!Enum.IsDefined(typeof(ColumnIdentifiers), column.PropertyIdentifier))
                {
                    _logger.Error("Unknown column Type.");
                    return 0;
                }

                var columnId = (ColumnIdentifiers)column.PropertyIdentifier;
                var secondItem = ((IPresenterItem)item2).Model;
                switch (columnId)
                {
                    case ColumnIdentifiers.ItemNameDisplay:
                        return NameCompare(Model.Name, secondItem.Name);
                    case ColumnIdentifiers.DateModified:
                        return DateTime.Compare(Model.LastWriteTime, secondItem.LastWriteTime);
                    default:
                        return 0;
                }
            }
            catch (Exception ex)
            {
                _logger.Error("Can't compare items.", ex);
                return 0;
            }
        }

        /// <summary>
        /// Name Compare 
        /// </summary>
        /// <param name="name1"></param>
        /// <param name="name2"></param>
        /// <returns></returns>
        /// !! DO NOT change this method, it is used by the integration test framework.   !!!
        public static int NameCompare(string name1, string name2)
        {
            // Splits a name into runs of digits and runs of other characters, e.g. "v10b2" becomes
            // "v", "10", "b", "2".
            string pattern = @"(\d+)|(\D+)";
            var reg = new Regex(pattern);

            var collection = reg.Matches(name1);

            var list1 = new List<string>();
            // Add all the matched value to list.
            for (int i = 0; i < collection.Count; i++)
            {
                // Group 0 is the whole match, so counting starts at 1; each match fills exactly
                // one of the two groups, so every match adds one value.
                for (int j = 1; j < collection[i].Groups.Count; j++)
                {
                    string value = collection[i].Groups[j].Value;
                    if (!string.IsNullOrEmpty(value))
                    {
                        list1.Add(value);
                    }
                }
            }

            collection = reg.Matches(name2);

            var list2 = new List<string>();

            for (int i = 0; i < collection.Count; i++)
            {
                for (int j = 1; j < collection[i].Groups.Count; j++)
                {
                    string value = collection[i].Groups[j].Value;
                    if (!string.IsNullOrEmpty(value))
                    {
                        list2.Add(value);
                    }
                }
            }

            string[] valueList1 = list1.ToArray();
            string[] valueList2 = list2.ToArray();

            // Part-by-part comparison only when both names split into the same number of parts;
            // e.g. "file9" against "file10" compares "file" equal and then 9 below 10, giving -1
            // where a plain text compare would put "file10" first. Names with different part
            // counts, such as "a1" and "a1b", fall to the whole-string comparison.
            if (valueList1.Length == valueList2.Length)
            {
                int j = 0;
                for (int i = 0; i < valueList1.Length; i++)
                {
                    // Digital Sort & Strings Sort
                    double part1, part2;
                    // Digit runs parse as numbers; equal values such as "01" and "1" decide
                    // nothing and the loop moves on to the next part.
                    bool isNumber1 = Double.TryParse(valueList1[i], out part1);
                    bool isNumber2 = Double.TryParse(valueList2[j], out part2);
                    if (isNumber1 && isNumber2)
                    {
                        if (part1 > part2)
                        {
                            return 1;
                        }
                        else if (part2 > part1)
                        {
                            return -1;
                        }
                    }
                    else
                    {
                        // Text parts compare ignoring case with the invariant culture, and the
                        // first difference decides.
                        int ret = String.Compare(valueList1[i], valueList2[j], StringComparison.InvariantCultureIgnoreCase);
                        if (ret != 0)
                        {
                            return ret;
                        }
                    }

                    if (i + 1 > valueList1.Length && j + 1 <= valueList2.Length)
                    {
                        return -1;
                    }
                    else if (i + 1 <= valueList1.Length && j + 1 > valueList2.Length)
                    {
                        return 1;
                    }
                    else if (i == valueList1.Length && j == valueList2.Length)
                    {
                        return 0;
                    }

                    j++;
                }
            }

            // Reached when the part counts differ or every part tied, e.g. "a01" against "a1",
            // whose parts compare equal numerically and are decided here.
            return String.Compare(name1, name2, StringComparison.InvariantCultureIgnoreCase);
        }

        /// <summary>
        /// Opens the selected files and ignores any selected folders; returns true whenever it gets
        /// this far, including when no file was selected.
        /// </summary>
        public override bool OnOpen(ExecuteMenuitemsEventArgs e)
        {
            try
            {
                if (!IsConnected)
                {
                    _logger.Warn("Not connected, calling OnOpen.");
                    AnnounceDisconnectedState();
                    return false;
                }

                using (AutoCursor.AppStartingCursor())
                {
                    var toOpen = new List<IOModel>();

                    foreach (NSEItem item in e.Children)
                    {
                        if (item is FileItemPresenter)
                        {
                            toOpen.Add(((FileItemPresenter)item).Model);
                        }
                    }

                    if (toOpen.Count > 0)
                    {
                        OpenItems(toOpen);
                    }

                    return true;
                }
            }
            catch (Exception ex)
            {
                _logger.Error("Can't open non-folder item.", ex);
                return false;
            }
        }

        /// <summary>
        /// Downloads first and stops if the connection dropped meanwhile. In-use files came back
        /// from the download without being replaced and are skipped here, so a document already
        /// open is not launched again.
        /// </summary>
        public void OpenItems(List<IOModel> models)
        {
            var downloaded = DownloadFilesFromServer(models);
            if (!IsConnected)
            {
                return;
            }

            downloaded.ForEach(model =>
            {
                try
                {
                    // if open has more than 1 item, sometimes it actually runs as URL collect (in overriden GetData), but second time as OnOpenExecute
                    if (!WindowsOSHelper.FileInUse(model.FullPath))
                    {
                        ProcessHelper.OpenFile(model.FullPath);
                    }
                }
                catch (Exception e)
                {
                    _logger.Error(string.Format("Error opening process for: {0}", model.FullPath), e);
                    PaMessageBox.ShowError(UserMessages.GenericError());
                }
            });
        }

        /// <summary>
        /// Never renames: while connected the permission message is shown, and every path returns
        /// false.
        /// </summary>
        public override bool OnChangeName(ChangeNameEventArgs e)
        {
            try
            {
                if (!IsConnected)
                {
                    _logger.Warn("Not connected, calling OnChangeName.");
                    AnnounceDisconnectedState();
                    return false;
                }

                // For now, we don't support rename so just inform the user
                ShowPermissionDeniedMessage();
                return false;
            }
            catch (Exception ex)
            {
                _logger.Error("Can't rename item in Windows Explorer.", ex);
                return false;
            }
        }

        /// <summary>
        /// Matches the frame's Refresh command by its caption and forces the children cache to
        /// reload before the base handling runs.
        /// </summary>
        public override void OnExecuteFrameCommand(ExecuteFrameCommandEventArgs e)
        {
            if (String.Equals(e.MenuItem.Caption, "Refresh", StringComparison.InvariantCultureIgnoreCase))
            {
                Context.Current.NSEFactory.RefreshChildren(Model.FullPath, FolderMetaDataRequest.CacheUsageOptions.MustRefresh);
            }

            base.OnExecuteFrameCommand(e);
        }

        /// <summary>
        /// Dispatches by verb: Delete with confirmation, the custom Refresh, opening a folder, Send
        /// To entries, version history and attach-to-email; any other verb goes to the base class.
        /// Exceptions are logged only.
        /// </summary>
        public override void OnExecuteMenuItem(ExecuteMenuitemsEventArgs e)
        {
            try
            {
                using (AutoCursor.AppStartingCursor())
                {

                    if (e.MenuItem.Verb == "Delete")
                    {
                        if (!IsConnected)
                        {
                            _logger.Warn("Not connected, calling OnExecuteMenuItem.");
                            AnnounceDisconnectedState();
                        }

                        DeleteItems(e.Children, true);
                    }

                    else if (e.MenuItem.Verb == _refreshVerb)
                    {
                        if (!IsConnected)
                        {
                            _logger.Warn("Not connected, calling OnExecuteMenuItem.");
                            _service.AnnounceDisconnectedState();
                            return;
                        }

                        // With a selection only the selected folders are refreshed; with none,
                        // this folder is.
                        if (e.Children.Any())
                        {
                            // Each selected folder is refreshed. Files in a mixed selection are
                            // skipped.
                            foreach (FolderItemPresenter folder in e.Children.OfType<FolderItemPresenter>())
                            {
                                folder.RefreshCache();
                            }
                        }
                        else
                        {
                            RefreshCache();
                        }
                    }
                    else if (e.MenuItem.Verb == "openfolder")
                    {
                        // Cast is lazy and FirstOrDefault takes one element, so only the first
                        // selected item has to be an NSEFolder; only that item is browsed into.
                        NSEFolder folderItem = (NSEFolder)e.Children.Cast<NSEFolder>().FirstOrDefault();
                        if (folderItem != null)
                        {
                            BrowseToChild(folderItem);
                        }
                    }
                    else if (e.MenuItem.Verb.Contains(_sendToMarker))
                    {
                        // The marker proves the verb came from the Send To submenu; the handler is
                        // then found again by the item's caption.
                        var item = SendToMenuItem.GetByCaption(e.MenuItem.Caption);

                        if (item != null)
                        {
                            // Every selected file is downloaded first so the handler gets paths to
                            // copies on disk; the full selection is passed on, whatever the
                            // download returned.
                            var selectedFileItems = e.Children.ToList()
                                .Where(nseItem => nseItem is FileItemPresenter).ToList();
                            var selectedFiles = selectedFileItems.ConvertAll(input => ((FileItemPresenter)input).Model);

                            // Copy all the files locally first.
                            DownloadFilesFromServer(selectedFiles);

                            // Send the list of full paths to the registered handler.
                            item.Invoke(selectedFiles.ConvertAll(input => input.FullPath).ToList());
                        }
                    }
                    else if (e.MenuItem.Verb == _versionHistVerb)
                    {
                        // The menu offers this verb only for a single selected file, so the first
                        // file item is the one chosen.
                        var selectedFileItem = e.Children.ToList()
                                .Where(nseItem => nseItem is FileItemPresenter).FirstOrDefault();

                        IOModel selectedFile = ((FileItemPresenter)selectedFileItem).Model;

                        string uri = string.Empty;
                        string verUri = selectedFile.VersionHistoryUri;

                        try
                        {
                            if (string.IsNullOrEmpty(verUri))
                            {
                                throw new Exception("Url not provided for browser navigation.  Cannot open browser page.");
                            }

                            // The {0} placeholder in VersionHistoryUri receives the token from
                            // GetTransferToken; an empty URI or token is raised as an exception so
                            // the same message and log path handle it.
                            uri = _service.GetTransferToken();
                            if (string.IsNullOrEmpty(uri))
                            {
                                throw new Exception("No Transfer Token returned.");
                            }
                            CommonUtils.LaunchBrowser(string.Format(verUri, uri));
                        }
                        catch (Exception ex)
                        {
                            PaMessageBox.ShowError(UserMessages.CannotOpenBrowserPage);
                            _logger.Error("Error trying to navigate to uri: " + (verUri ?? string.Empty) + ". ", ex);
                        }
                    }
                    else if (e.MenuItem.Verb == _attachToEmailVerb)
                    {
                        // Takes the files from GetSelectedItems rather than e.Children. The work
                        // runs on a new STA thread, since the COM calls to Outlook need one: it
                        // downloads with a progress dialog and then attaches the files that
                        // arrived.
                        ThreadStart createNewEmail = null;
                        var files = GetSelectedItems().OfType<FileItemPresenter>().ToList();

                        if (files.Count > 0)
                        {
                            // This code Runs in STA to prevent the OLE Not Initialized exception.
                            // http://stackoverflow.com/questions/389755/outlook-automation-with-wpf
                            try
                            {
                                if (createNewEmail == null)
                                {
                                    createNewEmail = () =>
                                        {
                                            // Add % icon status.
                                            var downloadedFiles = this.CreateProgressDialog(files);

                                            // After the downloading lets attach files in Outlook when downloaded files are greater than zero.
                                            if (downloadedFiles.Count > 0)
                                            {
                                                // Sorted by size ascending, so the smallest file is
                                                // attached first; e.g. files of 5 MB and 1 MB attach
                                                // the 1 MB file first.
                                                this.CreateEmailWithAttachments(downloadedFiles.OrderBy(x => x.Value).Select(x => x.Key).ToList());
                                            }
                                        };
                                }

                                // The thread is started and not joined, so the menu call returns
                                // at once; errors inside it are handled only by
                                // CreateProgressDialog and CreateEmailWithAttachments.
                                Thread myThread = new Thread(createNewEmail);
                                myThread.SetApartmentState(ApartmentState.STA);
                                myThread.Start();
                            }
                            catch (Exception ex)
                            {
                                _logger.Error(ex);
                            }
                        }
                    }
                    else
                    {
                        base.OnExecuteMenuItem(e);
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.Error("Can't execute MenuItem.", ex);
            }
        }

        /// <summary>
        /// Delete-key path: returns the DeleteItems result, which is true when the user declines or
        /// no file was deleted and false after a deletion; disconnected gives false.
        /// </summary>
        public override bool OnDelete(ExecuteMenuitemsEventArgs e)
        {
            try
            {
                if (!IsConnected)
                {
                    _logger.Warn("Not connected, calling OnDelete.");
                    AnnounceDisconnectedState();
                    return false;
                }

                return DeleteItems(e.Children, true);
            }
            catch (Exception ex)
            {
                _logger.Error("Can't delete item.", ex);
                return false;
            }
        }

        public override void OnCut(ExecuteMenuitemsEventArgs e)
        {
            // Lazy query; it is evaluated again for each Contains test below.
            var ch = e.Children.OfType<FileItemPresenter>();
            var list = this.GetChildren(new GetChildrenEventArgs(ChildrenType.Files));
            var fileList = list.OfType<FileItemPresenter>();

            //NOTE: We need to tell explorer that we are cutting something, so that
            //we can "uncut" later. We currently do not have a good way to see the
            //"Shift Cut" operation, so we can't use that as a trigger. The "uncut"
            //stuff is not really needed, but since out file system behaves like
            //another drive, it is better to support this.

            foreach (var item in fileList)
            {
                // Contains uses FileItemPresenter equality, so the selected items must compare
                // equal to the instances GetChildren returns; every unselected file loses an
                // earlier cut mark.
                if (ch.Contains(item))
                {
                    item.IntendToCut = true;
                }
                else
                {
                    item.IntendToCut = false;
                }
            }

            // NOTE: We say that we should refresh every child of this folder
            // every time that cut or copy happens - we might just want to
            // accept the first parameter, but right now we don't have a good
            // way to do that.
            NotifyUpdated();

            base.OnCut(e);
        }

        /// <summary>
        /// Clears the cut mark on every file child, so a copy after a cut leaves nothing marked as
        /// cut.
        /// </summary>
        public override void OnCopy(ExecuteMenuitemsEventArgs e)
        {
            //NOTE: We need to tell explorer that we are cutting something, so that
            //we can "uncut" later. When we do a copy operation after a cut operation
            //this will give us a good way to "uncut".
            var list = this.GetChildren(new GetChildrenEventArgs(ChildrenType.Files));
            var fileList = list.OfType<FileItemPresenter>();

            foreach (var item in fileList)
            {
                item.IntendToCut = false;
            }

            // NOTE: We say that we should refresh every child of this folder
            // every time that cut or copy happens - we might just want to
            // accept the first parameter, but right now we don't have a good
            // way to do that.
            NotifyUpdated();

            base.OnCopy(e);
        }

        /// <summary>
        /// Writes the version GUID (16 bytes), the type GUID (16 bytes) and the name as a
        /// length-prefixed string; DeserializeChild reads them back in the same order, so the two
        /// must change together.
        /// </summary>
        public override void Serialize(BinaryWriter writer)
        {
            try
            {
                writer.Write(Version.ToByteArray());
                writer.Write(FolderTypeId.ToByteArray());
                writer.Write(Model.Name);
            }
            catch (Exception ex)
            {
                _logger.Error("Can't serialize item data.", ex);
            }
        }

        /// <summary>
        /// This page is needed to deal with a shallow structure like how the file system looks when you first attach(only the root),
        /// and then go into the root directory and then after that you have a full tree up to that point.
        /// I don't know a better way to deal with this, but we need to be able to create a FolderItemPresenter for our root folders that was
        /// not previously serialized and to return the actual file for the children that are FileItems that was an update from a previous run.
        /// </summary>
        /// <param name="reader"></param>
        /// <returns></returns>
        public override NSEItem DeserializeChild(BinaryReader reader)
        {
            try
            {
                // While disconnected nothing is rebuilt and the shell gets null.
                if (!IsConnected)
                {
                    _logger.Warn("Not connected, calling DeserializeChild.");
                    return null;
                }

                Guid serializationVersion;

                try
                {
                    // ReadBytes returns fewer than 16 bytes at the end of the stream, and the Guid
                    // constructor throws for any other length, which is caught here and gives
                    // null.
                    serializationVersion = new Guid(reader.ReadBytes(16));
                }
                catch (Exception ex)
                {
                    _logger.Error("Can't get GUID from byte array for version number.", ex);
                    return null;
                }

                // Either the folder or the file version marks data written by these presenters;
                // anything else is foreign data and gives null.
                if (serializationVersion != FolderItemPresenter.Version && serializationVersion != FileItemPresenter.Version)
                {
                    return null;
                }

                Guid serializedItemType;
                try
                {
                    serializedItemType = new Guid(reader.ReadBytes(16));
                }
                catch (Exception ex)
                {
                    _logger.Error("Can't get GUID from byte array for file or folder type .", ex);
                    return null;
                }

                string serializedName = reader.ReadString();
                // Example: this folder's path with the stored name "Sub" gives the child path
                // "...\Sub".
                var newFullPath = Path.Combine(Model.FullPath, serializedName);
                // A path not yet in the factory gets a fresh instance, a subclass folder through
                // CreateInstance or a FileItemPresenter for any other type. A path already present
                // returns the factory's child, or a fresh instance when the lookup by name fails.
                if (!Context.Current.NSEFactory.ContainsKey(newFullPath))
                {
                    if (serializedItemType == FolderItemPresenter.FolderTypeId)
                    {
                        return CreateInstance(_service, new IOModel { FullPath = newFullPath, Name = serializedName });
                    }
                    else
                    {
                        return new FileItemPresenter(_service, Model.FullPath, serializedName);
                    }
                }
                else //Iam not sure we should ever actually get here.
                {
                    NSEItem targetFile;
                    if (!TryGetChildByName(serializedName, out targetFile))
                    {
                        if (serializedItemType == FolderItemPresenter.FolderTypeId)
                        {
                            return CreateInstance(_service, new IOModel { FullPath = newFullPath, Name = serializedName });
                        }
                        else
                        {
                            targetFile = new FileItemPresenter(_service, Model.FullPath, serializedName);
                        }
                    }
                    return targetFile;
                }
            }
            catch (Exception ex)
            {
                _logger.Error("Can't deserialize child for folder.", ex);
                return null;
            }
        }

        /// <summary>
        /// Written first by Serialize; data written with any other value is rejected by
        /// DeserializeChild.
        /// </summary>
        public static readonly Guid Version = new Guid("{89B59014-FCE4-47D9-98D4-661C644208CD}");

        /// <summary>
        /// Written second by Serialize; DeserializeChild compares against it to choose between a
        /// folder and a file.
        /// </summary>
        public static Guid FolderTypeId = new Guid("{DEDF1F7C-D8B1-424D-8C88-00ADDF6A9550}");

        /// <summary>
        /// Each subclass's identifier; JunctionPoint and the native folder creation in Init are
        /// both built from it.
        /// </summary>
        public abstract Guid GUID { get; }
        /// <summary>
        /// Supplies the display names used for the root path, the root test and menus, and
        /// AcceptsOtherClientDocs for drops.
        /// </summary>
        public abstract Product Product { get; }

        /// <summary>
        /// Subclasses must implement this as a non-argument constructor.  This is needed to facilitate deserialization.
        /// </summary>
        /// <example>
        ///  protected override FolderItemPresenter CreateInstance(..)
        ///  {
        ///     // returns an instance of "SimplePracticePresenter"
        ///     return new Main();
        ///  }
        /// 
        /// </example>
        /// <param name="service"></param>
        /// <param name="fromAdcFolder"></param>
        /// <returns></returns>
        public abstract FolderItemPresenter CreateInstance(IContentManagerService service, IOModel fromAdcFolder);

        /// <summary>
        /// Raises _isRegisterInProcess around the removal so instances built meanwhile take the
        /// bare-model branch of the parameterless constructor.
        /// </summary>
        [ExcludeFromCodeCoverage] // no logic, no need to cover with tests
        protected static void UnregisterBase(Type type, PaProductFamily productFamily)
        {
            _isRegisterInProcess = true;
            NSEInstaller.DeleteRegEntries(type);
            UnregisterExtension(type);
            _isRegisterInProcess = false;
        }

        /// <summary>
        /// Registers the extension before writing the installer entries, the reverse of the order
        /// used by UnregisterBase.
        /// </summary>
        [ExcludeFromCodeCoverage] // no logic, no need to cover with tests
        protected static void RegisterBase(Type type, PaProductFamily productFamily)
        {
            _isRegisterInProcess = true;
            RegisterExtension(type);
            NSEInstaller.CreateRegEntries(type);
            _isRegisterInProcess = false;
        }

        /// <summary>
        /// Optionally refreshes the cache with UseCacheOrFetch rather than forcing a reload, then
        /// notifies the shell for each of the three installed locations: always an update, and on
        /// major versions below 6 also a rename with the same old and new path, so three or six
        /// notifications in all.
        /// </summary>
        public void RefreshRootFolder(bool refreshcache = false)
        {
            if (refreshcache)
            {
                Context.Current.NSEFactory.RefreshChildren(Model.FullPath, FolderMetaDataRequest.CacheUsageOptions.UseCacheOrFetch);
            }

            foreach (var folder in InstalledLocations)
            {
                if (Environment.OSVersion.Version.Major < 6)
                {
                    Shell32.NotifyShellChange(HChangeNotifyEventID.SHCNE_RENAMEFOLDER, folder, folder);
                }
                Shell32.NotifyShellChange(HChangeNotifyEventID.SHCNE_UPDATEDIR, folder, null);
            }
        }

        /// <summary>
        /// Static, so all instances see it; set only by RegisterBase and UnregisterBase and read by
        /// the parameterless constructor.
        /// </summary>
        private static bool _isRegisterInProcess;
        /// <summary>
        /// Set by GetChildFromDisplayName for a name that does not exist yet, then consumed and
        /// cleared by OnSaveDialogOkClicked.
        /// </summary>
        private string _saveAsFullFileName = null;

        /// <summary>
        /// This method creates an email in Outlook, attaches the given files and shows it.
        /// </summary>
        /// <param name="files">Full paths of the files to attach.</param>
        private void CreateEmailWithAttachments(List<string> files)
        {
            // Late-bound COM against Outlook: a running instance is reused, otherwise one is
            // created from the ProgID. When the ProgID is unknown oApp stays null and nothing else
            // happens, with no message. Otherwise a mail item is created, the files are attached,
            // the message is displayed and its window is brought to the front.
            dynamic oApp = null;

            string errorMessage = string.Empty;

            try
            {
                try
                {
                    // First we look if there's a running instance of Outlook
                    oApp = Marshal.GetActiveObject("Outlook.Application");
                }
                catch (COMException)
                {
                    // Outlook is probably not running. Try to create a new instance.
                    // get the Outlook.Application type

                    Type outlookType = Type.GetTypeFromProgID("Outlook.Application");
                    // if not found, we assume Outlook is not installed
                    if (outlookType != null)
                    {
                        // create instance using the type
                        oApp = System.Activator.CreateInstance(outlookType);
                    }
                }
            }
            catch (Exception ex)
            {
                errorMessage = ("Can't run Outlook Application.");
                PaMessageBox.ShowError(errorMessage);
                _logger.Error(errorMessage, ex);
            }

            if (oApp != null)
            {
                dynamic oMai = null;
                dynamic atts = null;
                dynamic oInspector = null;
                try
                {
                    // The numeric arguments here and in Attachments.Add are passed through to
                    // Outlook as given.
                    oMai = oApp.CreateItem(0x0);
                    atts = oMai.Attachments;
                    foreach (string file in files)
                    {
                        try
                        {
                            dynamic oAttach = atts.Add(file, 1, Type.Missing, Type.Missing);
                            ComHelper.ReleaseComObj(oAttach);
                        }
                        catch (Exception ex)
                        {
                            // occurs when email option is prevented, no email is even associated to doc
                            // or if attachment is invalid/corrupt, continue and let user decide what to do
                            PaMessageBox.ShowWarning(ex.Message);
                            // The first failing attachment shows a warning and skips the rest, but
                            // the message is still displayed with the files already attached.
                            _logger.Error(errorMessage, ex);
                            break;
                        }
                    }

                    // email has to be created before it's realized throught the Inspector object
                    oMai.Display();

                    // refresh the object, because sometimes changes aren't reflected
                    // until we access it again
                    // source // http://www.codeproject.com/Questions/465288/Problem-for-collection-attachments#answer2
                    oInspector = oMai.GetInspector;
                    // The inspector is cast to IOleWindow to get its window handle, which
                    // SetForegroundWindow then brings forward.
                    IOleWindow ioleWindow = (IOleWindow)oInspector;
                    IntPtr hwnd;
                    ioleWindow.GetWindow(out hwnd);
                    SetForegroundWindow(hwnd);

                }
                catch (Exception ex)
                {
                    //catch and swallow rather than let propogate out and crash PA.
                    errorMessage = "Can't create new email with attachments in Outlook.";
                    PaMessageBox.ShowError(errorMessage);
                    _logger.Error(errorMessage, ex);
                }
                finally
                {
                    // Every COM reference taken here is released, including the application object
                    // even when it was an instance that was already running.
                    ComHelper.ReleaseComObj(atts);
                    ComHelper.ReleaseComObj(oMai);
                    ComHelper.ReleaseComObj(oInspector);
                    ComHelper.ReleaseComObj(oApp);
                }
            }
        }

        /// <summary>
        /// Returns a map from downloaded path to size; it is empty when there are no files or when
        /// the total is over the limit and the user declines. Otherwise a standard progress dialog
        /// with no owner window is shown and Progress does the downloads.
        /// </summary>
        private Dictionary<string, long> CreateProgressDialog(List<FileItemPresenter> filesToDownload)
        {
            var downloadedFiles = new Dictionary<string, long>();

            // When selected number of items are equal to zero or list of items are more than 20 megabytes we don't proceed for download.
            if (filesToDownload.Count() == 0 || this.IsAttachmentExceedsLimit(filesToDownload))
            {
                return downloadedFiles;
            }

            try
            {
                var type = ExplorerProgressDialog.ProgressDialogType.StandardProgress;
                var _progDlg = new ExplorerProgressDialog(IntPtr.Zero, type);
                _progDlg.ShowDialog(new[] { ExplorerProgressDialog.PROGDLG.AUTOTIME });
                downloadedFiles = this.Progress(filesToDownload, _progDlg);
            }
            catch (Exception ex)
            {
                _logger.Error(ex);
            }

            return downloadedFiles;
        }

        /// <summary>
        /// Checks for cancellation before each file, shows its name and position, downloads it,
        /// records its path and size, and moves the bar forward. A failed download returns an empty
        /// list, so Add gets a null key and throws; that and a repeated path are logged and the
        /// file is skipped. The dialog is closed after the loop in every case.
        /// </summary>
        private Dictionary<string, long> Progress(List<FileItemPresenter> filesToDownload, ExplorerProgressDialog progressDialog)
        {
            var downloadedFiles = new Dictionary<string, long>();
            for (int i = 0; i < filesToDownload.Count; i++)
            {
                if (progressDialog.HasUserCancelled)
                {
                    break;
                }

                try
                {
                    IOModel item = filesToDownload[i].Model;
                    progressDialog.NameString = item.Name;
                    progressDialog.StatusString = string.Format("{0} of {1} file(s) are downloading", i + 1, filesToDownload.Count);

                    // Download file from server to local machine for attaching to it then creating email at the end.
                    List<IOModel> files = this.DownloadFilesFromServer(new List<IOModel>() { item });
                    var firstFile = files.Select(x => x.FullPath).FirstOrDefault();
                    downloadedFiles.Add(firstFile, item.Size);

                    // Integer percentage after each file; e.g. 3 files give 33, 66 and 100.
                    uint value = Convert.ToUInt32(((i + 1) * 100) / filesToDownload.Count);
                    progressDialog.Value = value;
                }
                catch (Exception ex)
                {
                    _logger.Error(ex);
                }
            }

            progressDialog.CloseDialog();

            return downloadedFiles;
        }

        /// <summary>
        /// Over the limit a warning shows the limit in megabytes, 20480000 / 1024000 = 20; Yes
        /// continues and any other answer stops. Exactly 20480000 bytes passes without a prompt
        /// because the test is strictly greater.
        /// </summary>
        private bool IsAttachmentExceedsLimit(List<FileItemPresenter> filesToDownload)
        {
            // Calculate total size of the files.
            if (this.CalcFilesSize(filesToDownload) > _fileAttachmentLimit)
            {
                // Alert for slow attachments
                string message = string.Format(Context.Current.GetResourceByKey("DAV.Explorer.FolderItemPresenter.ShowAttachWarningMessageText"), _fileAttachmentLimit / (1024 * 1000));

                return PaMessageBox.ShowWarning(message, MessageBoxButtons.YesNo, MessageBoxDefaultButton.Button1) != DialogResult.Yes;
            }

            return false;
        }

        /// <summary>
        /// Adds the Model.Size values of the files as a long.
        /// </summary>
        private long CalcFilesSize(List<FileItemPresenter> filesToDownload)
        {
            return filesToDownload.Sum(x => x.Model.Size);
        }

        /// <summary>
        /// Needed for creating an email in Outlook with attached documents.
        /// </summary>
        [ComImport, InterfaceType(ComInterfaceType.InterfaceIsIUnknown), Guid("00000114-0000-0000-C000-000000000046")]
        private interface IOleWindow
        {
            /// <summary>
            /// ComImport maps methods to interface slots by declaration order, so GetWindow must
            /// stay first and ContextSensitiveHelp second.
            /// </summary>
            void GetWindow(out IntPtr phWnd);
            /// <summary>
            /// Declared so the slot layout matches the COM interface.
            /// </summary>
            void ContextSensitiveHelp([In, MarshalAs(UnmanagedType.Bool)] bool fEnterMode);
        }
    }
}
