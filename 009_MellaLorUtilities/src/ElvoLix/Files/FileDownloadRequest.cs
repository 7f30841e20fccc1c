using System;

namespace MellaLor.Utilities.ElvoLix.Files
{
    /// <summary>
    /// Downloads the file at the resource path Source to the local path Destination. With
    /// NoPathMappingNeeded the file is fetched from URL as given.
    /// </summary>
    [Serializable]
    public class FileDownloadRequest
    {
        public string Source { get; set; }

        public string Destination { get; set; }

        public bool NoPathMappingNeeded { get; set; }

        public string URL { get; set; }

        public FileDownloadRequest Clone()
        {
            return (FileDownloadRequest)MemberwiseClone();
        }
    }
}
