// Plain stand-in for the LogicNP EZNamespaceExtensions host library, which can't be had here: the
// arguments of Explorer's calls into a folder. Written from the callers in 001/002/004, not from the
// vendor's code; the constructors are what the host (Explorer's stand-in) fills in.
using System;
using System.Drawing;
using System.Windows.Forms;

namespace LogicNP.EZNamespaceExtensions
{
    public class GetChildrenEventArgs : EventArgs
    {
        public GetChildrenEventArgs(ChildrenType childrenType)
        {
            ChildrenType = childrenType;
        }

        public ChildrenType ChildrenType { get; private set; }
    }

    /// <summary>A name typed or parsed in Explorer; AssumeChildExists is set when a Save dialog may create it.</summary>
    public class GetChildFromDisplayNameEventArgs : EventArgs
    {
        public GetChildFromDisplayNameEventArgs(string displayName, bool assumeChildExists)
        {
            DisplayName = displayName;
            AssumeChildExists = assumeChildExists;
        }

        public string DisplayName { get; private set; }
        public bool AssumeChildExists { get; private set; }
    }

    public class GetMenuitemsEventArgs : EventArgs
    {
        public GetMenuitemsEventArgs(ShellMenu menu, NSEItem[] children, QueryContextMenuFlags flags)
        {
            Menu = menu;
            Children = children ?? new NSEItem[0];
            Flags = flags;
        }

        public ShellMenu Menu { get; private set; }
        public NSEItem[] Children { get; private set; }
        public QueryContextMenuFlags Flags { get; private set; }
    }

    public class ExecuteMenuitemsEventArgs : EventArgs
    {
        public ExecuteMenuitemsEventArgs(ShellMenuItem menuItem, NSEItem[] children)
        {
            MenuItem = menuItem;
            Children = children ?? new NSEItem[0];
        }

        public ShellMenuItem MenuItem { get; private set; }
        public NSEItem[] Children { get; private set; }
    }

    /// <summary>A command of Explorer's own frame (View > Refresh ...), named by its menu item.</summary>
    public class ExecuteFrameCommandEventArgs : EventArgs
    {
        public ExecuteFrameCommandEventArgs(ShellMenuItem menuItem)
        {
            MenuItem = menuItem;
        }

        public ShellMenuItem MenuItem { get; private set; }
    }

    /// <summary>An in-place rename: the item and the name typed.</summary>
    public class ChangeNameEventArgs : EventArgs
    {
        public ChangeNameEventArgs(NSEItem item, string newName)
        {
            Item = item;
            NewName = newName;
        }

        public NSEItem Item { get; private set; }
        public string NewName { get; private set; }
    }

    public class CommonDialogOKButtonClickedEventArgs : EventArgs
    {
        public CommonDialogOKButtonClickedEventArgs(string textBoxFileName)
        {
            TextBoxFileName = textBoxFileName;
        }

        public string TextBoxFileName { get; private set; }
    }

    /// <summary>The selection being dragged or copied out, and the data object to describe it on.</summary>
    public class GetDataObjectEventArgs : EventArgs
    {
        public GetDataObjectEventArgs(NSEItem[] children, NSEDataObject dataObject)
        {
            Children = children ?? new NSEItem[0];
            DataObject = dataObject;
        }

        public NSEItem[] Children { get; private set; }
        public NSEDataObject DataObject { get; private set; }
    }

    /// <summary>
    /// A drag over or a drop on a folder. KeyState: bit 8 Ctrl, bit 4 Shift; the folder answers in
    /// Effect, chosen from AllowedEffect.
    /// </summary>
    public class NSEDragEventArgs : EventArgs
    {
        public NSEDragEventArgs(NSEDataObject data, int keyState, DragDropEffects allowedEffect)
        {
            Data = data;
            KeyState = keyState;
            AllowedEffect = allowedEffect;
        }

        public NSEDataObject Data { get; private set; }
        public int KeyState { get; private set; }
        public DragDropEffects AllowedEffect { get; private set; }
        public DragDropEffects Effect { get; set; }
    }

    public class GetOverlayIconEventArgs : EventArgs
    {
        public OverlayIconType OverlayIconType { get; set; }
        public string IconFile { get; set; }
        public int IconIndex { get; set; }
    }

    public class GetIconFileAndIndexEventArgs : EventArgs
    {
        public IconExtractMode IconExtractMode { get; set; }
        public string IconFile { get; set; }
        public int IconIndex { get; set; }
    }

    public class GetThumbnailEventArgs : EventArgs
    {
        public GetThumbnailEventArgs(int width, int height)
        {
            Width = width;
            Height = height;
        }

        public int Width { get; private set; }
        public int Height { get; private set; }
        public Bitmap Thumbnail { get; set; }
    }
}
