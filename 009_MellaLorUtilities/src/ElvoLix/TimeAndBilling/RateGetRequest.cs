using System;
using System.Net;

namespace MellaLor.Utilities.ElvoLix.TimeAndBilling
{
    /// <summary>
    /// Asks for the billing rate of a matter (or of a client) on a date.
    /// </summary>
    [Serializable]
    public class RateGetRequest
    {
        public string ResourcePath { get; set; }

        public string MatterId { get; set; }

        public string ClientId { get; set; }

        public DateTime EffectiveDate { get; set; }
    }

    /// <summary>
    /// The rate and what the user may change. Type names the kind of matter (e.g. MatterFlatFee).
    /// </summary>
    [Serializable]
    public class RateGetResponse
    {
        public HttpStatusCode StatusCode { get; set; }

        public decimal Rate { get; set; }

        public string RateBillingType { get; set; }

        public string Type { get; set; }

        public bool OverrideEnabled { get; set; }

        public bool AllowNonBillableSelection { get; set; }
    }
}
