using System.IO;
using MellaLor.Utilities.Extensions;

namespace MellaLor.ExplorerIntegration.Presenters
{
    /// <summary>
    /// View Model to capture what was dropped and where.
    /// </summary>
    public class DroppedFile
    {
        /// <summary>
        /// Url to the dropped document.
        /// </summary>
        public string FilePath { get; set; }

        /// <summary>
        /// Updated FileName Map, in case user changed the file name.
        /// </summary>
        public string FileNameMap { get; set; }

        public DroppedFile(string droppedFilePath)
            : this(droppedFilePath, Path.GetFileName(droppedFilePath))
        { }

        /// <summary>
        /// A null fileNameMap falls back to the file name part of the path, as the one-argument
        /// constructor does. An empty string is kept as given.
        /// </summary>
        public DroppedFile(string droppedFilePath, string fileNameMap)
        {
            FilePath = droppedFilePath;
            FileNameMap = fileNameMap ?? Path.GetFileName(droppedFilePath);
        }

    }
}
