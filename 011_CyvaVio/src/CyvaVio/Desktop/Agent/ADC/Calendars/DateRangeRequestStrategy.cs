/*
 * Keeps one client's calendar cache in step with a remote provider by mixing bulk month-range
 * hydration with delta requests for changes since a stored UTC timestamp. Configure must run
 * first. Start reads the timestamp file and then does one of three things: clears the cache,
 * hydrates the missing future slice and fetches a delta, or fetches a delta and starts the timer.
 * Hydration requests ranges one at a time on a long-running task, blocking until each asynchronous
 * response callback has updated the cache. Pushed item updates and timer ticks both end in
 * GetDelta, and Dispose stops the timer and signals hydration to stop.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using log4net;
using MellaLor.Utilities;
using MellaLor.Utilities.ElvoLix.Calendar;

namespace CyvaVio.Desktop.Agent.ADC.Calendars
{
    public class DateRangeRequestStrategy : ICalendarCacheStrategy, IDisposable
    {
        /// <summary>
        /// Minutes between timer-driven delta requests; the first tick waits five minutes instead.
        /// </summary>
        private const uint DeltaTimerPeriod = 3;
        /// <summary>
        /// Months ahead of both dates in Start's catch-up range.
        /// </summary>
        private const int MaxOffset = 12;
        /// <summary>
        /// Each offset becomes a one-month range from now+offset to now+offset+1, giving 14 ranges
        /// from two months back to twelve ahead. The current month comes first, then the two past
        /// months, then the future months.
        /// </summary>
        private static readonly int[] MonthOffsets = new[] { 0, -1, -2, 1, 2, 3, 4, 5, 6, 7, 8, 9, 10, 11 };

        private IADCResourceProvider Provider { get; set; }
        private string MapperUID { get; set; }
        private string ClientID { get; set; }
        private ICalendarItemCache Cache { get; set; }
        private ICalendarStreamProcessor StreamProcessor { get; set; }
        private string RootDirectory { get; set; }
        private string TimestampFile { get; set; }
        private bool Started { get; set; }

        /// <summary>
        /// Backed by TimestampFile. If the file is missing or unparsable, this returns
        /// DateTime.MinValue marked UTC, which Start treats as more than two months old.
        /// </summary>
        private DateTime LastRequestDateTime
        {
            get
            {
                DateTime lastRequest;
                return TryGetLastRequestTime(out lastRequest) ? lastRequest : DateTime.SpecifyKind(DateTime.MinValue, DateTimeKind.Utc);
            }
            set
            {
                WriteLastRequestTime(value);
            }
        }

        private bool HydrateInProgress;
        private ManualResetEvent HydrateCanceled;
        
        private Timer Timer { get; set; }

        private ILog Logger { get; set; }

        public void Configure(ICalendarItemCache cache, ICalendarStreamProcessor streamProcessor, IADCResourceProvider provider, string clientID, string mappingUID, string cacheRootDirectory)
        {
            Logger = LogManager.GetLogger(typeof(Agent));
            Cache = cache;
            this.StreamProcessor = streamProcessor;
            this.Provider = provider;
            this.MapperUID = mappingUID;
            this.ClientID = clientID;
            this.RootDirectory = cacheRootDirectory;
            // One timestamp file per client, named after ClientID with a ".ts" extension under the
            // cache root.
            TimestampFile = Path.Combine(RootDirectory, string.Format("{0}.ts", ClientID));
            Started = false;
            HydrateInProgress = false;
        }

        /// <summary>
        /// Started is left true here, so a started strategy immediately rehydrates the full
        /// 14-month window with no stored timestamp.
        /// </summary>
        public void Clear()
        {
            // Stops the timer and signals the running hydration first. The new hydration below
            // creates a fresh event, and the old task keeps checking its own captured one.
            Dispose();
            if (File.Exists(TimestampFile))
            {
                File.Delete(TimestampFile);
            }
            
            if (Started)
            {
                var yourDate = DateTime.UtcNow;
                HydrateCalendarByDates(
                    (from offset in MonthOffsets
                     select new KeyValuePair<CalendarRequestDate, CalendarRequestDate>(new CalendarRequestDate(yourDate.AddMonths(offset)),
                                                                                            new CalendarRequestDate(yourDate.AddMonths(offset + 1)))).ToList());
            }
        }

        public void Dispose()
        {
            if (Timer != null)
            {
                Timer.Dispose();
                Timer = null;
            }

            // The hydration task closes its event when it finishes or is canceled. This check
            // avoids calling Set on a closed handle.
            if (HydrateCanceled != null && !HydrateCanceled.SafeWaitHandle.IsClosed)
            {
                HydrateCanceled.Set();
            }
        }

        private bool TryGetLastRequestTime(out DateTime lastRequest)
        {
            lastRequest = DateTime.MinValue;

            if (!File.Exists(TimestampFile))
            {
                return false;
            }

            var content = File.ReadAllText(TimestampFile, Encoding.UTF8);
            // Parses the round-trip "o" format written below, and AdjustToUniversal returns the
            // value as UTC.
            return DateTime.TryParseExact(content, "o", CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal, out lastRequest);
        }

        private void WriteLastRequestTime(DateTime lastRequest)
        {
            try
            {
                // Only an IOException is caught and logged. After a failed write, the next Start
                // sees the previous timestamp.
                File.WriteAllText(TimestampFile, lastRequest.ToString("o"));
            }
            catch (IOException ex)
            {
                Logger.Error("Failed to write LastRequestTime.", ex);

            }
        }

        /// <summary>
        /// Repeated calls do nothing once Started is set.
        /// </summary>
        public void Start()
        {
            if (Started)
            {
                return;
            }

            Started = true;
            var now = DateTime.UtcNow;
            var lastRequestTime = LastRequestDateTime;
            Logger.InfoFormat("Starting DateRangeRequest Strategy. Last Request was {0}.", lastRequestTime.ToString("o"));
            
            // Example: a last request on 10 Jan with now 15 Mar gives 10 Mar < 15 Mar, so the
            // cache is cleared. No hydration, delta or timer is started on this path.
            if (lastRequestTime.AddMonths(2) < now)
            {
                Cache.Clear(ClientID);
                return;
            }

            // The last request was on an earlier day within two months. Hydrate only the slice
            // that has entered the twelve-month window since then, then fetch a delta from the
            // stored time. The timer is created when hydration completes.
            if (lastRequestTime.Date < now.Date)
            {
                HydrateCalendarByDates(new List<KeyValuePair<CalendarRequestDate, CalendarRequestDate>>
                {
                    new KeyValuePair<CalendarRequestDate, CalendarRequestDate>(
                        new CalendarRequestDate(lastRequestTime.AddMonths(MaxOffset)),
                        new CalendarRequestDate(now.AddMonths(MaxOffset)))
                });

                // Do Delta
                GetDelta(this, lastRequestTime);
                return;
            }

            // Same-day restart: a delta from the stored time is enough before starting the timer.
            GetDelta(this);
            CreateTimer();
        }

        private void CreateTimer()
        {
            if (Timer == null)
            {
                // The timer calls GetDelta(object) with a null state.
                Timer = new Timer(GetDelta, null, TimeSpan.FromMinutes(5), TimeSpan.FromMinutes(DeltaTimerPeriod));
            }
        }

        public void CalendarItemUpdate(string content)
        {
            // Content is parsed into the cache only when it contains "X-UID:". A delta is
            // requested either way.
            if (content.Contains("X-UID:"))
            {
                Stream stream = new MemoryStream();
                var writer = new StreamWriter(stream);
                writer.Write(content);
                writer.Flush();
                stream.Seek(0, SeekOrigin.Begin);
                Cache.Update(ClientID, ExtractData(stream, Cache.GetSchema(ClientID)));
                // Closing the writer also closes the memory stream, so this comes after
                // Cache.Update has consumed it.
                writer.Close();
            }
            GetDelta(this);
        }

        public void CalendarItemUpdate(Stream calendarItem)
        {
            Cache.Update(ClientID, ExtractData(calendarItem, Cache.GetSchema(ClientID)));
            GetDelta(this);
        }

        /// <summary>
        /// Handled exactly like an update. Whether the parsed items count as updates or deletions
        /// is left to Cache.Update.
        /// </summary>
        public void CalendarItemDeleted(Stream calendarItem)
        {
            Cache.Update(ClientID, ExtractData(calendarItem, Cache.GetSchema(ClientID)));
            GetDelta(this);
        }

        private IEnumerable<KeyValuePair<Stream, Dictionary<string, string>>> ExtractData(Stream calendarData, ICalendarCacheSchema schema)
        {
            // The Select is deferred, so item streams and property maps are built only as
            // Cache.Update enumerates them.
            return StreamProcessor.Parse(calendarData).Select(item => new KeyValuePair<Stream, Dictionary<string, string>>(item.GetItemStream(), item.GetProperties(schema)));
        }

        private void HydrateCalendarByDates(List<KeyValuePair<CalendarRequestDate, CalendarRequestDate>> ranges)
        {
            // While this is true, GetDelta uses a one-minute lookback and does not overwrite the
            // stored timestamp.
            HydrateInProgress = true;
            // The event is captured locally so this task keeps watching its own event even if a
            // later call replaces the field.
            var hydrateCanceled = HydrateCanceled = new ManualResetEvent(false);
            Task.Factory.StartNew(() =>
            {
                // Set by each response callback, so ranges are requested strictly one after
                // another.
                AutoResetEvent gate = new AutoResetEvent(false);
                var iterationSucceed = false;
                // Range indices after which accumulated identifiers are announced. With
                // MonthOffsets these are offsets -1, 2 and 11. Start's single range has index 0,
                // so its identifiers are not announced here.
                var notifiesRanges = new List<int> {1, 4, 13};
                var identifiers = new List<string>();
                // Only the first successful response's LastModifiedUtc is kept, and it becomes the
                // stored timestamp at the end.
                DateTime lastModifiedDate = DateTime.MinValue;

                for (var i = 0; i < ranges.Count; i++)
                {
                    // Checked before every range, including retries, so a canceled hydration exits
                    // without writing the timestamp or creating the timer.
                    if (hydrateCanceled.WaitOne(0))
                    {
                        hydrateCanceled.Close();
                        Logger.Debug("Hydration Cancelled.");
                        return;
                    }

                    var range = ranges[i];
                    Logger.InfoFormat("Hydrating Calendar. From {0} to {1}.", range.Key.ToString(), range.Value.ToString());

                    var response = Provider.GetCalendarEventsByDate(new CalDavEventsByDateRequest
                        {
                            EndDate = range.Value, 
                            StartDate = range.Key,
                            ResourcePath = MapperUID,
                            ClientId = ClientID,
                        });
                    response.AddBoth(results =>
                    {
                        if (results.Data.StatusCode == HttpStatusCode.OK && !hydrateCanceled.WaitOne(0))
                        {
                            var schema = Cache.GetSchema(ClientID);
                            // Only identifiers under the "update" key are collected for change
                            // notification.
                            identifiers.AddRange(Cache.Update(ClientID, ExtractData(results.Data.ResponseStream, schema))["update"]);

                            if (lastModifiedDate == DateTime.MinValue)
                            { 
                                lastModifiedDate = results.Data.LastModifiedUtc;
                            }
                            
                            iterationSucceed = true;
                        }
                        else
                        {
                            Logger.WarnFormat("Hydrating Calendar. Status code {0}.", results.Data.StatusCode);
                            iterationSucceed = false;
                        }

                        gate.Set();
                        return results;
                    });

                    // Blocks with no timeout until the callback for this range has run.
                    gate.WaitOne();
                    
                    if (iterationSucceed)
                    {
                        if (notifiesRanges.Contains(i) && identifiers.Count > 0)
                        {
                            Cache.FireCacheChange(ClientID, identifiers);
                            identifiers.Clear();
                        }
                    }
                    else
                    {
                        // Decrementing offsets the loop's increment, so the same range is retried.
                        // The wait lasts ten seconds, or ends early on cancellation, which the
                        // next loop check then handles.
                        --i;
                        hydrateCanceled.WaitOne(10000);
                    }
                }

                // Cleared before the timestamp is written, so later deltas use the stored time
                // again.
                HydrateInProgress = false;
                LastRequestDateTime = lastModifiedDate;
                CreateTimer();
                hydrateCanceled.Close();
            }, TaskCreationOptions.LongRunning);
        }

        private void GetDelta(object state)
        {
            // While hydrating, or when no timestamp is stored, only the last minute of changes is
            // requested.
            var fromDate = HydrateInProgress ? DateTime.MinValue : LastRequestDateTime;
            GetDelta(state, fromDate == DateTime.MinValue ? DateTime.UtcNow.AddMinutes(-1) : fromDate);
        }

        /// <summary>
        /// Each request covers 60 days back to 365 days ahead of the current time, filtered by
        /// changes since from in "o" format.
        /// </summary>
        private void GetDelta(object state, DateTime from)
        {
            Logger.Info("Calendar Getting Delta.");
            var now = DateTime.UtcNow;

            Task.Factory.StartNew(() =>
                {
                    var response = Provider.GetCalendarEventsDelta(
                        new CalDavEventsDeltaRequest
                            {
                                EndDate = new CalendarRequestDate(now.AddDays(365d)),
                                StartDate = new CalendarRequestDate(now.AddDays(-60d)),
                                ResourcePath = MapperUID,
                                ClientId = ClientID,
                                LastModifiedDateTime = from.ToString("o"),
                            });
                    response.AddBoth(results =>
                        {
                            // A 403 response clears this client's cache. Nothing here rehydrates
                            // it.
                            if (results.Data.StatusCode == HttpStatusCode.Forbidden)
                            {
                                Logger.Warn("Calendar Getting Delta. Status code 403. Need to Rehydrate.");
                                Cache.Clear(ClientID);
                            }
                            else if (results.Data.StatusCode == HttpStatusCode.OK)
                            {
                                var schema = Cache.GetSchema(ClientID);
                                Logger.Info("Calendar Getting Delta. Updating Cache.");
                                var modifiedResults = Cache.Update(ClientID, ExtractData(results.Data.ResponseStream, schema));
                                if (modifiedResults["update"].Count > 0)
                                {
                                    Cache.FireCacheChange(ClientID, modifiedResults["update"]);
                                }

                                if (modifiedResults["delete"].Count > 0)
                                {
                                    Cache.FireItemsRemoved(ClientID, modifiedResults["delete"]);
                                }

                                // During hydration the timestamp is left alone, so hydration's own
                                // final write decides it.
                                if (!HydrateInProgress)
                                {
                                   LastRequestDateTime  = results.Data.LastModifiedUtc;
                                }
                            }
                            else
                            {
                                Logger.WarnFormat("Calendar Getting Delta. Status code {0}.", results.Data.StatusCode);
                            }

                            return results;
                        });
                },
                TaskCreationOptions.LongRunning);
        }
    }
}
