using System;
using System.Collections.Generic;

namespace MellaLor.Utilities.ElvoLix.Files
{
    /// <summary>
    /// Queues the given files and folders for upload, copy or move.
    /// </summary>
    [Serializable]
    public class FileOrFolderUploadRequest
    {
        public FileOrFolderUploadRequest()
        {
            MoveRequests = new List<FileMoveRequest>();
        }

        public List<FileMoveRequest> MoveRequests { get; set; }
    }

    /// <summary>
    /// Answers that the uploads were queued.
    /// </summary>
    [Serializable]
    public class FileOrFolderUploadResponse
    {
    }
}
