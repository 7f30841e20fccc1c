using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;
using LogicNP.EZNamespaceExtensions;
using LogicNP.EZShellExtensions;
using Microsoft.Win32;

namespace ExplorerHost
{
    /// <summary>
    /// Explorer's part, as far as the Explorer integration sees it: registration (what regasm does),
    /// creating a root by its class id, and the calls Explorer makes for each job, in Explorer's order.
    /// Everything that comes back is written to the output.
    /// </summary>
    public class Explorer
    {
        private const string MyComputerNameSpace = @"Software\Microsoft\Windows\CurrentVersion\Explorer\MyComputer\NameSpace";

        private readonly TextWriter _out;
        private readonly Dictionary<NSEFolder, AutoResetEvent> _refreshes = new Dictionary<NSEFolder, AutoResetEvent>();

        public Explorer(TextWriter output)
        {
            _out = output;
        }

        #region Registration and roots

        /// <summary>What regasm does: runs the [ComRegisterFunction] methods of the assemblies' classes.</summary>
        public void Register(params Assembly[] assemblies)
        {
            foreach (var method in ComFunctions(assemblies, typeof(ComRegisterFunctionAttribute)))
            {
                _out.WriteLine("register   {0}", method.DeclaringType.FullName);
                Invoke(method);
            }
        }

        /// <summary>What regasm /u does: runs the [ComUnregisterFunction] methods.</summary>
        public void Unregister(params Assembly[] assemblies)
        {
            foreach (var method in ComFunctions(assemblies, typeof(ComUnregisterFunctionAttribute)))
            {
                _out.WriteLine("unregister {0}", method.DeclaringType.FullName);
                Invoke(method);
            }
        }

        /// <summary>The class ids listed under My Computer, as Explorer finds its virtual folders.</summary>
        public List<Guid> RootsUnderMyComputer()
        {
            using (var key = Registry.LocalMachine.OpenSubKey(MyComputerNameSpace))
            {
                return key == null
                           ? new List<Guid>()
                           : key.GetSubKeyNames().Select(n => { Guid g; return Guid.TryParse(n, out g) ? g : Guid.Empty; })
                                .Where(g => g != Guid.Empty).ToList();
            }
        }

        /// <summary>COM activation by class id: the assembly and class registered under InprocServer32.</summary>
        public NSEFolder CreateRoot(Guid clsid)
        {
            using (var server = Registry.ClassesRoot.OpenSubKey(@"CLSID\" + clsid.ToString("B") + @"\InprocServer32"))
            {
                if (server == null)
                {
                    throw new InvalidOperationException("Class not registered: " + clsid.ToString("B"));
                }

                var codeBase = new Uri((string)server.GetValue("CodeBase")).LocalPath;
                var type = Assembly.LoadFrom(codeBase).GetType((string)server.GetValue("Class"), true);
                _out.WriteLine("create     {0} {1}", clsid.ToString("B"), type.FullName);
                return (NSEFolder)Activator.CreateInstance(type);
            }
        }

        #endregion

        #region Showing and browsing

        /// <summary>The root in the navigation pane: where it appears, its name, attributes, icon, overlay and tip.</summary>
        public void ShowRoot(NSEFolder root)
        {
            foreach (var target in root.GetNSETargetInfoEx())
            {
                _out.WriteLine("target     {0} [{1}] folder={2} icon={3},{4} tip=\"{5}\"",
                               target.Caption, target.Target, target.FileSystemFolder, Path.GetFileName(target.IconFile), target.IconIndex, target.InfoTip);
            }

            _out.WriteLine("root       {0}", Describe(root));
        }

        /// <summary>
        /// Opens the folder's view and lists it: the children, each one's ID, attributes, names, icon,
        /// overlay and tip, the columns and their values, sorted by name as the details view does.
        /// </summary>
        public List<NSEItem> Browse(NSEFolder folder)
        {
            if (!_refreshes.ContainsKey(folder))
            {
                var refreshed = new AutoResetEvent(false);
                _refreshes.Add(folder, refreshed);
                folder.ViewRefreshRequested += (f, full) => refreshed.Set();
                folder.BrowseRequested += (f, child) => _out.WriteLine("browse to  {0}", child.GetDisplayName());
                folder.OnViewInitialized();
            }

            // The view is listed now: only refreshes asked for from here on are waited for.
            _refreshes[folder].Reset();

            var children = folder.GetChildren(new GetChildrenEventArgs(ChildrenType.Folders | ChildrenType.Files)).Cast<NSEItem>().ToList();
            var columns = folder.GetColumns();
            var nameColumn = columns.FirstOrDefault();
            if (nameColumn != null)
            {
                children.Sort((a, b) => a.CompareTo(b, nameColumn));
            }

            _out.WriteLine("list       {0}: {1} item(s); columns {2}", folder.GetDisplayNameEx(DisplayNameFlags.ForParsing),
                           children.Count, string.Join(", ", columns.Select(c => c.Name)));
            foreach (var child in children)
            {
                child.ParentFolder = folder;
                var values = columns.Select(c =>
                {
                    var value = new VARIANT { vt = VarType.VT_BSTR };
                    return child.GetColumnValueEx(ref value, c) ? Format(value.Value) : "-";
                });
                _out.WriteLine("  {0} | {1}", Describe(child), string.Join(" | ", values));
            }

            return children;
        }

        /// <summary>Into a child folder as Explorer does it: from the child's ID back to an item of the parent.</summary>
        public NSEFolder Navigate(NSEFolder parent, NSEItem child)
        {
            var id = new MemoryStream();
            child.Serialize(new BinaryWriter(id));
            id.Position = 0;
            var item = parent.DeserializeChild(new BinaryReader(id));
            if (item == null || !item.IsValid())
            {
                _out.WriteLine("navigate   {0}: not found", child.GetDisplayName());
                return null;
            }

            item.ParentFolder = parent;
            _out.WriteLine("navigate   {0}", item.GetDisplayNameEx(DisplayNameFlags.ForParsing));
            return item as NSEFolder;
        }

        /// <summary>Into a child folder named in the address bar.</summary>
        public NSEFolder Navigate(NSEFolder parent, string name)
        {
            var item = parent.GetChildFromDisplayNameEx(new GetChildFromDisplayNameEventArgs(name, false));
            if (item == null || !item.IsValid())
            {
                _out.WriteLine("navigate   {0}: not found", name);
                return null;
            }

            item.ParentFolder = parent;
            _out.WriteLine("navigate   {0}", item.GetDisplayNameEx(DisplayNameFlags.ForParsing));
            return item as NSEFolder;
        }

        public void CloseView(NSEFolder folder)
        {
            if (_refreshes.Remove(folder))
            {
                folder.OnViewDestroyed();
            }
        }

        /// <summary>
        /// Waits until the folder asks for its view to be refreshed (after an upload into it) since it
        /// was last listed.
        /// </summary>
        public bool WaitForRefresh(NSEFolder folder, TimeSpan timeout)
        {
            AutoResetEvent refreshed;
            var came = _refreshes.TryGetValue(folder, out refreshed) && refreshed.WaitOne(timeout);
            _out.WriteLine("refresh    {0}: {1}", folder.GetDisplayName(), came ? "asked for by the folder" : "not asked for");
            return came;
        }

        #endregion

        #region Jobs on items

        /// <summary>A double-click: the selection, the context menu, then its default item.</summary>
        public void Open(NSEFolder folder, NSEItem item)
        {
            folder.SetSelection(item);
            folder.OnSelectionChanged();
            var menu = ContextMenu(folder, item);
            var open = menu.DefaultItem;
            _out.WriteLine("open       {0} (verb {1})", item.GetDisplayName(), open == null ? "none" : open.Verb);
            if (open != null)
            {
                folder.OnExecuteMenuItem(new ExecuteMenuitemsEventArgs(open, new[] { item }));
            }

            var local = item.GetDisplayNameEx(DisplayNameFlags.ForParsing);
            _out.WriteLine("  local copy {0}: {1}", local, File.Exists(local) ? new FileInfo(local).Length + " bytes" : "none");
        }

        /// <summary>Local files dragged onto the folder and dropped; the answer is the effect the folder performed.</summary>
        public DragDropEffects Drop(NSEFolder folder, params string[] paths)
        {
            var data = new NSEDataObject();
            data.SetData(DataFormats.FileDrop, paths);
            const DragDropEffects allowed = DragDropEffects.Copy | DragDropEffects.Move;

            var enter = new NSEDragEventArgs(data, 0, allowed);
            folder.DragEnter(enter);
            var over = new NSEDragEventArgs(data, 0, allowed);
            folder.DragOver(over);
            _out.WriteLine("drag       {0} onto {1}: effect {2}", string.Join(", ", paths.Select(Path.GetFileName)), folder.GetDisplayName(), over.Effect);
            if (over.Effect == DragDropEffects.None)
            {
                return DragDropEffects.None;
            }

            var drop = new NSEDragEventArgs(data, 0, allowed) { Effect = over.Effect };
            folder.DragDrop(drop);
            _out.WriteLine("drop       performed {0}", data.PerformedDropEffect);
            return data.PerformedDropEffect;
        }

        /// <summary>Delete from the item's context menu.</summary>
        public void Delete(NSEFolder folder, NSEItem item)
        {
            folder.SetSelection(item);
            var menu = ContextMenu(folder, item);
            var delete = menu.Items.FirstOrDefault(i => i.Verb == "delete");
            _out.WriteLine("delete     {0}{1}", item.GetDisplayName(), delete == null ? ": no delete verb" : delete.Enabled ? string.Empty : ": disabled");
            if (delete != null && delete.Enabled)
            {
                folder.OnExecuteMenuItem(new ExecuteMenuitemsEventArgs(delete, new[] { item }));
            }
        }

        /// <summary>A verb of the context menu of the selection (of the folder's background when none), e.g. cut, copy, paste.</summary>
        public void Command(NSEFolder folder, string verb, params NSEItem[] selection)
        {
            folder.SetSelection(selection);
            var command = ContextMenu(folder, selection).Items.FirstOrDefault(i => i.Verb == verb);
            _out.WriteLine("{0,-10} {1}{2}", verb, string.Join(", ", selection.Select(i => i.GetDisplayName())), command == null ? ": no such verb" : command.Enabled ? string.Empty : ": disabled");
            if (command != null && command.Enabled)
            {
                folder.OnExecuteMenuItem(new ExecuteMenuitemsEventArgs(command, selection));
            }
        }

        /// <summary>An in-place rename; true when the folder took the new name.</summary>
        public bool Rename(NSEFolder folder, NSEItem item, string newName)
        {
            var taken = folder.OnChangeName(new ChangeNameEventArgs(item, newName));
            _out.WriteLine("rename     {0} to {1}: {2}", item.GetDisplayName(), newName, taken ? "done" : "refused");
            return taken;
        }

        /// <summary>The Send To entry's caption, from the class's SendToDescription attribute.</summary>
        public string SendToCaption(Type sendToType)
        {
            var caption = SendToExtension.GetDescription(sendToType);
            _out.WriteLine("send to    entry \"{0}\" ({1})", caption, sendToType.FullName);
            return caption;
        }

        /// <summary>Send To: the files are dragged onto the entry and dropped.</summary>
        public DragDropEffects SendTo(Type sendToType, params string[] paths)
        {
            var entry = (SendToExtension)Activator.CreateInstance(sendToType);
            var data = new DataObject(DataFormats.FileDrop, paths);
            var enter = entry.DragEnter(data, 0);
            var dropped = entry.Drop(data, 0);
            _out.WriteLine("send to    {0}: enter {1}, drop {2}", string.Join(", ", paths.Select(Path.GetFileName)), enter, dropped);
            return dropped;
        }

        /// <summary>
        /// The overlay handler as Explorer loads it: priority and icon once, then the question for
        /// each item shown. The answers come back in the order of the paths.
        /// </summary>
        public List<bool> Overlays(Type overlayType, params string[] paths)
        {
            var handler = (OverlayIconExtension)Activator.CreateInstance(overlayType);
            string iconFile;
            int iconIndex;
            var hasIcon = handler.GetOverlayInfo(out iconFile, out iconIndex);
            _out.WriteLine("overlay    {0}: priority {1}, icon {2}", overlayType.Name, handler.GetPriority(),
                           hasIcon ? Path.GetFileName(iconFile) + "," + iconIndex + (File.Exists(iconFile) ? string.Empty : " (missing)") : "none");
            var answers = new List<bool>();
            foreach (var path in paths)
            {
                var member = handler.IsMemberOf(path, Directory.Exists(path) ? (int)FileAttributes.Directory : 0);
                _out.WriteLine("  {0}: {1}", path, member ? "overlay" : "no overlay");
                answers.Add(member);
            }

            return answers;
        }

        #endregion

        /// <summary>The context menu of a selection, as Explorer asks for it on a right-click.</summary>
        public ShellMenu ContextMenu(NSEFolder folder, params NSEItem[] selection)
        {
            var menu = new ShellMenu();
            folder.GetMenuItems(new GetMenuitemsEventArgs(menu, selection, QueryContextMenuFlags.ContextMenus));
            _out.WriteLine("menu       {0}", string.Join(" | ", menu.Items.Where(i => !i.Separator)
                .Select(i => (i.DefaultItem ? "*" : string.Empty) + i.Caption + "(" + i.Verb + ")" + (i.Enabled ? string.Empty : "-"))));
            return menu;
        }

        public string Describe(NSEItem item)
        {
            var icon = new GetIconFileAndIndexEventArgs();
            item.GetIconFileAndIndex(icon);
            var overlay = new GetOverlayIconEventArgs();
            item.GetOverlayIcon(overlay);
            var id = new MemoryStream();
            item.Serialize(new BinaryWriter(id));
            return string.Format("{0} [{1}] id={2}b icon={3}:{4},{5} overlay={6} tip=\"{7}\"",
                                 item.GetDisplayNameEx(DisplayNameFlags.InFolder),
                                 item.GetAttributes(NSEItemAttributes.HasSubFolder | NSEItemAttributes.Folder | NSEItemAttributes.DropTarget),
                                 id.Length, icon.IconExtractMode, Path.GetFileName(icon.IconFile), icon.IconIndex,
                                 overlay.OverlayIconType, item.GetInfoTip());
        }

        private static string Format(object value)
        {
            return value == null ? string.Empty
                 : value is DateTime ? ((DateTime)value).ToString("yyyy-MM-dd HH:mm")
                 : value.ToString();
        }

        private static IEnumerable<MethodInfo> ComFunctions(IEnumerable<Assembly> assemblies, Type attribute)
        {
            return assemblies.SelectMany(a => a.GetTypes())
                             .SelectMany(t => t.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                             .Where(m => m.IsDefined(attribute, false));
        }

        private static void Invoke(MethodInfo method)
        {
            try
            {
                method.Invoke(null, new object[] { method.DeclaringType });
            }
            catch (TargetInvocationException ex)
            {
                ExceptionDispatchInfo.Capture(ex.InnerException).Throw();
            }
        }
    }
}
