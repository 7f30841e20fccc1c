using System;

namespace MellaLor.Utilities.ElvoLix.Files
{
    /// <summary>
    /// Renames the file at the resource path SourceFile to NewFileName; FileSystemPath is the
    /// file's local path.
    /// </summary>
    [Serializable]
    public class FileRenameRequest
    {
        public string SourceFile { get; set; }

        public string FileSystemPath { get; set; }

        public string NewFileName { get; set; }

        public bool Overwrite { get; set; }

        public FileRenameRequest Clone()
        {
            return (FileRenameRequest)MemberwiseClone();
        }
    }

    [Serializable]
    public class FileRenameResponse : BaseResponse
    {
        public FileRenameResponse()
        {
        }

        public FileRenameResponse(bool isSuccess) : base(isSuccess)
        {
        }
    }
}
