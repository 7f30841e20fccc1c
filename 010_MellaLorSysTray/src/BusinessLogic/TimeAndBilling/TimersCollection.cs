/*
 * Keeps a local list of TRTimer objects in step with a content manager service, and passes each
 * timer's save, submit and play/pause requests on to that service. Timers enter the list through
 * GetAllTimers or CreateNewTimer, which both go through SetupTimer to hook the collection's
 * handlers onto the timer's events. DeleteTimer removes a timer through CleanupTimer once the
 * service confirms the delete. Each request handler builds a TimerDataList with GetUpdateTimerData
 * and sends it along with the key of the first product from PaProducts. Static events tell
 * listeners when timers are created, submitted or deleted.
 */
using MellaLor.Utilities.ElvoLix.TimeAndBilling;
using MellaLor.Utilities.Services;
using MellaLor.Utilities.Registry;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Windows.Forms;

namespace MellaLor.SysTray.BusinessLogic.TimeAndBilling
{
    internal class TimersCollection
    {
        /// <summary>
        /// Holds each timer added by SetupTimer and not yet removed by CleanupTimer; Timers returns
        /// this same list instance.
        /// </summary>
        private List<TRTimer> _timers = new List<TRTimer>();
        public List<TRTimer> Timers { get { return _timers; } }
        
        private IContentManagerService _contentMgrService;
        
        /// <summary>
        /// Copied onto each timer when SetupTimer creates it, so a later change does not reach
        /// timers that already exist.
        /// </summary>
        public int IntervalInSeconds { get; set; }

        public TimersCollection( IContentManagerService contentMgrService, int intervalInSeconds )
        {
            _contentMgrService = contentMgrService;
            IntervalInSeconds = intervalInSeconds;
        }
        
        /// <summary>
        /// These events are static, so subscribers hear from every TimersCollection instance, not
        /// one.
        /// </summary>
        public static event TimerCreatedHandler TimerCreatedEvent;
        public static event TimerDeletedHandler TimerDeletedEvent;
        public static event TimerSubmittedHandler TimerSubmittedEvent;

        /// <summary>
        /// Checking for null first means raising an event with no subscribers does nothing instead
        /// of throwing.
        /// </summary>
        private void RaiseTimerCreated( TRTimer timer )
        {
            if ( TimerCreatedEvent != null )
                TimerCreatedEvent( timer );
        }

        private void RaiseTimerSubmitted( TRTimer timer )
        {
            if ( TimerSubmittedEvent != null )
                TimerSubmittedEvent( timer );
        }

        private void RaiseTimerDeleted( TRTimer timer )
        {
            if ( TimerDeletedEvent != null )
                TimerDeletedEvent( timer );
        }

        /// <summary>
        /// Sends a single "Save" entry and reports success whenever UpdateTimers returns without
        /// throwing; the result codes are not read here.
        /// </summary>
        private void OnTimerSaving( TRTimer timer, TimerActionCallback callback )
        {
            TimerDataList data = new TimerDataList(HttpStatusCode.OK);
            data.Add(GetUpdateTimerData(timer, "Save"));

            try
            {
                _contentMgrService.UpdateTimers(data, PaProducts.GetProducts().FirstOrDefault().Key);
                callback(timer, true);
            }
            catch (Exception)
            {
                callback(timer, false);
            }
        }

        /// <summary>
        /// Unlike saving, success depends on the HttpCode of the first returned result, and
        /// TimerSubmittedEvent fires before the callback.
        /// </summary>
        private void OnTimerSubmitting( TRTimer timer, TimerActionCallback callback )
        {
            TimerDataList data = new TimerDataList(HttpStatusCode.OK);
            data.Add(GetUpdateTimerData(timer, "Submit"));

            try
            {
                List<TimerResultData> result = _contentMgrService.UpdateTimers(data, PaProducts.GetProducts().FirstOrDefault().Key);
                if (result.FirstOrDefault().HttpCode == ((int)HttpStatusCode.OK))
                {
                    RaiseTimerSubmitted(timer);
                    callback(timer, true);
                }
                else
                {
                    // A blank message becomes an empty string; the callback runs before
                    // MessageBox.Show, whose dialog blocks until it is closed.
                    String sMessage = !string.IsNullOrWhiteSpace(result.FirstOrDefault().Message) ? result.FirstOrDefault().Message : String.Empty;
                    callback(timer, false);
                    MessageBox.Show("An error occurred while submitting the timer : " + sMessage);
                }
            }
            catch (Exception)
            {
                callback(timer, false);
            }
        }

        /// <summary>
        /// Here timer.State is the state before the change, so Pause means the timer is about to
        /// play. For example, if A is playing and B asks to play, the batch is [Pause A, Play B],
        /// so only one timer runs afterwards.
        /// </summary>
        private void OnRunStateChanging( TRTimer timer, TimerActionCallback callback )
        {
            TimerDataList data = new TimerDataList(HttpStatusCode.OK);

            // when a timer is about to start running, get the list of all the running
            // timers and update their states to Pause.
            if ( timer.State == RunState.Pause )
            {
                foreach( TRTimer runningTimer in _timers )
                {
                    if ( runningTimer.State == RunState.Play && !runningTimer.TimerId.Equals( timer.TimerId ) )
                    {
                        data.Add(GetUpdateTimerData(runningTimer, "Pause"));
                    }
                }
            }
            // The requested action is the opposite of the current state: Pause sends "Play", and
            // any other state sends "Pause".
            data.Add(GetUpdateTimerData(timer, timer.State == RunState.Pause ? "Play" : "Pause"));

            try
            {
                List<TimerResultData> results = _contentMgrService.UpdateTimers(data, PaProducts.GetProducts().FirstOrDefault().Key);
                // Each result is matched back to a local timer by TimerId; a result with a non-OK
                // code only shows its message, so the requesting timer's callback is not called
                // for it.
                foreach (TimerResultData result in results)
                {
                    if(result.HttpCode != ((int)HttpStatusCode.OK))
                    {
                        MessageBox.Show(result.Message);
                    }
                    else
                    {
                        TRTimer updatedTimer = FindTimerInList(result.TimerId);
                        // Update UI for timer pause
                        if (!updatedTimer.TimerId.Equals(timer.TimerId))
                        {
                            // Detaching this handler around the Pause call stops any
                            // RunStateChangingEvent that the call raises from re-entering this
                            // method and sending a second request for a timer that has already
                            // been paused. The empty callback ignores the outcome.
                            updatedTimer.RunStateChangingEvent -= OnRunStateChanging;
                            updatedTimer.Pause(( t, success ) => {} );
                            updatedTimer.RunStateChangingEvent += OnRunStateChanging;
                        }
                        else
                        {
                            // Update UI for timer that has state change
                            callback(updatedTimer, result.HttpCode == ((int)HttpStatusCode.OK));
                        }
                    }
                }
            }
            catch (Exception)
            {
                callback(timer, false);
            }
        }
        /// <summary>
        /// Returns null when no timer in the list has the given id.
        /// </summary>
        TRTimer FindTimerInList( String sId )
        {
            return _timers.FirstOrDefault( ( timer ) => timer.TimerId.Equals( sId ) );
        }

        /// <summary>
        /// "Pause" stamps EndDateTime and "Play" stamps StartDateTime, both in local time. Any
        /// other action, such as "Save" or "Submit", copies the timer's full billing details
        /// instead.
        /// </summary>
        private TimerData GetUpdateTimerData(TRTimer timer, String sAction)
        {
            TimerData updateTimersData = new TimerData(HttpStatusCode.OK)
            {
                TimerId = timer.TimerId,
                RecordedDate = DateTime.Now,
                Action = sAction
            };

            if (sAction == "Pause")
            {
                updateTimersData.EndDateTime = DateTime.Now;
            }
            else if (sAction == "Play")
            {
                updateTimersData.StartDateTime = DateTime.Now;
            }
            else
            {
                updateTimersData.ElapsedDuration = timer.ElapsedDuration;
                updateTimersData.OverriddenDuration = timer.OverriddenDuration;
                updateTimersData.Narrative = timer.Narrative;
                updateTimersData.Client = timer.ClientId;
                updateTimersData.Matter = timer.MatterId;
                updateTimersData.Note = timer.Note;
                // bool.ToString gives "True" or "False", so the service receives "true" or
                // "false".
                updateTimersData.IsNonBillable = timer.IsNonBillable.ToString().ToLower();
                updateTimersData.ActivityId = timer.ActivityId;
                updateTimersData.TaskId = timer.TaskId;
                updateTimersData.PhaseId = timer.PhaseId;
                updateTimersData.OverriddenRate = timer.OverriddenRate;
                updateTimersData.RateBillingType = timer.RateBillingType;
            }
            return updateTimersData;
        }

        /// <summary>
        /// The timer is added to the list before its handlers are attached and TimerCreatedEvent
        /// fires, so listeners already find it in Timers.
        /// </summary>
        private void SetupTimer( TimerData data, bool isFromNewTimerClick = false )
        {
            TRTimer timer = new TRTimer( data );
            timer.IsFromNewTimerClick = isFromNewTimerClick;
            timer.IntervalInSeconds = IntervalInSeconds;
            _timers.Add( timer );
            timer.TimerSavingEvent += new TimerSavingHandler( OnTimerSaving );
            timer.TimerSubimttingEvent += new TimerSubmittingHandler( OnTimerSubmitting );
            timer.RunStateChangingEvent += new RunStateChangingHandler( OnRunStateChanging );
            RaiseTimerCreated( timer );
        }

        /// <summary>
        /// Unsubscribing with new delegate instances works because delegates with the same target
        /// and method compare equal.
        /// </summary>
        private void CleanupTimer( TRTimer timer )
        {
            _timers.Remove( timer );
            timer.StopListening();
            timer.TimerSavingEvent -= new TimerSavingHandler( OnTimerSaving );
            timer.TimerSubimttingEvent -= new TimerSubmittingHandler( OnTimerSubmitting );
            timer.RunStateChangingEvent -= new RunStateChangingHandler( OnRunStateChanging );
            RaiseTimerDeleted( timer );
        }

        /// <summary>
        /// Merges the server's list into the local one, using only entries whose status is Created
        /// or OK. It returns the full server list, including entries with other statuses, or null
        /// if any step throws.
        /// </summary>
        public TimerDataList GetAllTimers()
        {
            TimersGetResponse timersResponse;
            try
            {
                timersResponse = _contentMgrService.GetAllTimers();
                foreach (TimerData timerData in timersResponse.List)
                {
                    if (timerData.StatusCode == HttpStatusCode.Created || timerData.StatusCode == HttpStatusCode.OK)
                    {
                        TRTimer newTimer = new TRTimer(timerData);
                        // Contains and Single rely on TRTimer's Equals; if more than one local
                        // timer matches, Single throws and the method returns null.
                        if (_timers.Contains(newTimer))
                        {
                            TRTimer timer = _timers.Single(t => t.Equals(newTimer));
                            // An existing timer is updated in place, so its event subscriptions
                            // and list position are kept.
                            timer.Update(newTimer);
                        }
                        else
                        {
                            SetupTimer(timerData, false);
                        }
                    }
                }
            }
            catch
            {
                return null;
            }
            return timersResponse.List;
        }

        /// <summary>
        /// No try/catch here, so exceptions from the service reach the caller; a status other than
        /// Created or OK only shows data.ErrorMessage.
        /// </summary>
        public void CreateNewTimer(bool isFromNewTimerClick = false)
        {
            TimerData data = _contentMgrService.CreateNewTimer(PaProducts.GetProducts().FirstOrDefault().Key);
            if ((data.StatusCode == HttpStatusCode.Created) || (data.StatusCode == HttpStatusCode.OK))
            {
                SetupTimer(data, isFromNewTimerClick);
            }
            else
            {
                MessageBox.Show(data.ErrorMessage);
            }
        }

        public void DeleteTimer( TRTimer timer )
        {
            DeleteTimerResponse timersResponse = _contentMgrService.DeleteTimer( timer.TimerId, PaProducts.GetProducts().FirstOrDefault().Key);
            // NotFound also counts as deleted, so a timer already gone on the server is still
            // removed locally; any other status leaves it in the list.
            if ( timersResponse.StatusCode == HttpStatusCode.NoContent || timersResponse.StatusCode == HttpStatusCode.NotFound )
            {
                CleanupTimer( timer );
            }
        }
    }
}
