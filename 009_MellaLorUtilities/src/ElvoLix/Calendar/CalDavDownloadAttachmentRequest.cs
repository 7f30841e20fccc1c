using System;

namespace MellaLor.Utilities.ElvoLix.Calendar
{
    /// <summary>
    /// Downloads the attachment at URL of a calendar item; with NamedPipe the content comes
    /// through a named pipe whose id the response carries.
    /// </summary>
    [Serializable]
    public class CalDavDownloadAttachmentRequest
    {
        public string ResourcePath { get; set; }

        public string ClientId { get; set; }

        public string URL { get; set; }

        public bool NamedPipe { get; set; }

        public CalDavDownloadAttachmentRequest Clone()
        {
            return (CalDavDownloadAttachmentRequest)MemberwiseClone();
        }
    }

    /// <summary>
    /// The attachment (hex text) or the id of the named pipe it is sent through.
    /// </summary>
    [Serializable]
    public class CalDavDownloadAttachmentResponse
    {
        public CalDavDownloadAttachmentResponse()
        {
        }

        public CalDavDownloadAttachmentResponse(string responseString, int statusCode, bool namedPipe)
        {
            ResponseString = responseString;
            StatusCode = statusCode;
            NamedPipe = namedPipe;
        }

        public string ResponseString { get; set; }

        public int StatusCode { get; set; }

        public bool NamedPipe { get; set; }
    }
}
