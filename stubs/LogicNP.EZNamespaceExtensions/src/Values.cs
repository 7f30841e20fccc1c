// Plain stand-in for the LogicNP EZNamespaceExtensions host library, which can't be had here: the
// values passed between Explorer and the folder code (column values, columns, file descriptors,
// root targets, menus). Written from the callers in 001/002/004, not from the vendor's code.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;

namespace LogicNP.EZNamespaceExtensions
{
    /// <summary>
    /// A column value. The host presets vt with the type it would like; SetValue stores the value
    /// and sets vt to the type actually given (a null string leaves the cell empty).
    /// </summary>
    public struct VARIANT
    {
        public VarType vt;
        private object _value;

        public object Value
        {
            get { return _value; }
        }

        public void SetValue(string value)
        {
            _value = value;
            vt = value == null ? VarType.VT_EMPTY : VarType.VT_BSTR;
        }

        public void SetValue(long value)
        {
            _value = value;
            vt = VarType.VT_I8;
        }

        public void SetValue(DateTime value)
        {
            _value = value;
            vt = VarType.VT_DATE;
        }
    }

    /// <summary>A details column: its caption and the property (format id + property id) it shows.</summary>
    public class ShellColumn
    {
        public ShellColumn(string name)
        {
            Name = name;
        }

        public string Name { get; private set; }
        public Guid FormatIdentifier { get; set; }
        public int PropertyIdentifier { get; set; }
        public ShellColumnFormat Format { get; set; }
        public bool DefaultVisible { get; set; }
    }

    /// <summary>What the drop target is told about a file pulled out of the folder (FILEDESCRIPTOR).</summary>
    public class FileDescriptor
    {
        public string FileName { get; set; }
        public long FileSize { get; set; }
        public FileAttributes Attributes { get; set; }
        public DateTime CreationTime { get; set; }
        public DateTime LastAccessTime { get; set; }
        public DateTime LastWriteTime { get; set; }
        public bool ShowProgressDialog { get; set; }
    }

    /// <summary>One place where a root folder appears (My Computer, desktop junction, mapped folder).</summary>
    public class NSETargetInfo
    {
        public NSETargetInfo(string caption, NSETarget target, NSEItemAttributes attributes)
        {
            Caption = caption;
            Target = target;
            Attributes = attributes;
        }

        public string Caption { get; private set; }
        public NSETarget Target { get; private set; }
        public NSEItemAttributes Attributes { get; private set; }
        public string FileSystemFolder { get; set; }
        public string IconFile { get; set; }
        public int IconIndex { get; set; }
        public string InfoTip { get; set; }
    }

    /// <summary>A menu as Explorer shows it: an ordered list of items, at most one of them the default.</summary>
    public class ShellMenu
    {
        private readonly List<ShellMenuItem> _items = new List<ShellMenuItem>();

        public int ItemCount
        {
            get { return _items.Count; }
        }

        public ShellMenuItem Getitem(int index)
        {
            return _items[index];
        }

        public ShellMenuItem AddItem(string caption)
        {
            return InsertItem(caption, null, null, _items.Count);
        }

        public ShellMenuItem AddItem(string caption, string verb, string helpString)
        {
            return InsertItem(caption, verb, helpString, _items.Count);
        }

        public ShellMenuItem InsertItem(string caption, int index)
        {
            return InsertItem(caption, null, null, index);
        }

        public ShellMenuItem InsertItem(string caption, string verb, string helpString, int index)
        {
            var item = new ShellMenuItem(this) { Caption = caption, Verb = verb, HelpString = helpString };
            _items.Insert(Math.Max(0, Math.Min(index, _items.Count)), item);
            return item;
        }

        public void RemoveItem(int index)
        {
            _items.RemoveAt(index);
        }

        public void RemoveAll()
        {
            _items.Clear();
        }

        /// <summary>The item marked default (what a double-click runs), or null.</summary>
        public ShellMenuItem DefaultItem
        {
            get { return _items.Find(i => i.DefaultItem); }
        }

        public IEnumerable<ShellMenuItem> Items
        {
            get { return _items.ToArray(); }
        }

        internal void ClearDefault(ShellMenuItem except)
        {
            foreach (var item in _items)
            {
                if (item != except)
                {
                    item.ClearDefault();
                }
            }
        }
    }

    /// <summary>A menu item; its Verb is what OnExecuteMenuItem receives when it is picked.</summary>
    public class ShellMenuItem
    {
        private readonly ShellMenu _owner;
        private bool _defaultItem;
        private bool _hasSubMenu;

        internal ShellMenuItem(ShellMenu owner)
        {
            _owner = owner;
            Enabled = true;
        }

        public string Caption { get; set; }
        public string Verb { get; set; }
        public string HelpString { get; set; }
        public bool Enabled { get; set; }
        public bool Separator { get; set; }

        /// <summary>A menu has one default item: making this one the default clears the others.</summary>
        public bool DefaultItem
        {
            get { return _defaultItem; }
            set
            {
                _defaultItem = value;
                if (value)
                {
                    _owner.ClearDefault(this);
                }
            }
        }

        public bool HasSubMenu
        {
            get { return _hasSubMenu; }
            set
            {
                _hasSubMenu = value;
                if (value && SubMenu == null)
                {
                    SubMenu = new ShellMenu();
                }
            }
        }

        public ShellMenu SubMenu { get; private set; }

        /// <summary>The item's picture; a copy is kept, so the caller may dispose its bitmap.</summary>
        public Bitmap Bitmap { get; private set; }

        public void SetBitmap(Bitmap bitmap)
        {
            Bitmap = bitmap == null ? null : new Bitmap(bitmap);
        }

        internal void ClearDefault()
        {
            _defaultItem = false;
        }
    }
}
