using System;
using MellaLor.Utilities.Services;

namespace MellaLor.Utilities.ElvoLix.Files
{
    public enum DuplicacteFileOption
    {
        None,
        NewVersion,
        Rename,
        Update,
        // Spellings used by the callers; names with equal values mean the same choice.
        NoneSpecified = None,
        Overwrite = 4,
        Replace = Overwrite,
        Force = Overwrite,
        OverwriteIfNewer = Overwrite,
        OverwriteMetaData = Overwrite,
        OverwriteAndOpen = Overwrite,
        KeepBoth = Rename,
        RenameAndCreateNew = Rename,
        Cancel = 5,
        Fail = Cancel,
    }

    /// <summary>
    /// Rename is 2, the same number as DuplicacteFileOption.Rename. The value 1 is not used here.
    /// </summary>
    public enum DuplicacteFolderOption
    {
        None,
        Rename = 2,
        KeepBoth = Rename,
        RenameAndCreateNew = Rename,
        Reject = 3,
    }

    /// <summary>
    /// Numbering starts at 1, so the default value of 0 matches no named action.
    /// </summary>
    public enum FileAction
    {
        Upload = 1,
        Attach = 2,
        Copy = 3,
        Move = 4,
        // Adding, sending and uploading a file are the same action for the agent.
        Add = Upload,
        Send = Upload,
        UploadFile = Upload,
        // ADCProductConnection.ValidateFileUpload keeps the local source of a CopyFile (a local file
        // copied into the store), as the path mapper does for Upload.
        CopyFile = Upload,
        CopyFromUrl = 5,
        Overwrite = 6,
    }

    /// <summary>
    /// Create is 0, so an unset value means Create.
    /// </summary>
    public enum FolderOption
    {
        Create = 0,
        Copy = 1,
        Move = 2,
        Normal = Create,
        UploadDirectory = 3,
    }

    /// <summary>
    /// The interface is disposable, so whoever creates the factory must dispose it.
    /// </summary>
    public interface IFolderContentFactory : IDisposable
    {
        FolderContentMetaData GetFolderContentMetaData(FolderMetaDataRequest request);

        void ClearItem(string path);

        void Clear();
    }

    public enum KeepAnnotationsType
    {
        /// <summary>
        /// The type is unspecified.
        /// </summary>
        Unspecified = 0,

        /// <summary>
        /// Do not keep the annotations.
        /// </summary>
        DoNotKeep = 1,

        /// <summary>
        /// Keep the annotations.
        /// </summary>
        Keep = 2,

        // Spellings used by the callers.
        None = Unspecified,
        NotChanged = Unspecified,
        Yes = Keep,
        SharedLinks = Keep,
        KeepAnnotation = Keep,
    }

    /// <summary>
    /// what to do with the snapshot after successful upload 
    /// </summary>
    public enum UploadSnapshotAction
    {
        /// <summary>
        /// remove the file after the snapshot has been uploaded.
        /// </summary>
        DeleteFileAfterSnapshot = 1,

        /// <summary>
        /// keep the snapshot as  a file after the snapshot has been uploaded.
        /// </summary>
        KeepFileAfterSnapshot = 2,

        // Spellings used by the callers: the source goes away (Move) or stays.
        Move = DeleteFileAfterSnapshot,
        Add = DeleteFileAfterSnapshot,
        NoAction = KeepFileAfterSnapshot,
        Ignore = KeepFileAfterSnapshot,
        SourceOnly = KeepFileAfterSnapshot,
        OverWrite = KeepFileAfterSnapshot,
    }

}
