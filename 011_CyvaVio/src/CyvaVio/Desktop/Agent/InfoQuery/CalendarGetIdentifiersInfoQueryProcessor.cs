/*
 * Answers a query for the item identifiers held in the shared calendar cache for a client. The
 * reply is built synchronously from the cache, with no server request and no error handling here,
 * so an exception from the cache or the payload leaves Process without sending a reply.
 */
using System.Diagnostics.CodeAnalysis;

using CyvaVio.Desktop.Agent.Providers;

using MellaLor.Utilities.Helpers;
using MellaLor.Utilities.Jabber;
using MellaLor.Utilities.Jabber.Handlers;
using MellaLor.Utilities.Jabber.Messages;
using MellaLor.Utilities.ElvoLix.Calendar;

using jabber.protocol.client;

namespace CyvaVio.Desktop.Agent.InfoQuery
{
    public class CalendarGetIdentifiersInfoQueryProcessor : InfoQueryProcessor
    {
        [ExcludeFromCodeCoverage]
        public CalendarGetIdentifiersInfoQueryProcessor(IQ iq, ElvoLixChannel channel, CentralSignon centralSignon, UIDisplayHandler uiDisplayHandler) 
            : base(iq, channel, centralSignon, uiDisplayHandler)
        {
        }

        [ExcludeFromCodeCoverage]
        internal override void Process()
        {
            var request = Payload.Get<CalDavGetIdsRequest>(InfoQuery);

            var response = Signon.CalendarCache.GetItemIdentifiers(request.ClientId);
            var retIq = GetResponse();
            Payload.Set(new CalDavGetIdsResponse(response), retIq);
            RespondToQuery(retIq);

            LogProcessingTime(@"Completed Calendar Get Identifiers Request");
        }
    }
}
