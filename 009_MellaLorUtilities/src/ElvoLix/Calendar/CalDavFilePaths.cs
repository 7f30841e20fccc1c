using System;

namespace MellaLor.Utilities.ElvoLix.Calendar
{
    /// <summary>
    /// A calendar item: ResourcePath is the calendar collection, FileSystemPath the item, ClientId
    /// the calendar folder of the client that holds it.
    /// </summary>
    [Serializable]
    public class CalDavFilePaths
    {
        public CalDavFilePaths()
        {
        }

        public CalDavFilePaths(string resourcePath, string fileSystemPath)
        {
            ResourcePath = resourcePath;
            FileSystemPath = fileSystemPath;
        }

        public string ResourcePath { get; set; }

        public string FileSystemPath { get; set; }

        public string ClientId { get; set; }

        public CalDavFilePaths Clone()
        {
            return (CalDavFilePaths)MemberwiseClone();
        }
    }
}
