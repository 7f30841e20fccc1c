using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Net;
using jabber.protocol.client;
using System.Threading;
using MellaLor.Utilities;
using MellaLor.Utilities.ElvoLix;
using MellaLor.Utilities.Jabber.Messages;
using CyvaVio.Desktop.Agent.Providers;
using MellaLor.Utilities.Jabber;
using MellaLor.Utilities.Jabber.Handlers;

namespace CyvaVio.Desktop.Agent.InfoQuery
{
    /// <summary>
    /// A base type for info queries that deal with "multi step requests", i.e. 
    /// operations where each request has a discrete operation against an individual resource.
    /// 
    /// These operations will execute all requests asynchronously on multiple threads.  The
    /// number of threads used at one time is determined by a manually set throttle. It is
    /// recommended that the number of threads used at one time should be between half and
    /// the complete count of the processor on the client machine.  
    /// 
    /// The request should contain a success condition so that the client will know whether
    /// or not each request happened successfully.
    /// </summary>
    /// <typeparam name="TRequestType"></typeparam>
    /// <typeparam name="TResponseType"></typeparam>
    abstract class MultiRequestInfoQueryProcessor<TRequestType, TResponseType> : InfoQueryProcessor
        where TResponseType : MultiStepResponse<TRequestType>, new()
    {
        private readonly object _lockObject = new object();
        /// <summary>
        /// Caps in-flight requests at three; each slot is released by the success or error
        /// callback, not by the loop.
        /// </summary>
        private readonly SemaphoreSlim _sem = new SemaphoreSlim(3);
        private bool _responded;
        private readonly TResponseType _response;
        private MultiStepRequest<TRequestType> _requests;

        /// <summary>
        /// This constructor is needed for the testing infrastructure.
        /// 
        /// NOTE:  NEVER call this constructor, unless in a test.
        /// </summary>
        [ExcludeFromCodeCoverage]
        protected MultiRequestInfoQueryProcessor(IQ iq, ElvoLixChannel channel, CentralSignon centralSignon, UIDisplayHandler uiDisplayHandler)
            : base(iq, channel, centralSignon, uiDisplayHandler)
        {
            _response = new TResponseType();
        }

        /// <summary>
        /// Processes all of the requests asynchronously.
        /// </summary>
        [ExcludeFromCodeCoverage]
        internal override void Process()
        {
            // Must be set before any callback runs, because RequestsAreCompleted compares against
            // this request count.
            _requests = GetPayload();
            _requests.Requests.ForEach(
                request =>
                {
                    try
                    {
                        // Blocks the loop thread once three requests are pending, so the loop
                        // finishes only after the last request has at least started.
                        _sem.Wait();
                        var process = ProcessRequest(request);

                        // The first callback handles success and the second handles errors; each
                        // frees one semaphore slot before recording the outcome.
                        process.AddCallback(
                                (DeferredResult<bool> success) =>
                                {
                                    RequestSuccessful(request);
                                    _sem.Release();

                                    return SuccessCallback(success, request);
                                },
                                (DeferredError<bool> error) =>
                                {
                                    RequestFailed(request);
                                    _sem.Release();

                                    return ErrorCallback(error, request);
                                });
                    }
                    catch (Exception e)
                    {
                        // A throw from ProcessRequest, such as a missing provider, never reaches
                        // AddCallback, so this frees the semaphore slot taken above, then records
                        // the failure and finalizes.
                        _sem.Release();
                        ErrorCallback(new DeferredError<bool>(e), request);
                    }
                });

            // Covers the case where every request finished synchronously, or the list is empty (0
            // == 0), so no callback is left to send the reply.
            if (RequestsAreCompleted() && TryMarkResponded())
            {
                _sem.Dispose();
                DoIQResponse(_response);
            }
        }

        /// <summary>
        /// Returns true only for the first caller, so the reply is sent once.
        /// </summary>
        private bool TryMarkResponded()
        {
            lock (_lockObject)
            {
                if (_responded)
                {
                    return false;
                }

                _responded = true;
                return true;
            }
        }

        #region Deferred Callbacks

       
        /// <summary>
        /// The callback that deals with this request having processed erroneously.
        /// </summary>
        /// <param name="error"></param>
        /// <param name="request"></param>
        /// <returns></returns>
        private DeferredResult<bool> ErrorCallback(DeferredError<bool> error, TRequestType request)
        {
            try
            {
                // Prefers the inner exception's message, since deferred errors wrap the provider's
                // exception.
                var message = error.Exception.InnerException != null ? error.Exception.InnerException.Message : error.Exception.Message;
                var failedResponse = new MultiStepResponse<TRequestType>.FailedResponse
                {
                    ErrorMessage = message,
                    Request = request
                };

                // Callbacks run on several threads, so every change to the response lists goes
                // through this lock.
                lock (_lockObject)
                {
                    _response.FailedRequests.Add(failedResponse);
                }

                var exception = error.Exception.InnerException as WebServiceCallException;

                // Uses the HTTP status of a failed web service call when there is one; any other
                // error is reported as 500.
                failedResponse.StatusCode = exception != null ? exception.Response.StatusCode : HttpStatusCode.InternalServerError;
            }
            catch (Exception)
            {
                // If building the failure entry throws, a generic failure is still recorded, so
                // the request counts towards completion.
                CreateFailed(request, Context.ResourceManager.GetResourceTranslation("DAV.Agent.MultiRequestInfoQueryProcessor.ErrorSuccessFinalizeCallback.ExceptionCreate"), HttpStatusCode.InternalServerError);
            }
            finally
            {
                // Runs on every path so the last request to finish can trigger the single reply.
                FinalizeCallback(request);
            }

            return error;
        }

        /// <summary>
        /// The callback that deals with this request having processed successfully.
        /// </summary>
        /// <param name="success"></param>
        /// <param name="request"></param>
        /// <returns></returns>
        private DeferredResult<bool> SuccessCallback(DeferredResult<bool> success, TRequestType request)
        {
            try
            {
                lock (_lockObject)
                {
                    _response.SuccessfulRequests.Add(request);
                }

                return success;
            }
            catch (Exception)
            {
                // Moves the request from the successful list to the failed list, so it is counted
                // only once.
                CreateFailed(request, Context.ResourceManager.GetResourceTranslation("DAV.Agent.MultiRequestInfoQueryProcessor.ErrorSuccessFinalizeCallback.ExceptionCreate"), HttpStatusCode.InternalServerError);
            }
            finally
            {
                FinalizeCallback(request);
            }

            return success;
        }
        #endregion

        /// <summary>
        /// A finalizing callback that will determine whether or not all requests
        /// have been processed, and if so it will send a response to the headquarters
        /// to indicate we got all of the problem child info queries.
        /// </summary>
        /// <param name="request"></param>
        private void FinalizeCallback(TRequestType request)
        {
            // Check if all requests have been processed.
            var processingIsFinished = true;
            try
            {
                // If the check throws, processingIsFinished stays true, so a reply is still sent
                // rather than none.
                processingIsFinished = RequestsAreCompleted();
            }
            catch (Exception)
            {
                CreateFailed(request, Context.ResourceManager.GetResourceTranslation("DAV.Agent.MultiRequestInfoQueryProcessor.ErrorSuccessFinalizeCallback.ExceptionCreate"), HttpStatusCode.InternalServerError);
            }

            // The reply goes out once the failed and successful counts reach the request count;
            // only the first caller that sees completion sends it.
            if (processingIsFinished && TryMarkResponded())
            {
                _sem.Dispose();
                DoIQResponse(_response);
            }
        }

        /// <summary>
        /// An method to add failed request response when error happen before ProcessRequest() is called.
        /// </summary>
        /// <param name="request"></param>
        /// <param name="errorMessage"></param>
        /// <param name="statusCode"></param>
        private void CreateFailed(TRequestType request, string errorMessage, HttpStatusCode statusCode)
        {
            try
            {
                lock (_lockObject)
                {
                    // Removal keeps a request from being counted in both lists after a failure in
                    // SuccessCallback.
                    _response.SuccessfulRequests.Remove(request);
                    _response.FailedRequests.Add(new MultiStepResponse<TRequestType>.FailedResponse { Request = request, ErrorMessage = errorMessage, StatusCode = statusCode });
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// A method to find out if all requests are completed.
        /// </summary>
        private bool RequestsAreCompleted()
        {
            try
            {
                lock (_lockObject)
                {
                    // Completion is counted rather than tracked per request, so each request must
                    // land in exactly one list.
                    return _response.FailedRequests.Count + _response.SuccessfulRequests.Count == _requests.Requests.Count;
                }
            }
            catch (Exception)
            {
                // Errs towards replying, so the server is not left waiting.
                return true; //Try to finish. 
            }
        }

        /// <summary>
        /// Method responsible for responding appropriately to a request having been made.
        /// </summary>
        /// <param name="response"></param>
        protected virtual void DoIQResponse(TResponseType response)
        {
            // Builds the reply from the original query so it matches the server's request.
            var resultIq = InfoQuery.GetResponse(InfoQuery.OwnerDocument);
            Payload.Set(response, resultIq);
            RespondToQuery(resultIq);
        }

        /// <summary>
        /// This method is responsible for processing each and one of the requests and 
        /// determining the success of that processing.
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        protected abstract Deferred<bool> ProcessRequest(TRequestType request);

        /// <summary>
        /// This method is responsible for making a successful response given a valid
        /// response to the request.
        /// 
        /// i.e. Should track the successful requests for responding to the AGS.
        /// </summary>
        /// <param name="request"></param>
        protected abstract void RequestSuccessful(TRequestType request);

        /// <summary>
        /// This method is responsible for making an unsuccessful response given an
        /// invalid response to the request.
        /// 
        /// i.e. Should track the failed requests for responding to the AGS.
        /// </summary>
        /// <param name="request"></param>
        protected abstract void RequestFailed(TRequestType request);

        /// <summary>
        /// Returns the MultStepRequest for the current request.  This method is here 
        /// so the base class has no understanding of how to properly type cast 
        /// responses.
        /// </summary>
        /// <returns></returns>
        protected abstract MultiStepRequest<TRequestType> GetPayload();
    }
}
