using System;
using System.Xml;
using jabber.protocol.client;
using MellaLor.Utilities;
using MellaLor.Utilities.Jabber;
using MellaLor.Utilities.Jabber.Handlers;
using MellaLor.Utilities.Jabber.Messages;
using MellaLor.Utilities.Services;
using CyvaVio.Desktop.Agent.ADC;
using CyvaVio.Desktop.Agent.Providers;
using System.Linq;

namespace CyvaVio.Desktop.Agent.InfoQuery
{
    /// <summary>
    /// The base for handlers of one incoming IQ. Each subclass implements Process and must send its
    /// own reply through RespondToQuery.
    /// </summary>
    public abstract class InfoQueryProcessor
    {
        protected XmlElement InfoQueryBody { get; private set; }
        protected IQ InfoQuery { get; private set; }
        private ElvoLixChannel Channel { get; set; }
        protected CentralSignon Signon { get; private set; }
        protected UIDisplayHandler UIDisplay { get; private set; }

        /// <summary>
        /// Time going into process
        /// </summary>
        public DateTime StartTime { get; protected set; }

        /// <summary>
        /// Time out of process
        /// </summary>
        public DateTime EndTime { get; protected set; }

        /// <summary>
        /// Total time the process to completed
        /// </summary>
        public TimeSpan ProcessTime
        {
            get
            {
                // While EndTime is still unset, this measures up to now. That lets an in-progress
                // time be logged before the handler sets EndTime.
                var endTime = EndTime != default(DateTime) ? EndTime : DateTime.Now;
                return endTime.Subtract(StartTime);
            }
        }

        /// <summary>
        /// All requests must be KeyWorded. AppRequests are Forced through CentralSignon.Query and 
        /// and are only handled at the Desktop level. Broadcasts are GroupChat messages sent to every party,
        /// and iqs from agents are SilentRequests that are sent only to the desktop.
        /// </summary>
        internal InfoQueryProcessor(IQ infoQuery,
            ElvoLixChannel channel,
            CentralSignon centralSignon,
            UIDisplayHandler uiDisplayHandler)
        {
            // The parameter name given here is "notificationHandler", which is not what the
            // parameter is actually called.
            if (uiDisplayHandler == null) throw new ArgumentNullException("notificationHandler");
            if (infoQuery == null) throw new ArgumentNullException("infoQuery");
            if (channel == null) throw new ArgumentNullException("channel");
            if (centralSignon == null) throw new ArgumentNullException("centralSignon");

            Channel = channel;
            InfoQuery = infoQuery;
            // Null when the query's first child is not an element, for example text or whitespace.
            // Subclasses must handle that case.
            InfoQueryBody = infoQuery.Query.FirstChild as XmlElement;
            Signon = centralSignon;
            UIDisplay = uiDisplayHandler;

            StartTime = DateTime.Now;
        }

        /// <summary>
        /// Returns a preformatted Response IQ
        /// </summary>
        internal IQ GetResponse()
        {
            return InfoQuery.GetResponse(InfoQuery.OwnerDocument);
        }

        /// <summary>
        /// Returns an Error Response IQ
        /// </summary>
        /// <param name="errorMessage">Reason for the Response. From http://xmpp.org/rfcs/rfc3920.html#stanzas-error </param>
        internal IQ GetErrorResponse(string errorMessage)
        {
            return InfoQuery.GetErrorResponse(InfoQuery.OwnerDocument, errorMessage);
        }

        /// <summary>
        /// Sends a response back to the querying client
        /// </summary>
        internal void RespondToQuery(IQ response)
        {
            Channel.RespondToQuery(response);
        }

        /// <summary>
        /// Gets the provider that will handle a particular resource, used for getFolderStructure
        /// </summary>
        protected bool TryGetProvider(string resource, out IADCResourceProvider provider)
        {
            // The first registered provider that accepts the resource wins, so the order of
            // Signon.Providers decides which one is used when several match.
            provider = Signon.Providers.FirstOrDefault(prov => prov.WillProvideResource(resource));
            if (provider == null)
            {
                // When this fails, an error reply has already been sent to the client. Callers
                // should just return and must not respond again.
                IQ error = GetErrorResponse("internal-server-error");

                // Throw in some error handling.
                Payload.Set(new ErrorInformation(ErrorInformation.ErrorTypes.NoProvider, Context.ResourceManager.GetResourceTranslation("DAV.Agent.InfoQueryProcessor.TryGetProvider.Exception")), error);
                RespondToQuery(error);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Gets the provider that will handle a particular product family
        /// </summary>
        protected bool TryGetProductProvider(PaProductFamily productFamily, out IADCResourceProvider provider)
        {
            // Same first-match rule and self-reply on failure as TryGetProvider, but it chooses by
            // product family instead of resource.
            provider = Signon.Providers.FirstOrDefault(prov => prov.WillProvideProductResource(productFamily));
            if (provider == null)
            {
                IQ error = GetErrorResponse("internal-server-error");

                // Throw in some error handling.
                Payload.Set(new ErrorInformation(ErrorInformation.ErrorTypes.NoProvider, Context.ResourceManager.GetResourceTranslation("DAV.Agent.InfoQueryProcessor.TryGetProvider.Exception")), error);
                RespondToQuery(error);
                return false;
            }

            return true;
        }

        internal abstract void Process();

        /// <summary>
        /// Loggs a message inlcudign the total processing time
        /// </summary>
        protected void LogProcessingTime(string message)
        {
            // "G" prints the long general form, with days and seven-digit fractional seconds. For
            // example, 1.5 seconds shows as 0:00:00:01.5000000.
            Context.Current.Logger.DebugFormat("InforQuery Processing Time:{0}\n{1}", ProcessTime.ToString("G"), message);
        }
    }
}
