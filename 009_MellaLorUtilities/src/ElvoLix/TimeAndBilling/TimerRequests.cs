using System;
using System.Collections.Generic;
using System.Net;

namespace MellaLor.Utilities.ElvoLix.TimeAndBilling
{
    /// <summary>
    /// Lists the timers kept below Path.
    /// </summary>
    [Serializable]
    public class TimersGetRequest
    {
        public string Path { get; set; }
    }

    [Serializable]
    public class TimersGetResponse
    {
        public TimerDataList List { get; set; }
    }

    /// <summary>
    /// Answer to a CreateNewTimerRequest: the new timer (or, on failure, its error message).
    /// </summary>
    [Serializable]
    public class CreateNewTimerResponse
    {
        public TimerData Timer { get; set; }

        public HttpStatusCode StatusCode { get; set; }
    }

    /// <summary>
    /// Updates the given timers in one call.
    /// </summary>
    [Serializable]
    public class UpdateTimersRequest
    {
        public string ResourcePath { get; set; }

        public TimerDataList TimerList { get; set; }
    }

    /// <summary>
    /// One result per updated timer.
    /// </summary>
    [Serializable]
    public class UpdateTimersResponse
    {
        public UpdateTimersResponse()
        {
            ResultList = new List<TimerResultData>();
        }

        public List<TimerResultData> ResultList { get; set; }

        public HttpStatusCode StatusCode { get; set; }
    }

    [Serializable]
    public class DeleteTimerRequest
    {
        public string ResourcePath { get; set; }

        public string TimerId { get; set; }
    }
}
