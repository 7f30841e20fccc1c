/*
 * Answers an upload-validation info query: it reads the request, picks the one provider that
 * claims the destination path, and runs an asynchronous validation whose outcome becomes the
 * query's reply. Process stores the request and provider in fields so that the success and error
 * callbacks, which run later, can read the file paths from them. Each path ends by replying to the
 * query with either the validation response or an error, and failures may also post a progress
 * message to the UI.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

using jabber.protocol.client;

using MellaLor.Utilities;
using MellaLor.Utilities.Jabber;
using MellaLor.Utilities.Jabber.Handlers;
using MellaLor.Utilities.Jabber.Messages;
using MellaLor.Utilities.ElvoLix.Files;
using MellaLor.Utilities.Services;

using CyvaVio.Desktop.Agent.InfoQuery;
using CyvaVio.Desktop.Agent.Providers;

namespace CyvaVio.Desktop.Agent.ADC.Files
{
    internal class ValidateUploadIQ : InfoQueryProcessor
    {
        private IADCResourceProvider _provider;
        private UploadValidationRequest _request;

        #region Constructor

        internal ValidateUploadIQ(IQ infoQuery, ElvoLixChannel channel, CentralSignon centralSignon, UIDisplayHandler uiDisplayHandler) : base(infoQuery, channel, centralSignon, uiDisplayHandler)
        {
        }

        #endregion

        internal override void Process()
        {
            _request = InfoQuery.Get<UploadValidationRequest>();

            // SingleOrDefault gives null when no provider claims the path and throws when more
            // than one does, so exactly one matching provider is needed to proceed.
            _provider = Signon.Providers.SingleOrDefault(prov => prov.WillProvideResource(_request.DestinationFilePath));

            // Without a provider the query is answered at once with a NoProvider validation error,
            // and no validation runs.
            if (_provider == null)
            {
                Context.Current.Logger.ErrorFormat("No provider found for resource: {0}", _request.DestinationFilePath);
                var response = GetErrorResponse("internal-server-error");
                response.Set(new ErrorInformation(ErrorInformation.ErrorTypes.ADCValidationFailed, "NoProvider"));
                RespondToQuery(response);
                return;
            }

            ValidateUploadProcessor processor = new ValidateUploadProcessor(_request, _provider);
            Deferred<ValidationResult> validateOperation = processor.Process();
            // The reply is sent from these callbacks once the deferred validation finishes, not
            // from Process itself.
            validateOperation.AddCallback(SuccessCallback, ErrorCallback);
        }

        /// <summary>
        /// Builds the error reply from the failure. A WebServiceCallException inner exception
        /// supplies the message in place of the translated prefix plus exception text, and a Retry
        /// connectivity failure also resets the signon connection before replying. Returns the
        /// failure unchanged so the deferred stays failed.
        /// </summary>
        private DeferredResult<ValidationResult> ErrorCallback(DeferredError<ValidationResult> failure)
        {
            try
            {
                string errorMessage = Context.ResourceManager.GetResourceTranslation("DAV.Agent.ValidiateFileIQ.ErrorCallback.Exception") + failure.Exception.Message;
                WebServiceCallException nonConnectivityError = failure.Exception.InnerException as WebServiceCallException;
                if(nonConnectivityError != null)
                {
                    errorMessage = nonConnectivityError.Message;
                    if( nonConnectivityError.Response.ConnectivityFailure == ConnectivityFailure.Retry )
                    {
                        Signon.ResetConnection();
                    }
                }
                Context.Current.Logger.Error(errorMessage);
                var catchError = GetErrorResponse("internal-server-error");
                catchError.Set(new ErrorInformation(ErrorInformation.ErrorTypes.Unhandled, errorMessage));
                RespondToQuery(catchError);
                // The UI notice runs on a separate task so the reply is not held up; it names the
                // source file and uses a fresh GUID in D format as its id.
                Task.Factory.StartNew(() => UIDisplay.SendProgressInfo(ProgressInformation.ProgressType.MessageWithProgress, Path.GetFileName(_request.SourceFilePath), Guid.NewGuid().ToString("D"), failure.Exception.Message));
            }
            catch (Exception)
            {
                // If anything above throws, a generic PAClientException reply is sent so the query
                // still gets an answer.
                var catchError = GetErrorResponse("internal-server-error");
                catchError.Set(new ErrorInformation(ErrorInformation.ErrorTypes.PAClientException, "internal-server-error"));
                RespondToQuery(catchError);
            }
            return failure;
        }

        private DeferredResult<ValidationResult> SuccessCallback(DeferredResult<ValidationResult> result)
        {
            try
            {
                // AlertUI lets a validation that completed with a failure be shown to the user,
                // named by the destination file, while the normal response is still returned.
                if (result.Data.AlertUI)
                {
                    Task.Factory.StartNew(() => UIDisplay.SendProgressInfo(ProgressInformation.ProgressType.MessageWithProgress, Path.GetFileName(_request.DestinationFilePath), Guid.NewGuid().ToString("D"), result.Data.Response.ValidateFailure.Message));
                }

                // The response is built against the request's own document and carries the
                // provider's validation response as its payload.
                IQ response = InfoQuery.GetResponse(InfoQuery.OwnerDocument);
                response.Set(result.Data.Response);
                RespondToQuery(response);
            }
            catch (Exception e)
            {
                // Any exception here is wrapped as a failure and sent through the same error reply
                // path.
                ErrorCallback(new DeferredError<ValidationResult>(e));
            }
            return result;
        }
    }
}
