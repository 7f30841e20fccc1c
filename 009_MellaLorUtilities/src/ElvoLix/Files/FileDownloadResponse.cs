using System;

namespace MellaLor.Utilities.ElvoLix.Files
{
    /// <summary>
    /// Result of a download; LastModifiedDate is the server's date of the file when it is known.
    /// </summary>
    [Serializable]
    public class FileDownloadResponse : BaseResponse
    {
        public FileDownloadResponse()
        {
        }

        public FileDownloadResponse(bool isSuccess) : base(isSuccess)
        {
        }

        public FileDownloadResponse(bool isSuccess, DateTime? lastModifiedDate) : base(isSuccess)
        {
            LastModifiedDate = lastModifiedDate;
        }

        public DateTime? LastModifiedDate { get; set; }
    }
}
