using System;
using System.Collections.Generic;
using System.Net;

namespace MellaLor.Utilities.ElvoLix
{
    /// <summary>
    /// Outcome of a <see cref="MultiStepRequest{TRequestType}"/>: every item ends in exactly one of
    /// the two lists. Success holds when no item failed.
    /// </summary>
    [Serializable]
    public class MultiStepResponse<TRequestType>
    {
        public MultiStepResponse()
        {
            SuccessfulRequests = new List<TRequestType>();
            FailedRequests = new List<FailedResponse>();
        }

        public List<TRequestType> SuccessfulRequests { get; set; }

        public List<FailedResponse> FailedRequests { get; set; }

        public bool Success
        {
            get { return FailedRequests == null || FailedRequests.Count == 0; }
        }

        /// <summary>
        /// One failed item with the reason and the HTTP status it failed with.
        /// </summary>
        [Serializable]
        public class FailedResponse
        {
            public TRequestType Request { get; set; }

            public string ErrorMessage { get; set; }

            public HttpStatusCode StatusCode { get; set; }
        }
    }
}
