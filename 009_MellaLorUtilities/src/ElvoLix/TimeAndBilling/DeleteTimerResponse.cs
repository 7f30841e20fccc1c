/*
 * Result of deleting a timer: a message text and an HTTP status.
 */
using System.Net;

namespace MellaLor.Utilities.ElvoLix.TimeAndBilling
{
    public class DeleteTimerResponse
    {
        public string Message { get; set; }
        public HttpStatusCode StatusCode { get; set; }
    }
}
