namespace CyvaVio.Desktop.Agent
{
    /// <summary>
    /// The kind of a file event. Stored as its integer value in FileHistories.FileHistoryID, so
    /// the numbers must not change.
    /// </summary>
    public enum FileHistoryType
    {
        Uploading = 0,
        Uploaded = 1,
        FailedUpload = 2,
        MarkedForUpload = 3,
        Downloading = 4,
        Downloaded = 5,
        FailedDownload = 6
    }
}
