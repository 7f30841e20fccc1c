using System;

namespace MellaLor.Utilities.ElvoLix.Calendar
{
    /// <summary>
    /// Result of storing a calendar item: its id (ETag), X-UID and last modification on the
    /// service, and the HTTP status of the store.
    /// </summary>
    [Serializable]
    public class CalDavSendResponse
    {
        public CalDavSendResponse()
        {
        }

        public CalDavSendResponse(string id, string xUid, int statusCode)
        {
            Id = id;
            XUid = xUid;
            StatusCode = statusCode;
        }

        public string Id { get; set; }

        public string XUid { get; set; }

        public int StatusCode { get; set; }

        public DateTime LastModified { get; set; }
    }
}
