using MellaLor.ExtendedMapi.Business.Folders;
using System;
using System.Collections.Generic;
using System.Threading;

namespace MellaLor.ExtendedMapi.Helpers
{
    internal class ReminderUpdateQueue : IDisposable
    {
        // thread syncronization object
        private readonly Object _lock = new Object();

        // event to wait on for updates
        private AutoResetEvent _event;

        // queue of reminders to update
        private Queue<ReminderUpdateRequest> reminderQueue = new Queue<ReminderUpdateRequest>();

        private volatile bool _running;
        private Thread _worker;
        private SemaphoreSlim _sem;

        //Getter or setter methods corresponding to the CalFlr member variable
        public CalendarFolder CalFlr { get; set; }

        #region Constructors/Destructors

        /// <summary>
        ///   initialize reminderQueue class object.
        /// </summary>
        public ReminderUpdateQueue()
        {
            _sem = new SemaphoreSlim(3);
            _event = new AutoResetEvent(false);
            _running = true;
            // Background, so an undisposed queue does not keep the process alive.
            _worker = new Thread(DoWork) { Name = "Reminder Update Queuing Agent", IsBackground = true };
            _worker.Start();
        }

        /// <summary>
        /// Dispose the queue.
        /// </summary>
        public void Dispose()
        {
            // Clearing the flag before waking the worker makes it leave the outer loop once the
            // wait returns. The queue is cleared first, so pending requests are dropped, not
            // drained.
            _running = false;
            lock (_lock)
            {
                reminderQueue.Clear();
            }

            if (_event != null)
            {
                _event.Set();
                // The worker may still be inside an update. Joining first keeps the event and
                // semaphore alive until it has stopped using them.
                _worker.Join();
                _worker = null;
                _event.Dispose();
                _event = null;
            }

            if (_sem != null)
            {
                _sem.Dispose();
                _sem = null;
            }
        }

        /// <summary>
        /// Destructor.
        /// </summary>
        ~ReminderUpdateQueue()
        {
            Dispose();
        }

        #endregion Constructors/Destructors        

        /// <summary>
        /// Wait on the event for the queue and Fire tasks.
        /// </summary>
        private void DoWork()
        {
            while (_running)
            {
                try
                {
                    ReminderUpdateRequest reminderRequest;

                    while ((reminderRequest = DeQueue()) != null)
                    {
                        _sem.Wait();
                        ProductConnection.Logger.DebugFormat("After Wait: Semaphore count:{0}.", _sem.CurrentCount.ToString());
                        try
                        {
                            // If CalFlr is unset this throws, and the request is logged and lost.
                            CalFlr.UpdateCalendarItem(reminderRequest.VCalString, reminderRequest.MatterId, true);
                            _sem.Release();
                            ProductConnection.Logger.DebugFormat("After Release: Semaphore count:{0}.", _sem.CurrentCount.ToString());
                        }
                        catch (Exception ex)
                        {
                            // Released on both paths so each item gives back its slot. With the
                            // one worker, the logged count goes 3, then 2 after Wait, then 3 after
                            // Release.
                            _sem.Release();
                            ProductConnection.Logger.Error("Unhandled error in ProcessItem in Reminder Upload thread.", ex);
                        }
                    }
                    // Only Dispose sets this event. New requests are picked up when the 3-second
                    // wait times out, so an update can wait up to 3 seconds before it runs.
                    _event.WaitOne(3000);
                }
                catch (Exception ex)
                {
                    ProductConnection.Logger.Error("Unhandled error in Reminder Upload thread.", ex);
                }
            }
        }

        /// <summary>
        /// Queue a reminder update request.
        /// </summary>
        /// <param name="reminderRequest"> Reminder Update Request based on the request string. </param>
        public void EnQueue(ReminderUpdateRequest reminderRequest)
        {
            lock (_lock)
            {
                reminderQueue.Enqueue(reminderRequest);
            }
        }

        /// <summary>
        /// Take the next reminder update request from the queue.
        /// </summary>
        /// <returns>the next request or null if the queue is empty.</returns>
        private ReminderUpdateRequest DeQueue()
        {
            ReminderUpdateRequest reminderUpdateRequest;

            lock (_lock)
            {
                // A queued null also ends the drain. Later items wait for the next cycle.
                reminderUpdateRequest = reminderQueue.Count > 0 ? reminderQueue.Dequeue() : null;
            }

            return reminderUpdateRequest;
        }
    }
}
