using System;

namespace MellaLor.Utilities.ElvoLix.Files
{
    /// <summary>
    /// A file known both by its resource path on the service and by its local path. SourceURI,
    /// when set, is the service address to use instead of mapping the resource path.
    /// </summary>
    [Serializable]
    public class FilePaths
    {
        public FilePaths()
        {
        }

        public FilePaths(string resourcePath, string fileSystemPath)
        {
            ResourcePath = resourcePath;
            FileSystemPath = fileSystemPath;
        }

        public string ResourcePath { get; set; }

        public string FileSystemPath { get; set; }

        public string SourceURI { get; set; }
    }
}
