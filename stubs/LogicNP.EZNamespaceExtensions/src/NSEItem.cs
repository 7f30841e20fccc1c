// Plain stand-in for the LogicNP EZNamespaceExtensions host library, which can't be had here: the base
// of an item of a virtual folder, whose virtual methods Explorer calls. Written from the callers in
// 001, not from the vendor's code.
using System.IO;

namespace LogicNP.EZNamespaceExtensions
{
    /// <summary>
    /// An item shown in a virtual folder. The host calls the virtual methods; the defaults describe a
    /// plain item with no columns, icon, overlay or content.
    /// </summary>
    public abstract class NSEItem
    {
        /// <summary>The folder the item was listed in; the host sets it on every item it enumerates.</summary>
        public NSEFolder ParentFolder { get; set; }

        public virtual string GetDisplayName()
        {
            return string.Empty;
        }

        public virtual string GetDisplayNameEx(DisplayNameFlags flags)
        {
            return GetDisplayName();
        }

        public virtual string GetInfoTip()
        {
            return string.Empty;
        }

        public virtual NSEItemAttributes GetAttributes(NSEItemAttributes attributes)
        {
            return default(NSEItemAttributes);
        }

        public virtual bool IsValid()
        {
            return true;
        }

        /// <summary>Writes the item's ID (its PIDL data), which the parent reads back in DeserializeChild.</summary>
        public virtual void Serialize(BinaryWriter writer)
        {
        }

        public virtual bool GetColumnValueEx(ref VARIANT value, ShellColumn column)
        {
            return false;
        }

        public virtual int CompareTo(NSEItem item2, ShellColumn column)
        {
            return string.Compare(GetDisplayName(), item2.GetDisplayName(), System.StringComparison.CurrentCultureIgnoreCase);
        }

        public virtual void GetIconFileAndIndex(GetIconFileAndIndexEventArgs e)
        {
        }

        /// <summary>The default draws no overlay.</summary>
        public virtual void GetOverlayIcon(GetOverlayIconEventArgs e)
        {
            e.OverlayIconType = OverlayIconType.None;
        }

        public virtual void GetThumbnail(GetThumbnailEventArgs e)
        {
        }

        public virtual FileDescriptor GetFileDescriptor()
        {
            return new FileDescriptor { FileName = GetDisplayName() };
        }

        /// <summary>The item's content, pulled when it is dropped or pasted somewhere as a virtual file.</summary>
        public virtual Stream GetStream()
        {
            return null;
        }

        public virtual int[] GetXPTaskPaneColumnIndices()
        {
            return new int[0];
        }

        public virtual int[] GetContentViewColumnIndices()
        {
            return new int[0];
        }

        public virtual int[] GetTileViewColumnIndices()
        {
            return new int[0];
        }

        public virtual int[] GetPreviewDetailsColumnIndices()
        {
            return new int[0];
        }
    }
}
