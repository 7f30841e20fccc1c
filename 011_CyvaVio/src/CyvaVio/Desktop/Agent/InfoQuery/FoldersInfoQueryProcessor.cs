namespace CyvaVio.Desktop.Agent.InfoQuery
{
    using System;
    using jabber.protocol.client;
    using MellaLor.Utilities;
    using MellaLor.Utilities.Jabber;
    using MellaLor.Utilities.Jabber.Handlers;
    using MellaLor.Utilities.Jabber.Messages;
    using MellaLor.Utilities.Logger;
    using MellaLor.Utilities.ElvoLix.Files;
    using MellaLor.Utilities.Services;
    using CyvaVio.Desktop.Agent.Providers;
    using CyvaVio.Desktop.Agent.ADC;

    /// <summary>
    /// Implementation for info queries requesting for a URN
    /// Analytics requirement:
    /// Implementation for info queries requesting for FolderMetaDataRequest,  Response is sent to FolderMetaDataResponse
    /// </summary>
    /// <seealso cref="CyvaVio.Desktop.Agent.InfoQuery.InfoQueryProcessor" />
    internal class FoldersInfoQueryProcessor : InfoQueryProcessor
    {
        internal FoldersInfoQueryProcessor(IQ infoQuery, ElvoLixChannel channel, CentralSignon centralSignon, UIDisplayHandler uiDisplayHandler)
            : base(infoQuery, channel, centralSignon, uiDisplayHandler)
        {
        }

        /// <summary>
        /// Processes a request to get metadata for the provided path.
        /// </summary>
        internal override void Process()
        {
            using (new LoggableTimer(Context.Current.Logger, null, false))
            {
                var request = Payload.Get<FolderMetaDataRequest>(this.InfoQuery);
                Agent.Logger.InfoFormat("Started GetFolder Process {0}", request);

               IADCResourceProvider provider;

               // When NoPathMappingNeeded is set, the provider is chosen by MatterURL instead of
               // Path. If no provider is found, no reply is sent from here.
               if (!TryGetProvider(request.NoPathMappingNeeded ? request.MatterURL : request.Path, out provider))
               {
                   return;
               }

               var response = new FolderInfoRequestProcessor();

               /* Defensive programming for trimming the backslash at the end of the path
                * because ADC doesn't work if it's in the request message. */
                request.Path = request.Path.TrimEnd('\\');
               var task = response.Process(request, provider);

               // The reply is sent from these callbacks, not from Process. Process returns before
               // the fetch completes, so the using timer covers only the setup work.
               task.AddCallback(result => SuccessCallback(result, request))
                   .AddErrorback(error => ErrorCallback(error, request));
            }
        }

        /// <summary>
        /// Callback which gets invoked to handle all errors for Folder Meta Data Request
        /// </summary>
        /// <param name="error">The error.</param>
        /// <returns></returns>
        private DeferredResult<FolderMetaDataResponse> ErrorCallback(DeferredError<FolderMetaDataResponse> error, FolderMetaDataRequest request)
        {
            // A DeferredError with no exception, or with no inner exception, gets a generic
            // message. Otherwise the inner exception is passed to the requester.
            var iq = this.GetErrorResponse("internal-server-error");

            //If no exception objects are present in the deferred response.
            if (error.Exception == null || error.Exception.InnerException == null)
            {
                var message = "internal-server-error";
                try
                {
                    // If the resource lookup or format fails, the plain "internal-server-error"
                    // text is kept, so this callback still replies.
                    message = string.Format(Context.ResourceManager.GetResourceTranslation(@"DAV.Agent.FoldersInfoQueryProcessor.ErrorCallback.Exception"), request.Path);
                }
                catch (Exception)
                {
                }
                Payload.Set(new ErrorInformation(ErrorInformation.ErrorTypes.INTERNAL_SERVER_ERROR, message), iq);
            }
            else
            {
                Payload.Set(new ErrorInformation(error.Exception.InnerException), iq);
            }

            // The error reply goes out before any reset, so the requester gets an answer even if
            // ResetConnection throws.
            this.RespondToQuery(iq);

            try
            {
                // If Exception is null, this line throws and the empty catch below swallows it. So
                // only a WebServiceCallException whose response asks for Retry triggers the reset.
                var exception = error.Exception.InnerException as WebServiceCallException;
                // ResetConnection on the possibility it's a transient connectivity failure.
                if (exception != null && exception.Response.ConnectivityFailure == ConnectivityFailure.Retry)
                {
                    Signon.ResetConnection();
                }
            }
            catch (Exception)
            {
                //no action;
            }

            // The error is returned unchanged so later errbacks in the chain still see it.
            return error;
        }

        /// <summary>
        /// Callback which gets invoked on a successful response to FoldersInfoQueryProcessor Process method
        /// </summary>
        /// <param name="result">The deferred result notification.</param>
        private DeferredResult<FolderMetaDataResponse> SuccessCallback(DeferredResult<FolderMetaDataResponse> result, FolderMetaDataRequest request)
        {
            using (new LoggableTimer(Context.Current.Logger, null, false))
            {
                try
                {
                    Agent.Logger.InfoFormat("FoldersInfoQueryProcessor: Got metadata content from ADC {0}", request);

                    var response = this.GetResponse();

                    Payload.Set(result.Data, response);

                    this.RespondToQuery(response);
                }
                catch (Exception e)
                {
                    // Failures while building or sending the reply are routed to ErrorCallback, so
                    // the requester gets an error instead of no reply. If RespondToQuery had
                    // already sent a reply, a second, error reply may follow.
                    ErrorCallback(new DeferredError<FolderMetaDataResponse>(e), request); // passing the deferred to error callback
                }
            }
            return result;
        }
    }
}
