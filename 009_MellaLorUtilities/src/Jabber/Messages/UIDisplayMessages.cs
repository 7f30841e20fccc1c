namespace MellaLor.Utilities.Jabber.Messages
{
    /// <summary>
    /// Asks the UI display authority to show a web page; answered with a <see cref="UIDisplayResponse"/>.
    /// </summary>
    public class UIDisplayWebPageRequest
    {
        public string Url { get; set; }
        public int Width { get; set; }
        public int Height { get; set; }
    }

    /// <summary>
    /// Asks the UI display authority for transfer tokens; answered with a <see cref="UIDisplayResponse"/>.
    /// </summary>
    public class UIDisplayTransferTokensRequest
    {
        public string ProductId { get; set; }
        public string ViewProduct { get; set; }
        public string ProductKey { get; set; }
    }

    /// <summary>
    /// Progress of an upload or folder creation, shown by the UI display authority.
    /// </summary>
    public class UIDisplayProgressInfo
    {
        public ProgressInformation.ProgressType ProgressType { get; set; }
        public string FileName { get; set; }
        public string Uid { get; set; }
        public string Message { get; set; }
    }

    /// <summary>
    /// What the user's interaction returned (page result or tokens) and whether it was canceled.
    /// </summary>
    public class UIDisplayResponse
    {
        public string Data { get; set; }
        public bool Canceled { get; set; }
    }
}
