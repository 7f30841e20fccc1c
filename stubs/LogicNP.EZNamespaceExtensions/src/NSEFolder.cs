// Plain stand-in for the LogicNP EZNamespaceExtensions host library, which can't be had here: the base
// of a virtual folder (the library's side of IShellFolder/IShellView/IContextMenu/IDropTarget) and its
// registration. Written from the callers in 001/002/004, not from the vendor's code.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Microsoft.Win32;

namespace LogicNP.EZNamespaceExtensions
{
    /// <summary>
    /// A virtual folder. Explorer (the host) calls the virtual methods in its own order; the folder
    /// code calls back the services (selection, RefreshView, NotifyUpdated, BrowseToChild), which this
    /// stand-in hands to the host as events.
    /// </summary>
    public abstract class NSEFolder : NSEItem
    {
        private const string MyComputerNameSpace = @"Software\Microsoft\Windows\CurrentVersion\Explorer\MyComputer\NameSpace\";
        private const string DesktopNameSpace = @"Software\Microsoft\Windows\CurrentVersion\Explorer\Desktop\NameSpace\";

        // The host's clipboard: what Cut or Copy put there, and with which effect.
        private static NSEDataObject _clipboard;
        private static DragDropEffects _clipboardEffect;

        private readonly List<NSEItem> _selection = new List<NSEItem>();

        /// <summary>Raised by RefreshView: the host lists the folder again. The flag is RefreshView's argument.</summary>
        public event Action<NSEFolder, bool> ViewRefreshRequested;

        /// <summary>Raised by NotifyUpdated: the host redraws the folder's items.</summary>
        public event Action<NSEFolder> Updated;

        /// <summary>Raised by BrowseToChild: the host opens the child folder in the view.</summary>
        public event Action<NSEFolder, NSEFolder> BrowseRequested;

        /// <summary>The window the folder is shown in; set by the host.</summary>
        public CommonDialogType HostType { get; set; }

        #region Callbacks

        public virtual IEnumerable GetChildren(GetChildrenEventArgs e)
        {
            return new NSEItem[0];
        }

        /// <summary>Rebuilds a child from the data its Serialize wrote.</summary>
        public virtual NSEItem DeserializeChild(BinaryReader reader)
        {
            return null;
        }

        /// <summary>The child whose display name is the given name (case ignored), or null.</summary>
        public virtual NSEItem GetChildFromDisplayName(GetChildFromDisplayNameEventArgs e)
        {
            foreach (NSEItem child in GetChildren(new GetChildrenEventArgs(ChildrenType.Folders | ChildrenType.Files)))
            {
                if (string.Equals(child.GetDisplayName(), e.DisplayName, StringComparison.OrdinalIgnoreCase))
                {
                    return child;
                }
            }

            return null;
        }

        public virtual NSEItem GetChildFromDisplayNameEx(GetChildFromDisplayNameEventArgs e)
        {
            return GetChildFromDisplayName(e);
        }

        public virtual ShellColumn[] GetColumns()
        {
            return new ShellColumn[0];
        }

        /// <summary>Where a root folder appears; read when the folder is registered.</summary>
        public virtual NSETargetInfo[] GetNSETargetInfoEx()
        {
            return new NSETargetInfo[0];
        }

        /// <summary>
        /// Fills the default verbs: for a selection Cut, Copy, Create shortcut, Delete and Rename as the
        /// selected items allow (the folder adds its own Open); for the folder's background Paste (when
        /// the clipboard holds something), Paste shortcut and Customize this folder.
        /// </summary>
        public virtual void GetMenuItems(GetMenuitemsEventArgs e)
        {
            if (e.Children.Length > 0)
            {
                var mask = NSEItemAttributes.CanMove | NSEItemAttributes.CanCopy | NSEItemAttributes.CanDelete | NSEItemAttributes.CanRename;
                var attributes = e.Children.Aggregate(mask, (all, item) => all & item.GetAttributes(mask));

                e.Menu.AddItem("Cu&t", "cut", "Moves the selected items to the clipboard.").Enabled = (attributes & NSEItemAttributes.CanMove) != 0;
                e.Menu.AddItem("&Copy", "copy", "Copies the selected items to the clipboard.").Enabled = (attributes & NSEItemAttributes.CanCopy) != 0;
                e.Menu.AddItem(string.Empty).Separator = true;
                e.Menu.AddItem("Create &shortcut", "link", "Creates shortcuts to the selected items.");
                e.Menu.AddItem("&Delete", "delete", "Deletes the selected items.").Enabled = (attributes & NSEItemAttributes.CanDelete) != 0;
                e.Menu.AddItem("Rena&me", "rename", "Renames the selected item.").Enabled = e.Children.Length == 1 && (attributes & NSEItemAttributes.CanRename) != 0;
            }
            else
            {
                e.Menu.AddItem("&Paste", "paste", "Inserts the items of the clipboard.").Enabled = _clipboard != null;
                e.Menu.AddItem("Paste &shortcut", "pasteshortcut", "Inserts shortcuts to the items of the clipboard.").Enabled = _clipboard != null;
                e.Menu.AddItem(string.Empty).Separator = true;
                e.Menu.AddItem("Customize this &folder...", "customize", "Changes how the folder looks.");
            }
        }

        /// <summary>
        /// Runs the library's own verbs, matched case-sensitively: open, delete, cut, copy, paste.
        /// Other verbs do nothing here.
        /// </summary>
        public virtual void OnExecuteMenuItem(ExecuteMenuitemsEventArgs e)
        {
            switch (e.MenuItem.Verb)
            {
                case "open":
                    OnOpen(e);
                    break;
                case "delete":
                    OnDelete(e);
                    break;
                case "cut":
                    OnCut(e);
                    break;
                case "copy":
                    OnCopy(e);
                    break;
                case "paste":
                    Paste();
                    break;
            }
        }

        public virtual bool OnOpen(ExecuteMenuitemsEventArgs e)
        {
            return false;
        }

        public virtual bool OnDelete(ExecuteMenuitemsEventArgs e)
        {
            return false;
        }

        /// <summary>Puts the selection on the clipboard to be moved.</summary>
        public virtual void OnCut(ExecuteMenuitemsEventArgs e)
        {
            _clipboard = CreateDataObject(e.Children);
            _clipboardEffect = DragDropEffects.Move;
        }

        /// <summary>Puts the selection on the clipboard to be copied.</summary>
        public virtual void OnCopy(ExecuteMenuitemsEventArgs e)
        {
            _clipboard = CreateDataObject(e.Children);
            _clipboardEffect = DragDropEffects.Copy;
        }

        /// <summary>An in-place rename; true when the item took the new name.</summary>
        public virtual bool OnChangeName(ChangeNameEventArgs e)
        {
            return false;
        }

        /// <summary>Explorer's own commands; Refresh lists the folder again.</summary>
        public virtual void OnExecuteFrameCommand(ExecuteFrameCommandEventArgs e)
        {
            if (e.MenuItem != null && string.Equals(e.MenuItem.Caption, "Refresh", StringComparison.OrdinalIgnoreCase))
            {
                RefreshView();
            }
        }

        /// <summary>Describes the selection on the data object of a drag or a copy.</summary>
        public virtual void GetDataObject(GetDataObjectEventArgs e)
        {
        }

        public virtual void DragEnter(NSEDragEventArgs e)
        {
            e.Effect = DragDropEffects.None;
        }

        public virtual void DragOver(NSEDragEventArgs e)
        {
            e.Effect = DragDropEffects.None;
        }

        public virtual void DragDrop(NSEDragEventArgs e)
        {
        }

        /// <summary>Called on the source folder once items dragged out of it were dropped elsewhere.</summary>
        public virtual void OnExternalDrop(NSEDragEventArgs e)
        {
        }

        public virtual void OnSelectionChanged()
        {
        }

        public virtual void OnViewInitialized()
        {
        }

        public virtual void OnViewDestroyed()
        {
        }

        public virtual void OnCommonDialogOKButtonClicked(CommonDialogOKButtonClickedEventArgs e)
        {
        }

        #endregion

        #region Services

        public IEnumerable<NSEItem> GetSelectedItems()
        {
            return _selection.ToArray();
        }

        public int GetSelectedItemCount()
        {
            return _selection.Count;
        }

        /// <summary>The host's selection in the folder's view.</summary>
        public void SetSelection(params NSEItem[] items)
        {
            _selection.Clear();
            _selection.AddRange(items ?? new NSEItem[0]);
        }

        public void RefreshView()
        {
            RefreshView(false);
        }

        public void RefreshView(bool flag)
        {
            var handler = ViewRefreshRequested;
            if (handler != null)
            {
                handler(this, flag);
            }
        }

        public void NotifyUpdated()
        {
            var handler = Updated;
            if (handler != null)
            {
                handler(this);
            }
        }

        public void BrowseToChild(NSEFolder child)
        {
            var handler = BrowseRequested;
            if (handler != null)
            {
                handler(this, child);
            }
        }

        /// <summary>
        /// The data object for a drag or a copy of items of this folder: made from the items, then
        /// described by GetDataObject.
        /// </summary>
        public NSEDataObject CreateDataObject(NSEItem[] items)
        {
            var data = new NSEDataObject { Children = items ?? new NSEItem[0] };
            GetDataObject(new GetDataObjectEventArgs(data.Children, data));
            return data;
        }

        /// <summary>Drops the clipboard's data on this folder, as a drag would.</summary>
        private void Paste()
        {
            if (_clipboard == null)
            {
                return;
            }

            var args = new NSEDragEventArgs(_clipboard, 0, _clipboardEffect);
            DragEnter(args);
            if (args.Effect != DragDropEffects.None)
            {
                DragDrop(args);
            }
        }

        #endregion

        #region Registration

        /// <summary>
        /// Registers a root folder class: its COM class under HKCR\CLSID\{guid} (with ShellFolder,
        /// DefaultIcon and InfoTip taken from GetNSETargetInfoEx of an instance made with the
        /// parameterless constructor) and the places it appears: My Computer, the desktop, or a
        /// file-system folder it stands for.
        /// </summary>
        public static void RegisterExtension(Type type)
        {
            var clsid = type.GUID.ToString("B");
            var folder = (NSEFolder)Activator.CreateInstance(type);
            var targets = folder.GetNSETargetInfoEx() ?? new NSETargetInfo[0];
            var first = targets.FirstOrDefault();

            using (var classKey = Registry.ClassesRoot.CreateSubKey(@"CLSID\" + clsid))
            {
                classKey.SetValue(string.Empty, first != null ? first.Caption : type.FullName);
                if (first != null)
                {
                    classKey.SetValue("InfoTip", first.InfoTip ?? string.Empty);
                    using (var icon = classKey.CreateSubKey("DefaultIcon"))
                    {
                        icon.SetValue(string.Empty, first.IconFile + "," + first.IconIndex);
                    }
                }

                using (var server = classKey.CreateSubKey("InprocServer32"))
                {
                    server.SetValue(string.Empty, "mscoree.dll");
                    server.SetValue("ThreadingModel", "Apartment");
                    server.SetValue("Class", type.FullName);
                    server.SetValue("Assembly", type.Assembly.FullName);
                    server.SetValue("RuntimeVersion", type.Assembly.ImageRuntimeVersion);
                    server.SetValue("CodeBase", new Uri(type.Assembly.Location).AbsoluteUri);
                }

                using (var shellFolder = classKey.CreateSubKey("ShellFolder"))
                {
                    shellFolder.SetValue("Attributes", unchecked((int)(first != null ? first.Attributes : NSEItemAttributes.Folder)), RegistryValueKind.DWord);
                }

                foreach (var target in targets)
                {
                    if ((target.Target & NSETarget.UseTargetFileSystemFolder) != 0)
                    {
                        using (var bag = classKey.CreateSubKey(@"Instance\InitPropertyBag"))
                        {
                            bag.SetValue("TargetFolderPath", target.FileSystemFolder ?? string.Empty);
                        }
                    }
                }
            }

            foreach (var target in targets)
            {
                string place = target.Target == default(NSETarget) ? MyComputerNameSpace
                             : (target.Target & NSETarget.UseTargetFolder) != 0 ? DesktopNameSpace
                             : null;
                if (place != null)
                {
                    using (var key = Registry.LocalMachine.CreateSubKey(place + clsid))
                    {
                        key.SetValue(string.Empty, target.Caption ?? string.Empty);
                    }
                }
            }
        }

        /// <summary>Removes what RegisterExtension wrote.</summary>
        public static void UnregisterExtension(Type type)
        {
            var clsid = type.GUID.ToString("B");
            Registry.LocalMachine.DeleteSubKeyTree(MyComputerNameSpace + clsid, false);
            Registry.LocalMachine.DeleteSubKeyTree(DesktopNameSpace + clsid, false);
            Registry.ClassesRoot.DeleteSubKeyTree(@"CLSID\" + clsid, false);
        }

        #endregion
    }
}
