namespace CyvaVio.Desktop.Agent.InfoQuery
{
    using System;
    using System.Linq;
    using jabber.protocol.client;
    using MellaLor.Utilities;
    using MellaLor.Utilities.Jabber;
    using MellaLor.Utilities.Jabber.Handlers;
    using MellaLor.Utilities.Jabber.Messages;
    using MellaLor.Utilities.ElvoLix.Files;
    using MellaLor.Utilities.Services;
    using CyvaVio.Desktop.Agent.Providers;
    using CyvaVio.Desktop.Agent.ADC;

    /// <summary>
    /// Implementation for info queries requesting for a URN
    /// </summary>
    /// <seealso cref="CyvaVio.Desktop.Agent.InfoQuery.InfoQueryProcessor" />
    internal class FolderStructureInfoQueryProcessor : InfoQueryProcessor
    {
        internal FolderStructureInfoQueryProcessor(IQ infoQuery, ElvoLixChannel channel, CentralSignon centralSignon, UIDisplayHandler uiDisplayHandler) : base(infoQuery, channel, centralSignon, uiDisplayHandler)
        {
        }

        /// <summary>
        /// Processes a request to get metadata for the provided path.
        /// </summary>
        internal override void Process()
        {
            var request = Payload.Get<FolderTreeRequest>(this.InfoQuery);
            Agent.Logger.InfoFormat("Started GetFolderStructure Process {0}", request);

            // SingleOrDefault throws if more than one provider claims the path. Unlike the
            // metadata processor, this lookup uses only Path, and the path is not trimmed of a
            // trailing backslash.
            var provider = Signon.Providers.SingleOrDefault(prov => prov.WillProvideResource(request.Path));
            if (provider == null)
            {
                // When no provider matches, this throws from Process rather than sending an error
                // reply. The message uses the contact-delete resource key.
                throw new Exception(Context.ResourceManager.GetResourceTranslation(@"DAV.Agent.ContactDeleteInfoQueryProcessor.ProcessRequest.Exception"));
            }

            var response = provider.GetFolderStructure(request);

            // The reply is sent only from these callbacks.
            response.AddCallback(success => SuccessCallback(success, request))
                .AddErrorback(ErrorCallback);
        }

        /// <summary>
        /// Callback which gets invoked to handle all errors for Folder Tree Structure Request
        /// </summary>
        /// <param name="error">The error.</param>
        /// <returns></returns>
        private DeferredResult<ResourceTree> ErrorCallback(DeferredError<ResourceTree> error)
        {
            var iq = this.GetErrorResponse("internal-server-error");

            //If no exception objects are present in the deferred response.
            if (error.Exception == null || error.Exception.InnerException == null)
            {
                Payload.Set(
                    new ErrorInformation(
                        ErrorInformation.ErrorTypes.INTERNAL_SERVER_ERROR,
                        "internal-server-error"),
                    iq);
            }
            else
            {
                Payload.Set(
                    new ErrorInformation(error.Exception.InnerException), iq);
            }

            this.RespondToQuery(iq);

            return error;
        }

        /// <summary>
        /// Callback which gets invoked on a successful response to Folder Tree Structure Request
        /// </summary>
        /// <param name="result">The result.</param>
        /// <param name="request">The request.</param>
        /// <returns></returns>
        private DeferredResult<ResourceTree> SuccessCallback(DeferredResult<ResourceTree> result, FolderTreeRequest request)
        {
            try
            {
                var response = this.GetResponse();
                Payload.Set(result.Data, response);
                this.RespondToQuery(response);

                // The completion line is logged only after RespondToQuery returns without
                // throwing.
                Agent.Logger.InfoFormat("GetFolder Process complete {0}", request);
            }
            catch (Exception e)
            {
                // A failure while replying is turned into an error reply. If the success reply had
                // already gone out, the requester may receive both.
                ErrorCallback(new DeferredError<ResourceTree>(e)); // passing the deferred to error callback
            }

            return result;
        }
    }
}
