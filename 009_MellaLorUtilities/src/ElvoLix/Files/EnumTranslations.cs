namespace MellaLor.Utilities.ElvoLix.Files
{
    /// <summary>
    /// Converts between the file and the folder spellings of an action or a duplicate choice.
    /// </summary>
    public static class EnumTranslations
    {
        /// <summary>
        /// Copy and Move keep their meaning; an upload of a folder is UploadDirectory; any other
        /// action creates the folder.
        /// </summary>
        public static FolderOption TranslateFileActionToFolderOption(this FileAction fileAction)
        {
            switch (fileAction)
            {
                case FileAction.Copy:
                    return FolderOption.Copy;
                case FileAction.Move:
                    return FolderOption.Move;
                case FileAction.Upload:
                    return FolderOption.UploadDirectory;
                default:
                    return FolderOption.Create;
            }
        }

        /// <summary>
        /// Copy and Move keep their meaning; creating or uploading a folder is reported as Upload.
        /// </summary>
        public static FileAction TranslateFolderOptionToFileAction(this FolderOption folderOption)
        {
            switch (folderOption)
            {
                case FolderOption.Copy:
                    return FileAction.Copy;
                case FolderOption.Move:
                    return FileAction.Move;
                default:
                    return FileAction.Upload;
            }
        }

        /// <summary>
        /// Renaming stays a rename, cancelling becomes a rejection, and every other choice (overwrite,
        /// new version) puts the content into the existing folder.
        /// </summary>
        public static DuplicacteFolderOption TranslateDupFileToDupFolderOption(this DuplicacteFileOption duplicateFileOption)
        {
            switch (duplicateFileOption)
            {
                case DuplicacteFileOption.Rename:
                    return DuplicacteFolderOption.Rename;
                case DuplicacteFileOption.Cancel:
                    return DuplicacteFolderOption.Reject;
                default:
                    return DuplicacteFolderOption.None;
            }
        }
    }
}
