/*
 * Keeps a client's calendar cache filled by polling the server for the whole calendar instead of
 * applying single-item changes. Configure supplies the cache, provider, IDs and directory, and it
 * must run before Start, because Start clears the client's cache and begins an eight-minute timer
 * that fetches right away. Every item update or delete notice, whatever its content, triggers the
 * same full fetch. Each fetch sends the response text into the cache as one stream. The cache then
 * reports which items were updated or deleted, and the matching change events are raised for the
 * client.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Threading;
using System.Collections.Generic;


using MellaLor.Utilities;
using MellaLor.Utilities.ElvoLix.Calendar;

namespace CyvaVio.Desktop.Agent.ADC.Calendars
{
    public class LegacyCalendarRequestStrategy : ICalendarCacheStrategy, IDisposable
    {
        private ICalendarItemCache Cache { get; set; }
        private ICalendarStreamProcessor StreamProcessor { get; set; }
        private IADCResourceProvider Provider { get; set; }
        private string MappingUID { get; set; }
        private string ClientID { get; set; }
        private string CacheRootDirectory { get; set; }
        private Timer Timer { get; set; }
        /// <summary>
        /// Polling interval in minutes. Start turns it into 8 * 60 * 1000 = 480000 milliseconds.
        /// </summary>
        private const uint DeltaTimerPeriod = 8;

        public void Configure(ICalendarItemCache cache, ICalendarStreamProcessor streamProcessor, IADCResourceProvider provider, string clientID,
            string mappingUID, string cacheRootDirectory)
        {
            Cache = cache;
            StreamProcessor = streamProcessor;
            Provider = provider;
            MappingUID = mappingUID;
            ClientID = clientID;
            CacheRootDirectory = cacheRootDirectory;
        }

        /// <summary>
        /// Deliberately empty: the cache is cleared in Start instead.
        /// </summary>
        public void Clear()
        {
        }

        /// <summary>
        /// The changed item is ignored and the whole calendar is fetched again.
        /// </summary>
        public void CalendarItemUpdate(Stream calendarItem)
        {
            RetrieveCalendarData(null);
        }

        public void CalendarItemUpdate(string content)
        {
            RetrieveCalendarData(null);
        }

        public void CalendarItemDeleted(Stream calendarItem)
        {
            RetrieveCalendarData(null);
        }

        public void Start()
        {
            // Stops any earlier timer first, so calling Start twice does not leave two polling
            // loops running.
            Dispose();
            Cache.Clear(ClientID);
            // A due time of 0 makes the first fetch happen at once on a thread-pool thread, then
            // every period.
            Timer = new Timer(RetrieveCalendarData, null, 0u, DeltaTimerPeriod * 60 * 1000);
        }

        /// <summary>
        /// Only stops the timer. The cache and provider are not owned here and stay untouched.
        /// </summary>
        public void Dispose() 
        {
            if (Timer != null)
            {
                Timer.Dispose();
                Timer = null;
            }
        }

        /// <summary>
        /// Timer callback and direct refresh. The state argument is unused. The request asks for
        /// the calendar of MappingUID, tagged with ClientID, and completes asynchronously through
        /// the deferred callbacks.
        /// </summary>
        private void RetrieveCalendarData(object state)
        {
            var request = new CalDavGetRequest(MappingUID, false, null)
            {
                ClientId = ClientID	
            };
            var response = Provider.GetCalendarItems(request);
            response.AddCallback(success =>
            {
                // The response string is re-encoded into a stream because Cache.Update accepts
                // streams with per-stream header dictionaries.
                var stream = new MemoryStream();
                var writer = new StreamWriter(stream);
                writer.Write(success.Data.ResponseString);
                writer.Flush();
                // Rewinds after writing so the cache reads from the start.
                stream.Seek(0, SeekOrigin.Begin);

                // The whole calendar goes in as a single entry with a fixed X-UID header. The
                // result dictionary is read by its "update" and "delete" keys.
                var results = Cache.Update(ClientID, new List<KeyValuePair<Stream, Dictionary<string, string>>>(){
                    new KeyValuePair<Stream,Dictionary<string, string>>(stream, new Dictionary<string, string>(){{"X-UID", "1"}})});

                if(results["update"].Count > 0)
                {
                    Cache.FireCacheChange(ClientID, results["update"]);
                }

                if(results["delete"].Count > 0)
                {
                    Cache.FireItemsRemoved(ClientID, results["delete"]);
                }                
                // Disposing the writer also closes the memory stream, so this must stay after
                // Cache.Update has read it.
                writer.Dispose();

                return success;
           }, 
           failure => 
           {
               // Failures are passed on unchanged. The cache is left as it was until the next
               // timer tick.
               return failure;
           });            
        }

    }
}
