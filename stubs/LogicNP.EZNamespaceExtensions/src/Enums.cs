// Plain stand-in for the LogicNP EZNamespaceExtensions host library, which can't be had here: the
// enumerations its callers (001, 002, 004) use. Written from those callers, not from the vendor's code;
// flag values are the shell's documented SFGAO/SHGDN/SHCONTF numbers where the shell has one.
using System;

namespace LogicNP.EZNamespaceExtensions
{
    /// <summary>
    /// Item attributes, under the friendly names and under the shell's SFGAO_* names; both share the
    /// SFGAO values because callers mix them in one mask. HasSubFolder needs the top bit, hence uint.
    /// </summary>
    [Flags]
    public enum NSEItemAttributes : uint
    {
        CanCopy = 0x00000001,
        CanMove = 0x00000002,
        CanRename = 0x00000010,
        CanDelete = 0x00000020,
        DropTarget = 0x00000100,
        IsSlow = 0x00004000,
        ReadOnly = 0x00040000,
        Browsable = 0x08000000,
        FileSysAncestor = 0x10000000,
        Folder = 0x20000000,
        FileSystem = 0x40000000,
        HasSubFolder = 0x80000000,

        SFGAO_CANCOPY = CanCopy,
        SFGAO_CANMOVE = CanMove,
        SFGAO_CANRENAME = CanRename,
        SFGAO_CANDELETE = CanDelete,
        SFGAO_ISSLOW = IsSlow,
        SFGAO_GHOSTED = 0x00008000,
        SFGAO_STREAM = 0x00400000,
        SFGAO_FILESYSANCESTOR = FileSysAncestor,
        SFGAO_FILESYSTEM = FileSystem
    }

    /// <summary>What a display name is asked for (SHGDN_*).</summary>
    [Flags]
    public enum DisplayNameFlags
    {
        InFolder = 0x0001,
        ForParsing = 0x8000
    }

    /// <summary>Which children an enumeration asks for (SHCONTF_*).</summary>
    [Flags]
    public enum ChildrenType
    {
        Folders = 0x0020,
        Files = 0x0040
    }

    /// <summary>The window the folder is shown in: Explorer itself or a common Open/Save dialog.</summary>
    public enum CommonDialogType
    {
        None = 0,
        OpenDialog,
        SaveDialog,
        UnknownCommonDialog
    }

    /// <summary>How a menu is asked for; ContextMenus is set for right-click menus, not for the File menu.</summary>
    [Flags]
    public enum QueryContextMenuFlags
    {
        ContextMenus = 0x0001
    }

    /// <summary>The overlay drawn over an item's icon; None draws none.</summary>
    public enum OverlayIconType
    {
        None = 0,
        ShortCut,
        Error
    }

    /// <summary>
    /// Where an item's icon comes from. ExplicitIconFileAndIndex is the older name of FromFile;
    /// FromSystemFolder is 4, which callers also write as (IconExtractMode)4.
    /// </summary>
    public enum IconExtractMode
    {
        SystemSmallAndLarge = 1,
        FromFile = 2,
        ExplicitIconFileAndIndex = FromFile,
        FromSystemFolder = 4
    }

    /// <summary>Alignment of a details column (LVCFMT_*).</summary>
    public enum ShellColumnFormat
    {
        Left = 0,
        Right = 1
    }

    /// <summary>Variant types of a column value.</summary>
    public enum VarType : short
    {
        VT_EMPTY = 0,
        VT_DATE = 7,
        VT_BSTR = 8,
        VT_I8 = 20
    }

    /// <summary>
    /// How a root appears: the default places it under My Computer; UseTargetFolder puts a junction on
    /// the desktop; UseTargetVirtualFolder|UseTargetFileSystemFolder maps it onto a file-system folder.
    /// </summary>
    [Flags]
    public enum NSETarget
    {
        UseTargetFolder = 0x1,
        UseTargetVirtualFolder = 0x2,
        UseTargetFileSystemFolder = 0x4
    }

    /// <summary>Size of a system icon (SHGFI_SMALLICON).</summary>
    [Flags]
    public enum GetSystemIconIndexFlags
    {
        SHGFI_SMALLICON = 0x1
    }
}
