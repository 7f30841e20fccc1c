/*
 * Answers a supported-file-types info query by asking every provider that claims the requested
 * resource path for its file types and merging the answers into one reply. Process starts one
 * deferred request per matching provider and gathers them in a deferred list. The success callback
 * runs once with all their results, while the failure callback builds an error reply. Both
 * callbacks log processing time after replying, and a Retry connectivity failure resets the signon
 * connection.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using jabber.protocol.client;

using CyvaVio.Desktop.Agent.ADC;
using CyvaVio.Desktop.Agent.Providers;

using MellaLor.Utilities;
using MellaLor.Utilities.Jabber;
using MellaLor.Utilities.Jabber.Handlers;
using MellaLor.Utilities.Jabber.Messages;
using MellaLor.Utilities.ElvoLix.Calendar;
using MellaLor.Utilities.Services;

namespace CyvaVio.Desktop.Agent.InfoQuery
{
    public class FileTypesInfoQueryProcessor : InfoQueryProcessor
    {
        public FileTypesInfoQueryProcessor(IQ iq, ElvoLixChannel channel, CentralSignon centralSignon, UIDisplayHandler uiDisplayHandler) : base(iq, channel, centralSignon, uiDisplayHandler)
        {
        }

        internal override void Process()
        {
            DeferredList<FileTypesResponse> retval = new DeferredList<FileTypesResponse>();
            FileTypesRequest request = InfoQuery.Get<FileTypesRequest>();

            // Unlike upload validation, any number of providers may match here; each match adds
            // its own pending request, so two matching providers give two entries in the list.
            Signon.Providers.ToList().ForEach(provider =>
                                                  {
                                                      if (provider.WillProvideResource(request.ResourcePath))
                                                      {
                                                          retval.Add(provider.GetFileTypes(request));
                                                      }
                                                  });
            // The reply is sent only from these callbacks, after the list of provider requests
            // resolves.
            retval.AddCallback(SuccessCallback, FailCallBack);
        }
        /// <summary>
        /// Describes the error with the inner exception when there is one, and otherwise with a
        /// translated generic message marked Unhandled. The connection reset for a Retry
        /// WebServiceCallException happens after the reply is sent, and the error is returned
        /// unchanged.
        /// </summary>
        private DeferredResult<List<DeferredResult<FileTypesResponse>>>
            FailCallBack(DeferredError<List<DeferredResult<FileTypesResponse>>> error)
        {
            try
            {
                var errorMessage = String.Format(Context.ResourceManager.GetResourceTranslation("DAV.Agent.FileTypesInfoQueryProcessor.FailCallback.Exception"));
                var errorResponse = GetErrorResponse("internal-server-error");
                if (error.Exception == null || error.Exception.InnerException == null)
                {
                    errorResponse.Set(new ErrorInformation(ErrorInformation.ErrorTypes.Unhandled, errorMessage));
                }
                else
                {
                    errorResponse.Set(new ErrorInformation(error.Exception.InnerException));
                }
                RespondToQuery(errorResponse);

                LogProcessingTime("Completed Supported File Types Request");

                // The null check on Exception is needed here because the reply branch above also
                // accepts a missing exception.
                WebServiceCallException nonConnectivityError = error.Exception != null ? error.Exception.InnerException as WebServiceCallException : null;
                if( nonConnectivityError != null && nonConnectivityError.Response.ConnectivityFailure == ConnectivityFailure.Retry )
                {
                    Signon.ResetConnection();
                }

            }
            catch (Exception)
            {
                // Fallback reply, so the query is still answered if building or sending the error
                // reply throws.
                var errorResponse = GetErrorResponse("internal-server-error");
                errorResponse.Set(new ErrorInformation(ErrorInformation.ErrorTypes.PAClientException, "internal-server-error"));
                RespondToQuery(errorResponse);
            }
            return error;
        }
        private DeferredResult<List<DeferredResult<FileTypesResponse>>> SuccessCallback(DeferredResult<List<DeferredResult<FileTypesResponse>>> result)
        {
            try
            {
                var response = GetResponse();
                var fileTypesResponse = new FileTypesResponse();
                var types = new FileTypesList();
                // Concatenates the file types of every provider result; for example, results with
                // 3 and 2 types give one list of 5.
                result.Data.ForEach(deferredResult => types.AddRange(deferredResult.Data.FileTypes));
                fileTypesResponse.FileTypes = types;
                // The reply's status code is taken from the merged list rather than from any
                // single provider response.
                fileTypesResponse.StatusCode = types.StatusCode;
                response.Set(fileTypesResponse);
                RespondToQuery(response);
                LogProcessingTime("Completed FileTypes Request");
            }
            catch (Exception e)
            {
                // Complete with failure
                FailCallBack(new DeferredError<List<DeferredResult<FileTypesResponse>>>(e));
            }
            // Returns the incoming result even when the failure path replied instead.
            return result;
        }

    }
}
