/*
 * Answers a provider-metadata query synchronously. It looks up the provider for the request's
 * product family and puts that provider's CalDAV metadata into a response. It then sends that
 * response as the reply. An exception from the lookup, from the metadata call or from sending
 * becomes an internal-server-error reply that carries the exception message, which is also logged.
 * Nothing here goes through deferred callbacks.
 */
using System;
using jabber.protocol.client;
using MellaLor.Utilities;
using MellaLor.Utilities.Jabber;
using MellaLor.Utilities.Jabber.Handlers;
using MellaLor.Utilities.Jabber.Messages;
using MellaLor.Utilities.ElvoLix.Resources;
using MellaLor.Utilities.Services;
using MellaLor.Utilities.UI;
using CyvaVio.Desktop.Agent.ADC;
using CyvaVio.Desktop.Agent.Providers;

namespace CyvaVio.Desktop.Agent.InfoQuery
{
    internal class ProviderMetadataInfoQueryProcessor : InfoQueryProcessor
    {
        #region Constructor
        internal ProviderMetadataInfoQueryProcessor(IQ infoQuery, ElvoLixChannel channel, CentralSignon centralSignon, UIDisplayHandler uiDisplayHandler) 
            : base(infoQuery, channel, centralSignon, uiDisplayHandler)
        {

        }
        #endregion Constructor

        #region Process
        internal override void Process()
        {
            try
            {
                var request = Payload.Get<ProviderMetadataRequest>(InfoQuery);
                IADCResourceProvider provider;
                // TryGetProductProvider has already answered with NoProvider when it fails.
                if (!TryGetProductProvider(request.ProductFamily, out provider))
                {
                    Context.Current.Logger.Error(UserMessages.CannotRetrieveProduct);
                    return;
                }

                // The metadata is fetched while the response is built, so a throwing provider
                // reaches the catch below before anything is sent.
                var response = new ProviderMetadataResponse(true)
                {
                    ProviderMetadata = provider.GetCalDavProviderMetadata()
                };

                Success(response);
            }
            catch(Exception e)
            {
                Failure(e.Message);
            }
        }

        private void Success(ProviderMetadataResponse result)
        {
            try
            {
                IQ iq = GetResponse();
                Payload.Set(result, iq);
                RespondToQuery(iq);
            }
            catch (Exception e)
            {
                // A failure to build or send the success reply is turned into an error reply.
                Failure(e.Message);
            }
        }

        /// <summary>
        /// Failure has no guard of its own, so an exception inside it propagates out of Success or
        /// Process.
        /// </summary>
        private void Failure(string message)
        {
            IQ iq = GetErrorResponse("internal-server-error");
            Payload.Set(new ErrorInformation(ErrorInformation.ErrorTypes.NotSet, message), iq);
            RespondToQuery(iq);

            Context.Current.Logger.Error(message);
        }
        #endregion Process
    }
}
