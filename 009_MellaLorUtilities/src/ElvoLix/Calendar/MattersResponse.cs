using System.Net;

namespace MellaLor.Utilities.ElvoLix.Calendar
{
    /// <summary>
    /// Answer to a matters request. The status and the aggregate flag travel here as well, since
    /// only the matters themselves are serialized with the list.
    /// </summary>
    public class MattersResponse
    {
        public MatterList Matters { get; set; }

        public HttpStatusCode StatusCode { get; set; }

        public bool DoesAggregate { get; set; }
    }
}
