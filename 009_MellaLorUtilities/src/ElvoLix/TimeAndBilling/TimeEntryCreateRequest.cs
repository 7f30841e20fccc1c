/*
 * Data for creating a time entry: client and matter IDs, narrative, start date, elapsed duration,
 * task, phase, activity and calendar-event IDs, an overriding rate and a non-billable flag.
 */
using System;

namespace MellaLor.Utilities.ElvoLix.TimeAndBilling
{
    public class TimeEntryCreateRequest
    {
        public String MatterId { get; set; }
        public String ClientId { get; set; }
        public String Narrative { get; set; }
        public DateTime StartDate { get; set; }
        public long ElapsedDuration { get; set; }
        public String TaskId { get; set; }
        public String PhaseId { get; set; }
        public String ActivityId { get; set; }
        public string CalendarEventId { get; set; }
        public double OverriddenRate { get; set; }
        public bool NonBillable { get; set; }
    }
}
