/*
 * Answers a file download query from a Jabber info query. It reads a FileDownloadRequest from the
 * payload and gives it to the one provider that claims the source path. It then replies from the
 * provider's deferred: on success it sends the provider's FileDownloadResponse, and on failure it
 * sends an ErrorInformation whose type comes from the inner exception. After a failed reply, a
 * connectivity failure marked Retry also resets the signon connection. DownloadRequest is kept in
 * a property because both callbacks use its Destination in their messages.
 */
using System;
using System.Net;
using System.Linq;

using CyvaVio.Desktop.Agent.InfoQuery;
using CyvaVio.Desktop.Agent.ADC;
using CyvaVio.Desktop.Agent.Providers;

using MellaLor.Utilities;
using MellaLor.Utilities.Jabber;
using MellaLor.Utilities.Jabber.Handlers;
using MellaLor.Utilities.Jabber.Messages;
using MellaLor.Utilities.ElvoLix.Files;
using MellaLor.Utilities.Services;


namespace CyvaVio.Desktop.Agent.ADC.Files
{
    internal class FileDownloadInfoQueryProcessor : InfoQueryProcessor
    {
        private FileDownloadRequest DownloadRequest { get; set; }

        internal FileDownloadInfoQueryProcessor(jabber.protocol.client.IQ infoQuery, ElvoLixChannel channel,
                                              CentralSignon centralSignon, UIDisplayHandler uiDisplayHandler)
            : base(infoQuery, channel, centralSignon, uiDisplayHandler)
        { }

        internal override void Process()
        {
            StartTime = DateTime.Now;

            DownloadRequest = Payload.Get<FileDownloadRequest>(InfoQuery);

            Context.Current.Logger.InfoFormat("GetFileFromServer: WebPath: {0} LocalPath: {1}", DownloadRequest.Source, DownloadRequest.Destination);

            // SingleOrDefault throws InvalidOperationException when more than one provider claims
            // the source path.
            var provider = Signon.Providers.SingleOrDefault(prov => prov.WillProvideResource(DownloadRequest.Source));
            // When no provider claims the path, processing ends here and no reply is sent.
            if (provider == null) return;

            var deferred = provider.DownloadFile(DownloadRequest);
            deferred.AddCallback(FileDownloadSuccess, FileDownloadFailure);
        }


        /// <summary>
        /// If building or sending the reply throws, the exception goes to FileDownloadFailure so
        /// the query still gets an error reply. The result is returned unchanged to the deferred
        /// chain.
        /// </summary>
        private DeferredResult<FileDownloadResponse> FileDownloadSuccess(DeferredResult<FileDownloadResponse> success)
        {
            try
            {
                var response = GetResponse();

                Payload.Set(success.Data, response);

                RespondToQuery(response);

                LogProcessingTime(String.Format("Completed Downloading File: {0}", DownloadRequest.Destination));
            }
            catch (Exception exception)
            {
                FileDownloadFailure(new DeferredError<FileDownloadResponse>(exception));
            }

            return success;
        }
        private DeferredError<FileDownloadResponse> FileDownloadFailure(DeferredError<FileDownloadResponse> failure)
        {
            var errorMessage = String.Format(Context.ResourceManager.GetResourceTranslation("DAV.Agent.FileDownloadInfoQueryProcessor.FileDownloadFailure.Exception"), DownloadRequest.Destination, failure.Exception.Message);

            var response = GetErrorResponse("internal-server-error");
            var errorType = ErrorInformation.ErrorTypes.Unknown;

            // A ServiceRequestException's numeric code is cast straight to ErrorTypes. A
            // WebServiceCallException changes the type only for 404, which becomes NotFound.
            // Anything else, for example a 500 response, stays Unknown.
            if (failure.Exception != null && failure.Exception.InnerException is MellaLor.Utilities.Services.ServiceRequestException)
            {
                errorType = (ErrorInformation.ErrorTypes)(failure.Exception.InnerException as ServiceRequestException).Code;
            }
            else if (failure.Exception != null && failure.Exception.InnerException is WebServiceCallException)
            {
                WebServiceCallException exception = failure.Exception.InnerException as WebServiceCallException;

                if (exception.Response.StatusCode == HttpStatusCode.NotFound)
                {
                    errorType = ErrorInformation.ErrorTypes.NotFound;
                }
            }

            Payload.Set(new ErrorInformation(errorType, errorMessage), response);

            RespondToQuery(response);

            // The reply has already been sent at this point. Errors from logging or from resetting
            // the connection are swallowed so they cannot cause a second reply.
            try
            {
                LogProcessingTime(String.Format("Completed Downloading File: {0}", DownloadRequest.Destination));

                var webServiceCallResponse = failure.Exception.InnerException as WebServiceCallException;
                // Only a connectivity failure marked Retry resets the signon connection. Other
                // failures leave it alone.
                if (webServiceCallResponse != null && webServiceCallResponse.Response.ConnectivityFailure == ConnectivityFailure.Retry)
                {
                    Signon.ResetConnection();
                }
            }
            catch (Exception)
            {
            }

            return failure;
        }
    }
}
