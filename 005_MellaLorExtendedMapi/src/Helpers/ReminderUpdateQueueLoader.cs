/*
 * Picks the reminder properties out of an update and returns them, while handing the update
 * request to a thread-pool worker. The worker adds the request to a lazily created reminder queue
 * for one calendar folder. A shared lock serialises queue creation, enqueueing and disposal, so
 * Reset can run while requests are in flight.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using MellaLor.ExtendedMapi.Business.Folders;

namespace MellaLor.ExtendedMapi.Helpers
{
    public class ReminderUpdateQueueLoader
    {
        /// <summary>
        /// Guards _reminderQueue; both InternalProcess and Reset take it.
        /// </summary>
        private readonly object _processLock = new object();
        private CalendarFolder _calFlr = null;
        private ReminderUpdateQueue _reminderQueue = null;

        public ReminderUpdateQueueLoader(CalendarFolder calFlr)
        {
            _calFlr = calFlr;
        }

        public void Reset()
        {
            lock (_processLock)
            {
                // After Reset the field is null, so the next queued request builds a fresh queue.
                if (_reminderQueue != null)
                {
                    _reminderQueue.Dispose();
                    _reminderQueue = null;
                }
            }
        }

        /// <summary>
        /// Returns at most four properties, ordered as signal time, reminder time, reminder set,
        /// then delta. Only those present in the input are included.
        /// </summary>
        public List<Property> QueueReminderUpdate(List<Property> newpropsList, ReminderUpdateRequest updateRequest)
        {
            List<Property> outpropsList = new List<Property>();

            #region Handling Reminder Set/Delta
            // SingleOrDefault throws if the list holds the same identifier twice.
            Property signaltime = newpropsList.SingleOrDefault(item => item.Identifier == PropertyIDs.PR_REMINDERSIGNALTIME);
            if (signaltime != null)
            {
                // The value is read as a Windows FILETIME in UTC, so a non-numeric value makes
                // Convert.ToInt64 throw here.
                DateTime signalTime = DateTime.FromFileTimeUtc(Convert.ToInt64(signaltime.Value.ToString()));
                ProductConnection.Logger.Info("REM: UpdateItem Reminder props:");
                ProductConnection.Logger.InfoFormat("REM: SIGNALTIME: {0}", signalTime.ToLocalTime().ToString());
                // Logs an empty value if a signal time is present but the reminder-set property is missing.
                ProductConnection.Logger.InfoFormat("REM: REMINDERSET: {0}",
                    newpropsList.SingleOrDefault(item => item.Identifier == PropertyIDs.PR_REMINDERSET)?.Value);

                outpropsList.Add(signaltime);
            }

            Property remindertime = newpropsList.SingleOrDefault(item => item.Identifier == PropertyIDs.PR_REMINDERTIME);
            if (remindertime != null)
            {
                DateTime reminderTime = DateTime.FromFileTimeUtc(Convert.ToInt64(remindertime.Value.ToString()));
                ProductConnection.Logger.InfoFormat("REM: REMINDERTIME: {0}", reminderTime.ToLocalTime().ToString());
                // Logs an empty value likewise if a reminder time is present without a reminder delta.
                ProductConnection.Logger.InfoFormat("REM: REMINDERDELTA: {0}",
                    newpropsList.SingleOrDefault(item => item.Identifier == PropertyIDs.PR_REMINDERDELTA)?.Value);

                outpropsList.Add(remindertime);
            }

            Property reminderSet = newpropsList.SingleOrDefault(item => item.Identifier == PropertyIDs.PR_REMINDERSET);
            if (reminderSet != null)
            {
                outpropsList.Add(reminderSet);
            }

            Property reminderDelta = newpropsList.SingleOrDefault(item => item.Identifier == PropertyIDs.PR_REMINDERDELTA);
            if (reminderDelta != null)
            {
                outpropsList.Add(reminderDelta);
            }
            #endregion

            // The request is queued even when no reminder property was found. It runs later on a
            // pool thread, so this method returns before the request is enqueued.
            ThreadPool.QueueUserWorkItem(InternalProcess, updateRequest);

            return outpropsList;
        }

        private void InternalProcess(object threadContext)
        {
            lock (_processLock)
            {
                if (_reminderQueue == null)
                {
                    // The queue is tied to the folder given to the constructor.
                    _reminderQueue = new ReminderUpdateQueue { CalFlr = _calFlr };
                }
                _reminderQueue.EnQueue((ReminderUpdateRequest)threadContext);
            }
        }
    }

    public class ReminderUpdateRequest
    {
        /// <summary>
        /// for reminder update processing
        /// </summary>
        public string VCalString { get; set; }
        public string MatterId { get; set; }
    }
}
