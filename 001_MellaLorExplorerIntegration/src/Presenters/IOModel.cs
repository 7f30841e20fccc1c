/*
 * Holds the path, name, times, size, attributes and service identifiers of one item shown in the
 * namespace extension. The two factory methods build instances from service file and folder
 * records through one private constructor, which replaces any time below the platform's minimum IO
 * date. ToFileDescriptor turns the model into the library's FileDescriptor, and Extension feeds
 * the system icon lookup.
 */
using LogicNP.EZNamespaceExtensions;
using MellaLor.Utilities.Extensions;
using MellaLor.Utilities.Helpers;
using MellaLor.Utilities.NamespaceExtensions;
using MellaLor.Utilities.Services;
using System;
using System.Diagnostics.CodeAnalysis;
using System.IO;

namespace MellaLor.ExplorerIntegration.Presenters
{
    public class IOModel
    {
        public string FullPath { get; set; }

        public string StrippedPath
        {
            get
            {
                // FullPath run through TrimStart with the root base; it is recomputed on every
                // read, so it follows later changes to FullPath.
                return FullPath.TrimStart(Constants.RootPathBase);
            }
        }

        public string Name { get; set; }

        public FileAttributes Attributes { get; set; }

        public DateTime CreationTime { get; set; }

        public DateTime LastAccessTime { get; set; }

        public DateTime LastWriteTime { get; set; }
        public bool ShowProgressDialog { get; set; }
        public long Size { get; set; }
        public string FileType { get; set; }
        public MetaDataTypes Type { get; set; }
        public string ResourceURI { get; private set; }
        public string VersionHistoryUri { get; private set; }
        public bool IsDisconnected { get; set; }

        /// <summary>
        /// Empty strings, null times, zero size and Normal attributes, so the times end up at the
        /// values the private constructor's clamps set.
        /// </summary>
        public IOModel()
            : this(string.Empty, string.Empty, string.Empty, null, null, 0, string.Empty, default(MetaDataTypes), FileAttributes.Normal) {
        }

       private IOModel(string fullPath, string resourceUri,string name, DateTime? createTime, DateTime? modifyTime, long size, string fileType, MetaDataTypes type, FileAttributes attributes, string versionHistoryUri="")
        {
            DateTime lowDate = WindowsOSHelper.MinimumIODateTime;
            FullPath = fullPath;
            Name = name;
            Size = size;
            FileType = fileType;
            Type = type;
            Attributes = attributes;
            ResourceURI = resourceUri;
            IsDisconnected = false;
            VersionHistoryUri = versionHistoryUri;

            if (createTime != null)
                CreationTime = createTime.Value;

            // A null createTime leaves the default DateTime, which this clamp raises to lowDate
            // when it is lower.
            if (CreationTime < lowDate)
                CreationTime = lowDate;

            if (modifyTime != null)
                LastWriteTime = modifyTime.Value;

            if (LastWriteTime < lowDate)
                LastWriteTime = lowDate;

            // LastAccessTime has not been assigned yet, so whenever its default is below lowDate
            // it becomes the current local time, not lowDate.
            if (LastAccessTime < lowDate)
                LastAccessTime = DateTime.Now;
        }

        public static IOModel FromAdcFile(string parentFolder, AdcFile file)
        {
            string fullPath = Path.Combine(parentFolder, file.Name);

            // FileType comes from the file name through WindowsOSHelper, not from the service
            // record.
            return new IOModel(fullPath, file.ResourceURI,file.Name, file.CreateTime, file.LastModifiedTime, file.Size, WindowsOSHelper.GetItemType(file.Name), file.Type, file.Attributes, file.VersionHistoryUri);
        }

        public static IOModel FromAdcFolder(string parentFolder, AdcFolder folder)
        {
            string fullPath = Path.Combine(parentFolder, folder.Name);
            // Folders get size 0, the fixed type text "File folder" and no version history URI,
            // and are flagged disconnected when the service folder reports it is not connected.
            return new IOModel(fullPath, folder.ResourceURI,folder.Name, folder.CreateTime, folder.LastModifiedTime,0, "File folder", folder.Type, folder.Attributes){IsDisconnected = !folder.IsConnected};
        }

        public FileDescriptor ToFileDescriptor()
        {
          // ShowProgressDialog is always true here whatever the property holds, and FileType, Type
          // and both URIs are not carried over.
          return  new FileDescriptor
            {
                Attributes = Attributes,
                CreationTime = CreationTime,
                FileName = Name,
                FileSize = Size,
                LastAccessTime = LastAccessTime,
                LastWriteTime = LastWriteTime,
                ShowProgressDialog = true
            };
        }
        [ExcludeFromCodeCoverage]
        public string Extension
        {
            get
            {
                // Path.GetExtension keeps the dot, so "notes.txt" gives ".txt", and a name with no
                // extension gives an empty string.
                return Path.GetExtension(Name);
            }
        }

        [ExcludeFromCodeCoverage]
        public int GetSystemIconIndexFromExtension(GetSystemIconIndexFlags iconType)
        {
            // The icon index depends only on the name's extension, not on the full path or
            // attributes.
            return Utils.GetSystemIconIndexFromExtension(Extension, iconType);
        }
    }
}
