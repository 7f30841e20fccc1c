/*
 * Answers a resource mapping info query with the collection information of the signed-on
 * providers. Process reads the ResourceMappingRequest from the query, starts an asynchronous
 * lookup by request type, and attaches one callback for success and one for failure. Whichever
 * callback runs sends the reply. A success sends the mappers in a result response. A failure, or
 * any exception while building that response, sends an internal-server-error response instead.
 */
namespace CyvaVio.Desktop.Agent.ADC.Collections
{
    using System;
    using CyvaVio.Desktop.Agent.InfoQuery;
    using CyvaVio.Desktop.Agent.Providers;

    using jabber.protocol.client;

    using MellaLor.Utilities;
    using MellaLor.Utilities.ElvoLix.ResourceMapping;
    using static MellaLor.JabberAgentService.ADC.ADCProductConnection;
    using MellaLor.Utilities.Jabber;
    using MellaLor.Utilities.Jabber.Handlers;
    using MellaLor.Utilities.Jabber.Messages;
    using MellaLor.Utilities.Services;

    internal class CollectionsInfoQueryProcessor : InfoQueryProcessor
    {
        internal CollectionsInfoQueryProcessor(IQ infoQuery, ElvoLixChannel channel, CentralSignon centralSignon, UIDisplayHandler uiDisplayHandler)
            : base(infoQuery, channel, centralSignon, uiDisplayHandler)
        {
        }

        internal override void Process()
        {
            var request = Payload.Get<ResourceMappingRequest>(this.InfoQuery);
            var deferred = CollectionInfoRetriever.RetrieveCollectionInfo(Signon.Providers, request.Type);

            deferred.AddCallback(this.SuccessCallback, this.ErrorCallback);
        }

        private DeferredResult<System.Collections.Generic.IEnumerable<ResourceMapper>> ErrorCallback(DeferredError<System.Collections.Generic.IEnumerable<ResourceMapper>> error)
        {
            var response = GetErrorResponse("internal-server-error");
            Payload.Set(new ErrorInformation(ErrorInformation.ErrorTypes.Unknown, ""), response);
            RespondToQuery(response);
            // Returns the error it received, unchanged.
            return error;
        }

        private DeferredResult<System.Collections.Generic.IEnumerable<ResourceMapper>> SuccessCallback(DeferredResult<System.Collections.Generic.IEnumerable<ResourceMapper>> result)
        {
            try
            {
                var response = GetResponse();
                // Copies result.Data into a new list for the payload. A null Data throws here, and
                // the catch below turns it into the error response.
                Payload.Set(new ResourceMappingResponse { Mappers = new System.Collections.Generic.List<ResourceMapper>(result.Data) }, response);
                RespondToQuery(response);
            }
            catch (Exception e)
            {
                this.ErrorCallback(new DeferredError<System.Collections.Generic.IEnumerable<ResourceMapper>>(e));
            }
            return result;
        }
    }
}
