using System;
using System.Collections.Generic;

namespace MellaLor.Utilities.ElvoLix.Files
{
    /// <summary>
    /// Local copies that no longer belong to a file on the service and are to be removed.
    /// </summary>
    [Serializable]
    public class DeleteOrphanedFilesRequest
    {
        public DeleteOrphanedFilesRequest()
        {
            Files = new List<FilePaths>();
        }

        public List<FilePaths> Files { get; set; }
    }
}
