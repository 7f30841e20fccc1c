/*
 * Shows one file as an item in a shell namespace extension, drawing its column values, display
 * names, icons, thumbnail and serialized identity from an IOModel. Sorting flows from
 * CompareTo(NSEItem) to CompareTo(IOModel, int), which uses NameCompare for the name column.
 * GetStream reads contents through IContentManagerService; on failure it refreshes the parent
 * folder's children through Context.Current.NSEFactory, shows an error and rethrows. The
 * IntendToCut flag changes the attributes reported to the shell. Context.Current must be set
 * before construction, because the logger is taken from it.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using log4net;
using LogicNP.EZNamespaceExtensions;
using MellaLor.ExplorerIntegration.Helpers;
using MellaLor.Utilities;
using MellaLor.Utilities.Helpers;
using MellaLor.Utilities.NamespaceExtensions;
using MellaLor.Utilities.ElvoLix.Files;
using MellaLor.Utilities.Extensions;
using MellaLor.Utilities.Logger;
using MellaLor.Utilities.Services;
using MellaLor.Utilities.UI;
using Constants = MellaLor.Utilities.NamespaceExtensions.Constants;

namespace MellaLor.ExplorerIntegration.Presenters
{
    public class FileItemPresenter : NSEItem, IPresenterItem
    {
        #region Const and Statics
        /// <summary>
        /// Written first by Serialize, followed by FileTypeId; both are 16-byte GUIDs.
        /// </summary>
        public static readonly Guid Version = new Guid("{57BE44AD-E3ED-4CA0-B116-5B212138F601}");

        public static readonly Guid FileTypeId = new Guid("{2A185C98-C087-446B-8EB8-DAC5533DEB7D}");
        #endregion

        private readonly IContentManagerService _service;

        public ILog Logger { get; private set; }

        public IOModel Model { get; private set; }

        /// <summary>
        /// When set, GetAttributes adds SFGAO_GHOSTED to the item's attributes.
        /// </summary>
        public bool IntendToCut = false;

        #region NSEItem Overrides

        /// <summary>
        /// Returns false for identifiers outside ColumnIdentifiers and for FileAttributes, which is
        /// defined but reaches the default case.
        /// </summary>
        public override bool GetColumnValueEx(ref VARIANT value, ShellColumn column)
        {
            if (!Enum.IsDefined(typeof(ColumnIdentifiers), column.PropertyIdentifier))
                return false;

            var columnId = (ColumnIdentifiers)column.PropertyIdentifier;
            switch (columnId)
            {
                case ColumnIdentifiers.ItemNameDisplay:
                    value.SetValue(Model.Name);
                    break;

                case ColumnIdentifiers.Size:
                    // A variant that arrives as BSTR receives formatted text; any other type
                    // receives the raw byte count.
                    if (value.vt == VarType.VT_BSTR)
                        value.SetValue(SizeStrFromLength(Model.Size));
                    else
                        value.SetValue(Model.Size);
                    break;

                case ColumnIdentifiers.ItemTypeText:
                    value.SetValue(Model.FileType);
                    break;

                case ColumnIdentifiers.DateModified:
                    // MinimumIODateTime marks an unknown date, so a null string is written in
                    // place of that date.
                    if (Model.LastWriteTime == WindowsOSHelper.MinimumIODateTime)
                        value.SetValue((string)null);
                    else
                        value.SetValue(Model.LastWriteTime);
                    break;

                case ColumnIdentifiers.DateCreated:
                    if (Model.CreationTime == WindowsOSHelper.MinimumIODateTime)
                        value.SetValue((string)null);
                    else
                        value.SetValue(Model.CreationTime);
                    break;

                default:
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Uses integer division, so results truncate: 1023 bytes gives "0 KB"; 1,572,864 gives
        /// 1536 KB, which is at least 1024 and becomes "1 MB". Anything above the MB range is
        /// reported in GB.
        /// </summary>
        private string SizeStrFromLength(long length)
        {
            if (length <= 0)
                return "0 bytes";

            length = length / 1024;
            if (length < 1024)
                return length + " KB";

            length = length / 1024;
            if (length < 1024)
                return length + " MB";

            length = length / 1024;
            return length + " GB";
        }

        /// <summary>
        /// A non-presenter item is logged and treated as equal. Against a FolderItemPresenter this
        /// file returns 1, so it sorts after the folder.
        /// </summary>
        public override int CompareTo(NSEItem item2, ShellColumn column)
        {
            if (!(item2 is IPresenterItem))
            {
                Logger.Error("Unknown NSE Item type was expecting IViewItem.");
                return 0;
            }

            if (item2 is FolderItemPresenter)
                return 1;

            return CompareTo(((IPresenterItem)item2).Model, column.PropertyIdentifier);
        }

        /// <summary>
        /// Unknown identifiers are logged and return 0; FileAttributes passes the check and returns
        /// 0 silently.
        /// </summary>
        public int CompareTo(IOModel model2, int propertyIdentifier)
        {
            if (!Enum.IsDefined(typeof(ColumnIdentifiers), propertyIdentifier))
            {
                Logger.Error("Unknown column Type.");
                return 0;
            }

            var columnId = (ColumnIdentifiers)propertyIdentifier;
            switch (columnId)
            {
                case ColumnIdentifiers.ItemNameDisplay:
                    return FileItemPresenter.NameCompare(Model.Name, model2.Name);

                case ColumnIdentifiers.Size:
                    return Model.Size.CompareTo(model2.Size);

                case ColumnIdentifiers.ItemTypeText:
                    return string.Compare(Model.FileType, model2.FileType, StringComparison.InvariantCultureIgnoreCase);

                case ColumnIdentifiers.DateModified:
                    return Model.LastWriteTime.CompareTo(model2.LastWriteTime);

                case ColumnIdentifiers.DateCreated:
                    return Model.CreationTime.CompareTo(model2.CreationTime);

                default:
                    return 0;
            }
        }

        /// <summary>
        /// Natural-order name comparison. Each name is split into alternating digit and non-digit
        /// runs, with one non-empty group per match. When both names have the same number of runs,
        /// they are compared run by run: numerically if both runs parse, otherwise
        /// case-insensitively. For example, "file2" against "file10" splits into "file","2" and
        /// "file","10", so 2 &lt; 10 gives -1, whereas a plain string comparison would put "file10"
        /// first. Null names throw from Regex.Matches.
        /// </summary>
        public static int NameCompare(string name1, string name2)
        {
            const string alphanumeric = @"(\d+)|(\D+)";
            var runPattern = new Regex(alphanumeric);
            var split1 = runPattern.Matches(name1);
            var split2 = runPattern.Matches(name2);
            var listSplit1 = new List<string>();

            for (int i = 0; i < split1.Count; i++)
            {
                for (int j = 1; j < split1[i].Groups.Count; j++)
                {
                    var s = split1[i].Groups[j].Value;
                    if (!string.IsNullOrEmpty(s))
                        listSplit1.Add(s);
                }
            }

            var listSplit2 = new List<string>();
            for (int i = 0; i < split2.Count; i++)
            {
                for (int j = 1; j < split2[i].Groups.Count; j++)
                {
                    var s = split2[i].Groups[j].Value;
                    if (!string.IsNullOrEmpty(s))
                        listSplit2.Add(s);
                }
            }

            var runs1 = listSplit1.ToArray();
            var runs2 = listSplit2.ToArray();

            if (runs1.Length == runs2.Length)
            {
                int i = 0;
                int j = 0;
                while (i < runs1.Length)
                {
                    double n1;
                    double n2;
                    // Runs such as "01" and "1" parse to equal values and fall through to the next
                    // pair.
                    bool isNumber1 = double.TryParse(runs1[i], out n1);
                    bool isNumber2 = double.TryParse(runs2[j], out n2);

                    if (isNumber1 && isNumber2)
                    {
                        if (n1 > n2)
                            return 1;

                        if (n2 > n1)
                            return -1;
                    }
                    else
                    {
                        var result = string.Compare(runs1[i], runs2[j], StringComparison.InvariantCultureIgnoreCase);
                        if (result != 0)
                            return result;
                    }

                    if (i + 1 > runs1.Length && j + 1 <= runs2.Length)
                        return -1;

                    if (i + 1 <= runs1.Length && j + 1 > runs2.Length)
                        return 1;

                    if (i == runs1.Length && j == runs2.Length)
                        return 0;

                    i++;
                    j++;
                }
            }

            // Reached when the run counts differ, as with "a1" and "a1b", or when every run pair
            // ties. For example, "file01" and "file1" tie numerically, and the string comparison
            // then puts "file01" first.
            return string.Compare(name1, name2, StringComparison.InvariantCultureIgnoreCase);
        }

        /// <summary>
        /// Reads content by StrippedPath rather than FullPath.
        /// </summary>
        public override Stream GetStream()
        {
            try
            {
                return _service.GetFileContentsStream(Model.StrippedPath);
            }
            catch (Exception)
            {
                bool fileNotExist;

                try
                {
                    // Refreshes the parent directory's children, reusing cached data when
                    // available, and then checks whether the factory still finds the item at
                    // FullPath.
                    Context.Current.NSEFactory.RefreshChildren(WindowsOSHelper.GetDirectoryName(Model.FullPath), FolderMetaDataRequest.CacheUsageOptions.LoadCacheIfExist, false);
                    NSEItem item;
                    // Despite its name, this is true when the item is still found, or when the
                    // refresh throws; that path shows the download error, and the other path
                    // reports the file as missing.
                    fileNotExist = Context.Current.NSEFactory.TryGetChild(Model.FullPath, out item);
                }
                catch (Exception)
                {
                    fileNotExist = true;
                }

                if (fileNotExist)
                {
                    string exMessage = UserMessages.FileDownloadError(Model.Name);
                    Logger.Error(exMessage);
                    PaMessageBox.ShowError(exMessage);
                }
                else
                {
                    // Requires ParentFolder to be a FolderItemPresenter to get the product name,
                    // and refreshes the parent's view so the missing file disappears.
                    var exMessage = UserMessages.FileDownloadFileNotFound(Model.Name, ((FolderItemPresenter)ParentFolder).Product.DisplayName);
                    ParentFolder.RefreshView();
                    ParentFolder.NotifyUpdated();
                    Logger.Error(exMessage);
                    PaMessageBox.ShowError(exMessage);
                }

                // Rethrows the original exception with its stack trace, so the caller still sees
                // the failure after the message box.
                throw;
            }
        }

        /// <summary>
        /// FileInfo.Length throws if the file does not exist.
        /// </summary>
        private bool IsFileEmpty
        {
            get
            {
                var info = new FileInfo(Model.FullPath);
                return info.Length == 0;
            }
        }

        public void CreateEmptyFile()
        {
            try
            {
                if (!File.Exists(Model.FullPath))
                {
                    // The returned stream is disposed at once, leaving a closed zero-length file.
                    var file = File.Create(Model.FullPath);
                    file.Dispose();
                }
            }
            catch (Exception e)
            {
                Logger.Error("Can't create empty item.", e);
            }
        }

        public void DeleteEmptyFile()
        {
            try
            {
                // IsFileEmpty runs before File.Exists, so a missing file throws here and is logged
                // by the catch.
                if (IsFileEmpty && File.Exists(Model.FullPath))
                    File.Delete(Model.FullPath);
            }
            catch (Exception e)
            {
                Logger.Error("Can't delete empty item.", e);
            }
        }

        public override string ToString()
        {
            return Model.FullPath;
        }

        public void ShowNotImplementedMessage()
        {
            PaMessageBox.ShowError(UserMessages.FeatureNotSupportedOrImplemented(), UserMessages.ActionNotSupportedCaption(), MessageBoxButtons.OK);
        }
       
        /// <summary>
        /// The item is valid only while the factory can resolve FullPath; any exception counts as
        /// invalid.
        /// </summary>
        public override bool IsValid()
        {
            bool returnValue;
            try
            {
                NSEItem item;
                returnValue = Context.Current.NSEFactory.TryGetChild(Model.FullPath, out item);
            }
            catch (Exception ex)
            {
                Logger.Error(string.Format("FileItem is not valid:  {0}", Model.FullPath), ex);
                returnValue = false;
            }

            return returnValue;
        }

        public override string GetDisplayNameEx(DisplayNameFlags flags)
        {
            // The full path is returned only for parsing names that are not relative to the
            // folder; every other request gets Model.Name.
            if (((flags & DisplayNameFlags.InFolder) == 0)
                && (flags & DisplayNameFlags.ForParsing) != 0)
                return Model.FullPath;

            return GetDisplayName();
        }

        public override FileDescriptor GetFileDescriptor()
        {
            return Model.ToFileDescriptor();
        }

        public override string GetInfoTip()
        {
            return Model.FullPath.TrimStart(Constants.RootPathBase);
        }

        public override void GetOverlayIcon(GetOverlayIconEventArgs e)
        {
            using (new LoggableTimer(Logger))
            {
                // EndsWith here is case-sensitive, so ".LNK" gets no shortcut overlay.
                if (Model.FullPath.EndsWith(".lnk"))
                    e.OverlayIconType = OverlayIconType.ShortCut;
            }
        }

        /// <summary>
        /// Layout: 16 bytes of Version, 16 bytes of FileTypeId, then Name as a length-prefixed
        /// string; a reader must consume the fields in the same order.
        /// </summary>
        public override void Serialize(BinaryWriter writer)
        {
            writer.Write(Version.ToByteArray());
            writer.Write(FileTypeId.ToByteArray());
            writer.Write(Model.Name);
        }

        public override string GetDisplayName()
        {
            return Model.Name;
        }

        /// <summary>
        /// Ignores the incoming attributes and always reports the same fixed set, plus ghosted
        /// while IntendToCut is set.
        /// </summary>
        public override NSEItemAttributes GetAttributes(NSEItemAttributes attributes)
        {
            var itemAttributes = NSEItemAttributes.SFGAO_CANCOPY | NSEItemAttributes.SFGAO_CANMOVE | NSEItemAttributes.SFGAO_CANRENAME |
                NSEItemAttributes.SFGAO_CANDELETE | NSEItemAttributes.SFGAO_ISSLOW | NSEItemAttributes.SFGAO_STREAM |
                NSEItemAttributes.SFGAO_FILESYSANCESTOR | NSEItemAttributes.SFGAO_FILESYSTEM;

            if (IntendToCut)
                itemAttributes |= NSEItemAttributes.SFGAO_GHOSTED;

            return itemAttributes;
        }

        #endregion NSEItem Overrides

        /// <summary>
        /// FullPath is parentFolder joined with name, and Name keeps the name exactly as given.
        /// </summary>
        public FileItemPresenter(IContentManagerService service, string parentFolder, string name)
            : this(service, new IOModel { FullPath = Path.Combine(parentFolder, name), Name = name })
        {
        }

        public FileItemPresenter(IContentManagerService service, IOModel model)
        {
            _service = service;
            Model = model;

            Logger = Context.Current.Logger;
        }

        public override void GetIconFileAndIndex(GetIconFileAndIndexEventArgs e)
        {
            e.IconExtractMode = IconExtractMode.SystemSmallAndLarge;
            // The icon comes from the system image list for the file's extension, not from the
            // file itself.
            e.IconIndex = Model.GetSystemIconIndexFromExtension(GetSystemIconIndexFlags.SHGFI_SMALLICON);
        }

        public override int[] GetXPTaskPaneColumnIndices()
        {
            // Indices of the columns that should appear in the XP taskpane.
            return new int[] { 0, 2, 1, 3 };
        }

        public override int[] GetContentViewColumnIndices()
        {
            // Indices of the columns that should appear in the content view.
            return new int[] { 0, 1, 2 };
        }

        public override int[] GetTileViewColumnIndices()
        {
            return new int[] { 2, 1 };
        }

        public override int[] GetPreviewDetailsColumnIndices()
        {
            // Indices of the columns that should appear in the preview details.
            return new int[] { 2, 1, 3, 4 };
        }

        public override void GetThumbnail(GetThumbnailEventArgs e)
        {
            // The cast requires GetThumbnail to return a Bitmap.
            e.Thumbnail = ((System.Drawing.Bitmap)WindowsOSHelper.GetThumbnail(Model.FullPath, e.Width, e.Height));
        }

        private bool HasSameName(IPresenterItem childItem)
        {
            // The == operator is ordinal and case-sensitive, so "A.txt" and "a.txt" differ.
            return childItem.Model.Name == Model.Name;
        }
    }
}
