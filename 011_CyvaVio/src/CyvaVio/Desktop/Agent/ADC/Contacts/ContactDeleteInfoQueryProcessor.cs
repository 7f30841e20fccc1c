using System;
using jabber.protocol.client;
using MellaLor.Utilities;
using MellaLor.Utilities.Jabber;
using MellaLor.Utilities.Jabber.Handlers;
using MellaLor.Utilities.ElvoLix.Contacts;
using System.Diagnostics.CodeAnalysis;
using System.Linq;

namespace CyvaVio.Desktop.Agent.ADC.Contacts
{
    /// <summary>
    /// Implements delete Contact
    /// </summary>
    internal class ContactDeleteInfoQueryProcessor : InfoQuery.MultiRequestInfoQueryProcessor<string, ContactDeleteResponse>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ContactDeleteInfoQueryProcessor" /> class.
        /// </summary>
        /// <param name="infoQuery">The info query.</param>
        /// <param name="channel">The channel.</param>
        /// <param name="centralSignon">The central signon.</param>
        /// <param name="uiDisplayHandler">The UI display handler.</param>
        internal ContactDeleteInfoQueryProcessor(IQ infoQuery, ElvoLixChannel channel, Providers.CentralSignon centralSignon,
            UIDisplayHandler uiDisplayHandler)
            : base(infoQuery, channel, centralSignon, uiDisplayHandler)
        {
        }

        /// <summary>
        /// Processes the request.
        /// </summary>
        /// <param name="request">The request.</param>
        /// <returns></returns>
        protected override Deferred<bool> ProcessRequest(string request)
        {
            // Each path in the delete request is resolved to its own provider, so one request may
            // touch several providers.
            var provider = Signon.Providers.SingleOrDefault(
                                   prov => prov.WillProvideResource(request));
            // Throwing here lets the multi-request base class count this path as failed rather
            // than silently skipping it.
            if (provider == null) throw new Exception(Context.ResourceManager.GetResourceTranslation("DAV.Agent.ContactDeleteInfoQueryProcessor.ProcessRequest.Exception"));
            return provider.DeleteContact(request);
        }

        /// <summary>
        /// Requests the successful.
        /// </summary>
        /// <param name="request">The request.</param>
        protected override void RequestSuccessful(string request)
        {
        }

        /// <summary>
        /// Requests the failed.
        /// </summary>
        /// <param name="request">The request.</param>
        protected override void RequestFailed(string request)
        {
        }

        /// <summary>
        /// Gets the payload.
        /// </summary>
        /// <returns></returns>
        protected override MellaLor.Utilities.ElvoLix.MultiStepRequest<string> GetPayload()
        {
            // The delete request supplies the list of contact paths the base class iterates over.
            return MellaLor.Utilities.Jabber.Messages.Payload.Get<ContactDeleteRequest>(InfoQuery);
        }
    }
}
