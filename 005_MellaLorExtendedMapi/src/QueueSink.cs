using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Runtime.InteropServices;
using MellaLor.ExtendedMapi;
namespace MellaLor.ExtendedMapi
{
    /// <summary>
    /// A notification is identified by its type, table type and item id bytes, so the pending queue
    /// can recognise repeats.
    /// </summary>
    public class ChangedNotification : IEquatable<ChangedNotification>
    {        
        public byte[] itemId;
        public NotificationType type;
        public TableNotificationType tableType;
        
        #region IEquatable<ChangedNotification> Members

        public bool Equals(ChangedNotification other)
        {
            // The ids are compared by content rather than by reference, so two separate arrays
            // holding the same bytes count as the same item.
            return this.type == other.type && this.tableType == other.tableType && System.Collections.StructuralComparisons.StructuralEqualityComparer.Equals( itemId, other.itemId );
        }

        #endregion
    }

    /************************************************************************
     * NotificationSink - handles all the notifications
     * keeps track of how many items pending and also registering and 
     * unregistering of the notification connections. 
     ***********************************************************************/
    [ComVisible(true)]
    public class NotificationSink
    {
        
        #region Constructors
        //keep track of connection ID to unique id, this allows us to use Hash map
        public Dictionary<int, INotificationSink> listOfSinks;

        /// <summary>
        /// This queue holds notices received since the last flush. Every access to it, and to the
        /// timer below, must hold _syncGuard.
        /// </summary>
        private Queue<ChangedNotification> _notificationQueue;
        private System.Timers.Timer _notificationDelayTimer;

        public NotificationSink()
        {
            listOfSinks = new Dictionary<int, INotificationSink>();
            _notificationQueue = new Queue<ChangedNotification>();          

            // This single worker drains the queue, so listeners are called from this thread rather
            // than from the threads that report changes.
            Thread queueProcessingThread = new Thread(NotificationThreadProc) { IsBackground = true };
            queueProcessingThread.SetApartmentState(ApartmentState.STA);
            queueProcessingThread.Start(this);
        }
        #endregion

        #region Attributes

        // Retrieve a number that'll be used assign a sink ID to a new sink
        private int _nextSinkID = new Random((int)DateTime.Now.Ticks).Next((1 << 30) - 1);

        private Mutex _syncGuard = new Mutex();

        /// <summary>
        /// The event starts signalled, so the first pass of the worker runs at once, even if
        /// nothing has been queued yet.
        /// </summary>
        private AutoResetEvent _queueTrigger = new AutoResetEvent(true);

        #endregion

        // register the sink interface with the Notification sink object.
        // used by the client object to register a notification interface pointer.
        public int RegisterSink(INotificationSink sink)
        {
            ProductConnection.Logger.DebugFormat("Beginning of RegisterSink. ThreadID: {0:X}", Thread.CurrentThread.ManagedThreadId);
            int sinkId = -1;
            if (_syncGuard.WaitOne())
            {
                listOfSinks.Add(_nextSinkID, sink);
                sinkId = _nextSinkID++;
                ProductConnection.Logger.DebugFormat("Successfully Registered sink. ThreadID: {1:X}, Id={0:X}", sinkId, Thread.CurrentThread.ManagedThreadId);
                _syncGuard.ReleaseMutex();
            }
            return sinkId;
        }
        
        // Unregister a notification sink
        public void UnregisterSink(int connectionID) 
        {
            if (_syncGuard.WaitOne())
            {
                listOfSinks.Remove(connectionID);
                ProductConnection.Logger.DebugFormat("Successfully Unregistered sink. ThreadID: {1:X},  Id={0:X}", connectionID, Thread.CurrentThread.ManagedThreadId);
                _syncGuard.ReleaseMutex();
            }
        }

        // Add a new changed item in the notification queue, used by both MAPINotifier thread and the Impersanation thread
        // this method is called by the two separate thread, the thread procedure does not access this function
        public void ItemChanged(byte[] itemId, NotificationType type, TableNotificationType tableType = TableNotificationType.None)
        {
            if (!_syncGuard.WaitOne())
                return;

            ChangedNotification item = new ChangedNotification()
                {
                    itemId = itemId,
                    tableType = tableType,
                    type = type
                };

            // A notice already waiting in the queue is dropped. Only notices that have not yet
            // been flushed are checked, so the same change can be delivered again in a later
            // batch.
            if (!_notificationQueue.Contains(item))
            {
                _notificationQueue.Enqueue(item);
            }
            else
            {
                _syncGuard.ReleaseMutex();
                return;
            }

            // The timer is created on the first notice after a flush and removed by the worker, so
            // each batch goes out about one second after its first notice.
            if (_notificationDelayTimer == null)
            {
                _notificationDelayTimer = new System.Timers.Timer();
                _notificationDelayTimer.Interval = 1000.0;
                _notificationDelayTimer.Elapsed += (sender, args) =>
                {
                    // Elapsed runs on a thread-pool thread, so it only wakes the worker and never
                    // touches the queue itself.
                    _queueTrigger.Set(); 
                };
                _notificationDelayTimer.Start();
            }
            _syncGuard.ReleaseMutex();
        }

        /// <summary>
        /// This runs outside the lock on the copies taken by the worker, so listeners can call back
        /// into RegisterSink or ItemChanged without deadlocking.
        /// </summary>
        public void ExecutePendingNotifications(Queue<ChangedNotification> queueCopy, Dictionary<int, INotificationSink> listOfSinksCopy)
        {
                while (queueCopy.Count > 0)
                {
                    ChangedNotification item = queueCopy.Dequeue();

                    //go through all the registered callbacks and pump the extensions.
                    foreach (KeyValuePair<int, INotificationSink> elem in listOfSinksCopy)
                    {
                        // A failure in one listener is logged and the remaining listeners still
                        // receive the notice.
                        try
                        {
                            // we trigger the notification; if the client object does not respond or some managed exception
                            // is raised, it is logged and the remaining sinks are still notified
                            elem.Value.ItemChanged(item.itemId, item.type, item.tableType);
                        }
                        catch (InvalidCastException)
                        {
                            ProductConnection.Logger.DebugFormat("InvalidCastException:::Notifying on ThreadID: {1:X}, SinkID: {0:X}", elem.Key, Thread.CurrentThread.ManagedThreadId);
                        }
                        catch (Exception e)
                        {
                            ProductConnection.Logger.DebugFormat("Exception: {2} :::Notifying on ThreadID: {1:X}, SinkID: {0:X}", elem.Key, Thread.CurrentThread.ManagedThreadId, e.Message);
                        }
                    }
                }
        }

        //processes items in the notification queue
        //flushes the notification queue when greater than zero
        // this function does not use the QueueWaitAttr attribute to handle the 
        // shexecmsghook messages. 
        public void NotificationThreadProc(object obj)
        {
            NotificationSink sink = obj as NotificationSink;
            if (sink == null)
                return;

            while (true)
            {
                // The 10 second wait lets the loop come back round even when no trigger arrives.
                if (!_queueTrigger.WaitOne(10000))
                    continue;

                // If the lock is busy, this pass is skipped. The timer is still running and will
                // fire again in a second, so the flush is retried then.
                if (_syncGuard.WaitOne(0))
                {
                    if (_notificationDelayTimer != null)
                    {
                        // Removing the timer here lets the next ItemChanged start a new one-second
                        // batch.
                        _notificationDelayTimer.Stop();
                        _notificationDelayTimer = null;
                    }
                    // Get a copy of the queue and erase the saved queue, this allows us
                    // to minimize the time we hold on the critical section.
                    Queue<ChangedNotification> queueCopy;
                    Dictionary<int, INotificationSink> listOfSinksCopy;
                    GetSinkItemCopies(sink, out queueCopy, out listOfSinksCopy);
                    _syncGuard.ReleaseMutex();

                    ExecutePendingNotifications(queueCopy, listOfSinksCopy);
                }
            }
        }

        public void GetSinkItemCopies(NotificationSink sink, out Queue<ChangedNotification> queueCopy, out Dictionary<int, INotificationSink> listOfSinksCopy)
        {
            // The queue is copied and then cleared while the caller holds _syncGuard, so no notice
            // is lost or delivered twice between the two steps.
            queueCopy = new Queue<ChangedNotification>( sink._notificationQueue );
            sink._notificationQueue.Clear();
            listOfSinksCopy = new Dictionary<int, INotificationSink>(sink.listOfSinks);
        }
    }     
}
