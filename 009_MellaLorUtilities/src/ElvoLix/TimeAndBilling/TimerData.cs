using System;
using System.Collections.Generic;
using System.Net;

namespace MellaLor.Utilities.ElvoLix.TimeAndBilling
{
    /// <summary>
    /// One time and billing timer. Durations are in seconds; Client and Matter hold the ids. Fields
    /// left empty (or zero) are not sent when a timer is updated.
    /// </summary>
    [Serializable]
    public class TimerData
    {
        public TimerData()
        {
        }

        public TimerData(HttpStatusCode statusCode)
        {
            StatusCode = statusCode;
        }

        /// <summary>
        /// Status of the service call that produced or created this timer.
        /// </summary>
        public HttpStatusCode StatusCode { get; set; }

        public string ErrorMessage { get; set; }

        public string TimerId { get; set; }

        /// <summary>
        /// Play, Pause, Save or Submit when the timer is updated.
        /// </summary>
        public string Action { get; set; }

        public DateTime RecordedDate { get; set; }

        public DateTime StartDateTime { get; set; }

        public DateTime EndDateTime { get; set; }

        public int ElapsedDuration { get; set; }

        public int OverriddenDuration { get; set; }

        public string Narrative { get; set; }

        public string Note { get; set; }

        public string Client { get; set; }

        public string Matter { get; set; }

        public string ActivityId { get; set; }

        public string TaskId { get; set; }

        public string PhaseId { get; set; }

        /// <summary>
        /// "true" or "false".
        /// </summary>
        public string IsNonBillable { get; set; }

        /// <summary>
        /// "true" or "false".
        /// </summary>
        public string Paused { get; set; }

        public decimal? OverriddenRate { get; set; }

        public string RateBillingType { get; set; }
    }

    /// <summary>
    /// Timers with the status of the call that listed them.
    /// </summary>
    [Serializable]
    public class TimerDataList : List<TimerData>
    {
        public TimerDataList()
        {
        }

        public TimerDataList(HttpStatusCode statusCode)
        {
            StatusCode = statusCode;
        }

        public HttpStatusCode StatusCode { get; set; }
    }

    /// <summary>
    /// The service's answer for one updated timer: StatusCode and HttpCode as it reported them.
    /// </summary>
    [Serializable]
    public class TimerResultData
    {
        public TimerResultData()
        {
        }

        public TimerResultData(int statusCode)
        {
            StatusCode = statusCode;
        }

        public int StatusCode { get; set; }

        public int HttpCode { get; set; }

        public string Message { get; set; }

        public string TimerId { get; set; }
    }
}
