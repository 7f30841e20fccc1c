using System;

namespace MellaLor.Utilities.ElvoLix.TimeAndBilling
{
    /// <summary>
    /// An activity code a timer can be booked on; Rate and BillingType, when set, replace the
    /// matter's rate.
    /// </summary>
    [Serializable]
    public class Activity
    {
        public Activity()
        {
        }

        public Activity(string id, string code, string label, bool isActive, string billingType, string activityTypeDescription)
        {
            Id = id;
            Code = code;
            Label = label;
            IsActive = isActive;
            BillingType = billingType;
            ActivityTypeDescription = activityTypeDescription;
        }

        public string Id { get; set; }

        public string Code { get; set; }

        public string Label { get; set; }

        public bool IsActive { get; set; }

        public decimal? Rate { get; set; }

        public string BillingType { get; set; }

        /// <summary>
        /// The group the activity belongs to.
        /// </summary>
        public string ActivityTypeDescription { get; set; }
    }

    /// <summary>
    /// Lists the activities kept below Path.
    /// </summary>
    [Serializable]
    public class ActivitiesGetRequest
    {
        public string Path { get; set; }
    }

    [Serializable]
    public class ActivitiesGetResponse
    {
        public Activity[] List { get; set; }
    }
}
