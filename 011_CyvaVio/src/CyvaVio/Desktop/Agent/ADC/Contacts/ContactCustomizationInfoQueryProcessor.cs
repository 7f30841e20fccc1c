/*
 * Answers a contacts customization info query by asking the resource provider for the request's
 * path to load that path's customizations. Process picks the provider by the request path and
 * registers Success and Failure on the returned deferred. Both handlers reply with a normal result
 * response. Success carries the provider's data, while Failure carries a
 * ContactsCustomizationResponse built from a translated error message.
 */
namespace CyvaVio.Desktop.Agent.ADC.Contacts
{
    using System;

    using CyvaVio.Desktop.Agent.InfoQuery;
    using CyvaVio.Desktop.Agent.Providers;

    using jabber.protocol.client;

    using MellaLor.Utilities;
    using MellaLor.Utilities.ElvoLix.Contacts;
    using static MellaLor.JabberAgentService.ADC.ADCProductConnection;
    using MellaLor.Utilities.Jabber;
    using MellaLor.Utilities.Jabber.Handlers;
    using MellaLor.Utilities.Jabber.Messages;

    public class ContactCustomizationInfoQueryProcessor : InfoQueryProcessor
    {
        public ContactCustomizationInfoQueryProcessor(IQ iq, ElvoLixChannel channel, CentralSignon centralSignon, UIDisplayHandler uiDisplayHandler)
            : base(iq, channel, centralSignon, uiDisplayHandler)
        {}

        internal override void Process()
        {
            var req = Payload.Get<ContactsCustomizationRequest>(this.InfoQuery);

            // Appends a customizations segment: a path of contacts\team becomes
            // contacts\team\customizations. The provider lookup below still uses the unmodified
            // request path.
            var path = string.Format("{0}\\customizations", req.Path);

            IADCResourceProvider provider;

            if (!TryGetProvider(req.Path, out provider))
            {
                // Without a provider, Process throws instead of sending any reply.
                throw new Exception("No provider found for path: " + req.Path);
            }

            var deferred = provider.GetContactsCustomization(path);
            deferred.AddCallback(Success, null);
            deferred.AddErrorback(Failure);
        }

        private DeferredResult<ContactsCustomizationResponse> Success(DeferredResult<ContactsCustomizationResponse> result)
        {
            try
            {
                // An error result that reaches the success handler is turned into an exception, so
                // the catch routes it through Failure.
                if(result.IsError)
                {
                    throw new Exception(MellaLor.Utilities.Context.ResourceManager.GetResourceTranslation("DAV.Agent.ContactCusomizationInfoQueryProcessor.Success.Exception"));
                }

                var response = GetResponse();
                Payload.Set(result.Data, response);
                RespondToQuery(response);
                return result;
            }
            catch (Exception e)
            {
                return Failure(new DeferredError<ContactsCustomizationResponse>(e));
            }
        }

        private DeferredError<ContactsCustomizationResponse> Failure(DeferredError<ContactsCustomizationResponse> failure)
        {
            // Starts from the unformatted translation so a message exists even if formatting below
            // fails, for example when failure.Exception is null or the text's placeholders don't
            // match.
            var message = MellaLor.Utilities.Context.ResourceManager.GetResourceTranslation("DAV.Agent.ContactCusomizationInfoQueryProcessor.Failure.Exception");
            GetErrorResponse("internal-server-error");
            try
            {
                message = string.Format(MellaLor.Utilities.Context.ResourceManager.GetResourceTranslation("DAV.Agent.ContactCusomizationInfoQueryProcessor.Failure.Exception"), failure.Exception.Message);
            }
            catch (Exception)
            {
                // should never get here, but better just to make sure
            }

            var response = new ContactsCustomizationResponse(message);

            var responseIq = GetResponse();
            Payload.Set(response, responseIq);
            RespondToQuery(responseIq);
            return failure;
        }
    }
}
