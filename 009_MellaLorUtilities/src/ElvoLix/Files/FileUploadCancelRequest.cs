using System;
using System.Collections.Generic;

namespace MellaLor.Utilities.ElvoLix.Files
{
    /// <summary>
    /// Removes the queued uploads with the given ids.
    /// </summary>
    [Serializable]
    public class FileUploadCancelRequest
    {
        public FileUploadCancelRequest()
        {
            UIDList = new List<string>();
        }

        public List<string> UIDList { get; set; }
    }

    /// <summary>
    /// The ids of the uploads that were really removed from the queue.
    /// </summary>
    [Serializable]
    public class FileUploadCancelResponse
    {
        public FileUploadCancelResponse()
        {
            CanceledUIDs = new List<string>();
        }

        public FileUploadCancelResponse(List<string> canceledUIDs)
        {
            CanceledUIDs = canceledUIDs ?? new List<string>();
        }

        public List<string> CanceledUIDs { get; set; }
    }
}
