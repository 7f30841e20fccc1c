using System;
using System.IO;
using System.Net;

namespace MellaLor.Utilities.ElvoLix.Calendar
{
    /// <summary>
    /// Asks the service for the events of a calendar between two dates.
    /// </summary>
    public class CalDavEventsByDateRequest
    {
        public string ResourcePath { get; set; }

        public string ClientId { get; set; }

        public CalendarRequestDate StartDate { get; set; }

        public CalendarRequestDate EndDate { get; set; }

        public string LastModifiedDateTime { get; set; }
    }

    /// <summary>
    /// The service's answer: the events as a stream, its status and the X-Last-Modified date.
    /// </summary>
    public class CalDavEventsByDateResponse
    {
        public CalDavEventsByDateResponse(Stream responseStream, HttpStatusCode statusCode, DateTime lastModifiedUtc)
        {
            ResponseStream = responseStream;
            StatusCode = statusCode;
            LastModifiedUtc = lastModifiedUtc;
        }

        public Stream ResponseStream { get; set; }

        public HttpStatusCode StatusCode { get; set; }

        public DateTime LastModifiedUtc { get; set; }
    }
}
