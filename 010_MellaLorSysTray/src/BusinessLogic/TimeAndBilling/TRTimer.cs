using System;
using MellaLor.Utilities.ElvoLix.TimeAndBilling;

namespace MellaLor.SysTray.BusinessLogic.TimeAndBilling
{
    /// <summary>
    /// One time-and-billing timer as the tray shows it. The service sends client and matter IDs in
    /// TimerData.Client/Matter; the display names are filled in later from the matter list. Run,
    /// Pause, Save and Submit raise the -ing events for the collection, which talks to the service
    /// and answers through the callback; the run state flips only once the change succeeded.
    /// </summary>
    public class TRTimer
    {
        public event TimerSavingHandler TimerSavingEvent;
        public event TimerSubmittingHandler TimerSubimttingEvent;
        public event RunStateChangingHandler RunStateChangingEvent;
        public event RunStateChangedHandler RunStateChangedEvent;
        public event PropertyChangedHandler PropertyChangedEvent;

        public TRTimer(TimerData data)
        {
            TimerId = data.TimerId;
            CopyFrom(data);
        }

        public string TimerId { get; private set; }
        public DateTime RecordedDate { get; private set; }
        public RunState State { get; private set; }

        public bool IsOlderThanToday
        {
            get { return RecordedDate.Date < DateTime.Today; }
        }

        public bool IsFromNewTimerClick { get; set; }

        /// <summary>
        /// The billing interval; 0 or less means time is not rounded.
        /// </summary>
        public int IntervalInSeconds { get; set; }

        public int ElapsedDuration { get; set; }
        public int OverriddenDuration { get; set; }
        public string Narrative { get; set; }
        public string Client { get; set; }
        public string ClientId { get; set; }
        public string Matter { get; set; }
        public string MatterId { get; set; }
        public string Note { get; set; }
        public bool IsNonBillable { get; set; }
        public string ActivityId { get; set; }
        public string TaskId { get; set; }
        public string PhaseId { get; set; }
        public decimal? OverriddenRate { get; set; }
        public string RateBillingType { get; set; }

        /// <summary>
        /// Hours rounded up to whole billing intervals, e.g. 0.25 h with a 6-minute interval gives 0.3.
        /// </summary>
        public double CalculateInterval(double hours)
        {
            if (IntervalInSeconds <= 0 || hours <= 0)
            {
                return hours;
            }

            // The rounding guards against 0.1 h being seen as a hair more than one 6-minute unit.
            double units = Math.Ceiling(Math.Round(hours * 3600 / IntervalInSeconds, 6));
            return Math.Round(units * IntervalInSeconds / 3600.0, 4);
        }

        public void Run(TimerActionCallback callback)
        {
            ChangeRunState(RunState.Play, callback);
        }

        public void Pause(TimerActionCallback callback)
        {
            ChangeRunState(RunState.Pause, callback);
        }

        public void Save(TimerActionCallback callback)
        {
            var handler = TimerSavingEvent;
            if (handler != null)
                handler(this, callback);
            else
                callback(this, true);
        }

        public void Submit(TimerActionCallback callback)
        {
            var handler = TimerSubimttingEvent;
            if (handler != null)
                handler(this, callback);
            else
                callback(this, true);
        }

        /// <summary>
        /// Takes the values the service holds now. Display names are dropped when the IDs changed,
        /// so they are looked up again.
        /// </summary>
        public void Update(TRTimer timer)
        {
            var oldState = State;
            if (ClientId != timer.ClientId || MatterId != timer.MatterId)
            {
                Client = timer.Client;
                Matter = timer.Matter;
            }

            RecordedDate = timer.RecordedDate;
            State = timer.State;
            ElapsedDuration = timer.ElapsedDuration;
            OverriddenDuration = timer.OverriddenDuration;
            Narrative = timer.Narrative;
            Note = timer.Note;
            ClientId = timer.ClientId;
            MatterId = timer.MatterId;
            ActivityId = timer.ActivityId;
            TaskId = timer.TaskId;
            PhaseId = timer.PhaseId;
            IsNonBillable = timer.IsNonBillable;
            OverriddenRate = timer.OverriddenRate;
            RateBillingType = timer.RateBillingType;

            if (oldState != State && RunStateChangedEvent != null)
                RunStateChangedEvent(this);
            if (PropertyChangedEvent != null)
                PropertyChangedEvent();
        }

        /// <summary>
        /// Drops the views listening to this timer (rows and detail pages of a closed window).
        /// </summary>
        public void StopListening()
        {
            RunStateChangedEvent = null;
            PropertyChangedEvent = null;
        }

        public override bool Equals(object obj)
        {
            var other = obj as TRTimer;
            return other != null && string.Equals(TimerId, other.TimerId);
        }

        public override int GetHashCode()
        {
            return TimerId == null ? 0 : TimerId.GetHashCode();
        }

        private void CopyFrom(TimerData data)
        {
            RecordedDate = data.RecordedDate;
            // A timer is running unless the service says it is paused.
            State = string.Equals(data.Paused, "false", StringComparison.OrdinalIgnoreCase) ? RunState.Play : RunState.Pause;
            ElapsedDuration = data.ElapsedDuration;
            OverriddenDuration = data.OverriddenDuration;
            Narrative = data.Narrative;
            Note = data.Note;
            ClientId = data.Client;
            MatterId = data.Matter;
            ActivityId = data.ActivityId;
            TaskId = data.TaskId;
            PhaseId = data.PhaseId;
            IsNonBillable = string.Equals(data.IsNonBillable, "true", StringComparison.OrdinalIgnoreCase);
            OverriddenRate = data.OverriddenRate;
            RateBillingType = data.RateBillingType;
        }

        /// <summary>
        /// Without a listener (a timer paused by the collection itself) the state changes at once.
        /// </summary>
        private void ChangeRunState(RunState newState, TimerActionCallback callback)
        {
            TimerActionCallback done = (timer, success) =>
            {
                if (success)
                {
                    State = newState;
                    if (RunStateChangedEvent != null)
                        RunStateChangedEvent(this);
                }

                callback(timer, success);
            };

            var handler = RunStateChangingEvent;
            if (handler != null)
                handler(this, done);
            else
                done(this, true);
        }
    }
}
