using System;
using System.Collections.Generic;

namespace MellaLor.Utilities.ElvoLix.Files
{
    /// <summary>
    /// Deletes each of the given files on the service.
    /// </summary>
    [Serializable]
    public class FileDeleteRequest : MultiStepRequest<FilePaths>
    {
        public FileDeleteRequest()
        {
        }

        public FileDeleteRequest(List<FilePaths> requests) : base(requests)
        {
        }
    }

    /// <summary>
    /// Delete result per file.
    /// </summary>
    [Serializable]
    public class FileDeleteResponse : MultiStepResponse<FilePaths>
    {
    }
}
