/*
 * Sends timer changes and reads phase/task codes, matters and supported file types from a web
 * service, using the same product connection and resource-to-URI mapping for every request. Each
 * public method builds a web service call, sends it, and settles the Deferred it returns from
 * inside the response callback. A private processing method turns the response body into the
 * result type. A non-OK response or a connectivity failure resolves normally with an empty result
 * that carries the status code, except 401, which becomes an errback. GetMatters and GetFileTypes
 * hand their implementation and RetryUnauthorizedADCRequest to DoAndRetryAfterFixError, while
 * UpdateTimers and GetTaskCodes send their call directly.
 */
using MellaLor.Utilities;
using MellaLor.Utilities.ElvoLix.Calendar;
using MellaLor.Utilities.ElvoLix.TimeAndBilling;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using CyvaVio.Desktop.Agent;
using CyvaVio.Desktop.Agent.ADC;

namespace MellaLor.JabberAgentService.ADC
{
    public partial class ADCProductConnection : IADCResourceProvider
    {
        /// <summary>
        /// Sends every timer in the request as one XML PUT and returns a Deferred that only the
        /// Send callback settles. Anything thrown while building the call or the request body is
        /// logged in the outer catch and reported as an errback.
        /// </summary>
        public Deferred<UpdateTimersResponse> UpdateTimers(UpdateTimersRequest request)
        {
            var deferred = new Deferred<UpdateTimersResponse>();

            try
            {
                var webServiceCall = CreateWebServiceCall();
                webServiceCall.Method = "PUT";
                webServiceCall.ContentType = "application/xml";
                // The timers endpoint is a child of the resource URI, so a resource URI ending in
                // /res becomes .../res/timers.
                webServiceCall.Url = string.Format("{0}/timers", this.ResourceToUri(request.ResourcePath).AbsoluteUri);

                webServiceCall.Send(
                    response =>
                    {
                        // Only 200 and 207 (Multi-Status) count as success. Any other status, or
                        // any connectivity failure even with a good status, takes this branch.
                        if ((response.ConnectivityFailure != ConnectivityFailure.None) || ((response.StatusCode != HttpStatusCode.OK) && ((Convert.ToInt32(response.StatusCode) != 207))))
                        {
                            Agent.Logger.ErrorFormat("Error modifying timers: {0}", response.StatusMessage);
                            // A 401 is the only failure raised as an errback, and its message is a
                            // translated resource string. Other failures resolve as a success
                            // holding only the status code, so callers must check StatusCode
                            // rather than rely on errbacks.
                            if (response.StatusCode == HttpStatusCode.Unauthorized)
                            {
                                deferred.DoErrbacks(new DeferredError<UpdateTimersResponse>(new WebServiceCallException(Context.ResourceManager.GetResourceTranslation("DAV.Agent.ADCProductConnection.UpdateTimers.Exception"), response)));
                                return;
                            }
                            deferred.DoCallbacks(new DeferredResult<UpdateTimersResponse>(new UpdateTimersResponse { StatusCode = response.StatusCode }));
                            return;
                        }

                        // If the body cannot be turned into results, the error is logged and the
                        // caller still gets a normal callback, with an empty result list and the
                        // HTTP status.
                        try
                        {
                            var res = this.UpdateTimersProcessing(response);
                            deferred.DoCallbacks(new DeferredResult<UpdateTimersResponse>(res));
                        }
                        catch(Exception ex)
                        {
                            Agent.Logger.Error("Error modifying timers.", ex);

                            deferred.DoCallbacks(new DeferredResult<UpdateTimersResponse>(new UpdateTimersResponse { StatusCode = response.StatusCode }));
                        }
                    },
                    this.FormulateUpdateTimerRequest(request)
                );
            }
            catch (Exception ex)
            {
                Agent.Logger.Error("Error modifying timers.", ex);
                deferred.DoErrbacks(new DeferredError<UpdateTimersResponse>(ex));
            }

            return deferred ;
        }

        /// <summary>
        /// Builds the per-timer results from the response body. The status code is set before
        /// parsing, so the result is returned even if the body is unreadable. The catch swallows
        /// every exception, so the list may hold only the entries read before a failure, or none at
        /// all.
        /// </summary>
        private UpdateTimersResponse UpdateTimersProcessing(WebServiceCallResponse response)
        {
            var res = new UpdateTimersResponse { StatusCode = response.StatusCode };

            int status;
            int httpCode;

            try
            {
                var timerResults = response.GetResponse<UpdateTimersData>().UpdateTimersDataList;

                foreach (var webRes in timerResults)
                {
                    // An entry is kept only when both its StatusCode and its HttpCode parse as
                    // integers. For example, "0" and "200" give a result, while "0" and "" drop
                    // the entry without any log.
                    if (int.TryParse(webRes.StatusCode, out status) && int.TryParse(webRes.HttpCode, out httpCode))
                    {
                        // Message is assigned only when present, so a null message leaves whatever
                        // default TimerResultData sets.
                        if(webRes.Message != null)
                        {
                            res.ResultList.Add(new TimerResultData(status) { HttpCode = httpCode, Message = webRes.Message, TimerId = webRes.TimerId });
                        }
                        else
                        {
                            res.ResultList.Add(new TimerResultData(status) { HttpCode = httpCode, TimerId = webRes.TimerId });
                        }
                    }
                }
            }
            catch
            {
                //Do nothing
            }

            return res;
        }

        /// <summary>
        /// Builds the PUT body: one "Timer" element per requested timer, all wrapped in a "Timers"
        /// element. Optional fields are emitted only when set, so an unset field never reaches the
        /// server.
        /// </summary>
        private DAVWebServiceRequest FormulateUpdateTimerRequest(UpdateTimersRequest request)
        {
            var timerList = new List<WebServiceRequestParameter>();

            foreach(var timerData in request.TimerList)
            {
                var parameters = new List<WebServiceRequestParameter>();

                if (!string.IsNullOrEmpty(timerData.TimerId))
                {
                    parameters.Add(new WebServiceRequestParameter("TimerId", timerData.TimerId));
                }

                // Every timer carries the local machine's time zone display name, whatever its
                // action.
                parameters.Add(new WebServiceRequestParameter("TimeZone", TimeZoneInfo.Local.DisplayName));

                //Should always have a RecordedDate for track related actions but not for phase codes
                if (timerData.RecordedDate != DateTime.MinValue)
                {
                    // DateTime.MinValue means no recorded date. The round-trip "o" format writes
                    // the full precision and, for Local or Utc kinds, the offset or Z marker.
                    parameters.Add(new WebServiceRequestParameter("RecordedDate", timerData.RecordedDate.ToString("o")));
                }

                if (!string.IsNullOrEmpty(timerData.Action))
                {
                    parameters.Add(new WebServiceRequestParameter("Action", timerData.Action));
                }

                // string.Equals here is ordinal and case-sensitive, so "pause" does not match and
                // falls into the general branch. Pause sends only EndDateTime and Play sends only
                // StartDateTime. The detail fields below go out only for other actions, including
                // a null or empty action.
                if(string.Equals(timerData.Action, "Pause"))
                {
                    parameters.Add(new WebServiceRequestParameter("EndDateTime", timerData.EndDateTime.ToString("o")));
                }
                else if (string.Equals(timerData.Action, "Play"))
                {
                    parameters.Add(new WebServiceRequestParameter("StartDateTime", timerData.StartDateTime.ToString("o")));
                }
                else
                {

                    // A zero duration is treated as not set, so an explicit zero is never sent for
                    // OverriddenDuration or ElapsedDuration.
                    if (timerData.OverriddenDuration != 0)
                    {
                        parameters.Add(new WebServiceRequestParameter("OverriddenDuration", timerData.OverriddenDuration.ToString()));
                    }

                    if (timerData.ElapsedDuration != 0)
                    {
                        parameters.Add(new WebServiceRequestParameter("ElapsedDuration", timerData.ElapsedDuration.ToString()));
                    }

                    if (!string.IsNullOrEmpty(timerData.ActivityId))
                    {
                        parameters.Add(new WebServiceRequestParameter("ActivityId", timerData.ActivityId));
                    }

                    // The request's Client and Matter values go out under the ClientId and
                    // MatterId parameter names.
                    if (!string.IsNullOrEmpty(timerData.Client))
                    {
                        parameters.Add(new WebServiceRequestParameter("ClientId", timerData.Client));
                    }

                    if (!string.IsNullOrEmpty(timerData.IsNonBillable))
                    {
                        parameters.Add(new WebServiceRequestParameter("IsNonBillable", timerData.IsNonBillable));
                    }

                    if (!string.IsNullOrEmpty(timerData.Matter))
                    {
                        parameters.Add(new WebServiceRequestParameter("MatterId", timerData.Matter));
                    }

                    if (!string.IsNullOrEmpty(timerData.Narrative))
                    {
                        parameters.Add(new WebServiceRequestParameter("Narrative", timerData.Narrative));
                    }

                    if (!string.IsNullOrEmpty(timerData.Note))
                    {
                        parameters.Add(new WebServiceRequestParameter("Note", timerData.Note));
                    }

                    if (!string.IsNullOrEmpty(timerData.TaskId))
                    {
                        parameters.Add(new WebServiceRequestParameter("TaskId", timerData.TaskId));
                    }

                    if (!string.IsNullOrEmpty(timerData.PhaseId))
                    {
                        parameters.Add(new WebServiceRequestParameter("PhaseId", timerData.PhaseId));
                    }


                    // Only a non-null OverriddenRate adds the rate fields. RateBillingType is
                    // added alongside it with no emptiness check, and is never sent without a
                    // rate.
                    if (timerData.OverriddenRate != null)
                    {
                        // Invariant culture keeps a period as the decimal separator, so 250.5 is
                        // sent as "250.5" even under a culture that writes "250,5".
                        parameters.Add(new WebServiceRequestParameter("OverriddenRate", timerData.OverriddenRate.Value.ToString(CultureInfo.InvariantCulture)));
                        parameters.Add(new WebServiceRequestParameter("RateBillingType", timerData.RateBillingType));
                    }
                }

                timerList.Add(new WebServiceRequest("Timer", parameters.ToArray()));
            }

            return new DAVWebServiceRequest("Timers", timerList.ToArray());
        }

        /// <summary>
        /// Fetches the phase and task hierarchy with a GET to the resource URI plus
        /// /phaseTaskListHierarchy. Unlike the matters and file-types calls, it does not use
        /// DoAndRetryAfterFixError. Only 200 counts as success here.
        /// </summary>
        public Deferred<TaskCodesResponse> GetTaskCodes(TaskCodesRequest request)
        {
            var deferred = new Deferred<TaskCodesResponse>();

            try
            {
                var webServiceCall = CreateWebServiceCall();
                webServiceCall.Method = "GET";
                webServiceCall.Url = string.Format("{0}/phaseTaskListHierarchy", this.ResourceToUri(request.ResourcePath).AbsoluteUri);

                webServiceCall.Send(
                    response =>
                    {
                        if ((response.ConnectivityFailure != ConnectivityFailure.None) || (response.StatusCode != HttpStatusCode.OK))
                        {
                            Agent.Logger.ErrorFormat("Error getting Phase Task Codes: {0}", response.StatusMessage);

                            // Failure results carry an empty PhaseTaskList that holds the status
                            // code, so callers always receive a list, never null.
                            var phaseTasks = new PhaseTaskList(response.StatusCode);

                            if (response.StatusCode == HttpStatusCode.Unauthorized)
                            {
                                deferred.DoErrbacks(new DeferredError<TaskCodesResponse>(new WebServiceCallException(Context.ResourceManager.GetResourceTranslation("DAV.Agent.ADCProductConnection.GetMatters.Exception"), response)));
                                return;
                            }
                            deferred.DoCallbacks(new DeferredResult<TaskCodesResponse>(new TaskCodesResponse { PhaseTasks = phaseTasks, StatusCode = response.StatusCode }));
                            return;
                        }

                        try
                        {
                            var res = this.TaskCodesProcessing(response);
                            deferred.DoCallbacks(new DeferredResult<TaskCodesResponse>(res));

                        }

                        catch(Exception ex)
                        {
                            Agent.Logger.Error("Error getting Phase Task Codes.", ex);

                            var phaseTasks = new PhaseTaskList(response.StatusCode);

                            deferred.DoCallbacks(new DeferredResult<TaskCodesResponse>(new TaskCodesResponse { PhaseTasks = phaseTasks, StatusCode = response.StatusCode }));
                        }
                    }
                );
            }
            catch (Exception ex)
            {
                Agent.Logger.Error("Error getting Phase Task Codes.", ex);
                // Errors thrown before or during Send are reported as an errback, not as an empty
                // list.
                deferred.DoErrbacks(new DeferredError<TaskCodesResponse>(ex));
            }

            return deferred;
        }

        /// <summary>
        /// An exception while reading the body is passed on to the caller, which logs it and
        /// resolves with an empty list that carries the status code; the list is partial if an
        /// exception occurs mid-loop, and that one is swallowed here.
        /// </summary>
        private TaskCodesResponse TaskCodesProcessing(WebServiceCallResponse response)
        {
            // res stays null until the body has been read and the container created. The catch
            // uses that to tell a failure to read the body, which is rethrown, from a failure
            // while building entries, which is kept as a partial list.
            TaskCodesResponse res = null;

            try
            {

                var data = response.GetResponse<PhaseTaskListData>();

                res = new TaskCodesResponse { PhaseTasks = new PhaseTaskList(response.StatusCode) };
                res.StatusCode = response.StatusCode;

                foreach (var phaseTask in data.PhaseTaskList)
                {
                    // An entry with no phases is skipped completely, even if it has tasks. For an
                    // entry with 2 phases and 3 tasks, the PhaseTask gets 5 infos, the phases
                    // first and then the tasks.
                    if (phaseTask.Phases.Length > 0)
                    {
                        var tasks = phaseTask.Phases.Select(phase => new PhaseTaskInfo(phase.ID, phase.Code, phase.Description, phase.PhaseTaskListId, phase.PhaseTaskListName)).ToList();

                        tasks.AddRange(phaseTask.Tasks.Select(task => new PhaseTaskInfo(task.ID, task.Code, task.Description, task.PhaseCode, task.PhaseId, task.Description, task.PhaseTaskListName)).ToList());

                        // Each PhaseTask is built with an empty string as its last argument.
                        res.PhaseTasks.Add(new PhaseTask(phaseTask.ID, phaseTask.Name, phaseTask.IsPhaseTaskActive, tasks, ""));
                    }
                }
            }
            catch
            {
                //Without a list, let the caller log it and return an empty list
                if (res == null)
                {
                    throw;
                }
            }

            return res;
        }

        /// <summary>
        /// The implementation lambda creates its own Deferred and web service call each time it is
        /// invoked, so no state is shared between invocations.
        /// </summary>
        public Deferred<MattersResponse> GetMatters(MattersRequest request)
        {
            Deferred<MattersResponse>.Implementation getMattersImplementation = () =>
            {
                var deferred = new Deferred<MattersResponse>();

                try
                {
                    var webServiceCall = CreateWebServiceCall();
                    webServiceCall.Method = "GET";
                    webServiceCall.Url = this.ResourceToUri(request.ResourcePath).AbsoluteUri;

                    // Suffixes are appended in a fixed order. With both flags set the URL ends in
                    // /includeClosed/writableOnly, and with neither flag set the resource URI is
                    // used unchanged.
                    if (request.IncludeClosedMatters)
                    {
                        webServiceCall.Url += "/includeClosed";
                    }

                    if (request.WritableOnly)
                    {
                        webServiceCall.Url += "/writableOnly";
                    }

                    webServiceCall.Send(
                        response =>
                        {
                            if ((response.ConnectivityFailure != ConnectivityFailure.None) || (response.StatusCode != HttpStatusCode.OK))
                            {
                                Agent.Logger.ErrorFormat("Error getting Matters: {0}", response.StatusMessage);

                                // Failure results carry an empty MatterList stamped with the
                                // status code, so callers always receive a list.
                                var matters = new MatterList { StatusCode = response.StatusCode };
                                if (response.StatusCode == HttpStatusCode.Unauthorized)
                                {
                                    deferred.DoErrbacks(new DeferredError<MattersResponse>(new WebServiceCallException(Context.ResourceManager.GetResourceTranslation("DAV.Agent.ADCProductConnection.GetMatters.Exception"), response)));
                                    return;
                                }
                                deferred.DoCallbacks(new DeferredResult<MattersResponse>(new MattersResponse { Matters = matters, StatusCode = response.StatusCode }));
                                return;
                            }

                            try
                            {
                                // The request's Client value is passed on to MatterProcessing
                                // along with the response.
                                var res = this.MatterProcessing(response, request.Client);
                                deferred.DoCallbacks(new DeferredResult<MattersResponse>(res));

                            }
                            catch(Exception ex)
                            {
                                // A processing error still resolves as a success with an empty
                                // MatterList, so only a 401 or an error before sending reaches the
                                // errback path.
                                Agent.Logger.Error("Error getting Matters.", ex);

                                var matters = new MatterList { StatusCode = response.StatusCode };
                                deferred.DoCallbacks(new DeferredResult<MattersResponse>(new MattersResponse { Matters = matters, StatusCode = response.StatusCode }));
                            }
                        }
                    );
                }
                catch (Exception ex)
                {
                    Agent.Logger.Error("Error getting Matters.", ex);
                    deferred.DoErrbacks(new DeferredError<MattersResponse>(ex));
                }
                return deferred;
            };

            // The implementation delegate, not an already-started call, is passed together with
            // RetryUnauthorizedADCRequest, and the combined Deferred is returned.
            return Deferred<MattersResponse>.DoAndRetryAfterFixError(getMattersImplementation, RetryUnauthorizedADCRequest<MattersResponse>) ;

        }

        /// <summary>
        /// Fetches the supported file types with a GET straight to the resource URI, with no
        /// suffix, and otherwise follows the same pattern as GetMatters.
        /// </summary>
        public Deferred<FileTypesResponse> GetFileTypes(FileTypesRequest request)
        {
            Deferred<FileTypesResponse>.Implementation getFileTypesImplementation = () =>
            {
                var deferred = new Deferred<FileTypesResponse>();

                try
                {
                    var webServiceCall = CreateWebServiceCall();
                    webServiceCall.Method = "GET";
                    webServiceCall.Url = this.ResourceToUri(request.ResourcePath).AbsoluteUri;

                    webServiceCall.Send(
                        response =>
                        {
                            if ((response.ConnectivityFailure != ConnectivityFailure.None) || (response.StatusCode != HttpStatusCode.OK))
                            {
                                Agent.Logger.ErrorFormat("Error getting supported file types: {0}", response.StatusMessage);

                                // On failure the result is an empty FileTypesList stamped with the
                                // status code, except for a 401, which goes to the errback.
                                var matters = new FileTypesList { StatusCode = response.StatusCode };
                                if (response.StatusCode == HttpStatusCode.Unauthorized)
                                {
                                    deferred.DoErrbacks(new DeferredError<FileTypesResponse>(new WebServiceCallException(Context.ResourceManager.GetResourceTranslation("DAV.Agent.ADCProductConnection.GetFileTypes.Exception"), response)));
                                    return;
                                }
                                deferred.DoCallbacks(new DeferredResult<FileTypesResponse>(new FileTypesResponse { FileTypes = matters, StatusCode = response.StatusCode }));
                                return;
                            }


                            try
                            {
                                var res = this.FileTypesProcessing(response);
                                deferred.DoCallbacks(new DeferredResult<FileTypesResponse>(res));

                            }
                            catch(Exception ex)
                            {
                                Agent.Logger.Error("Error getting supported file types.", ex);

                                var matters = new FileTypesList { StatusCode = response.StatusCode };
                                deferred.DoCallbacks(new DeferredResult<FileTypesResponse>(new FileTypesResponse { FileTypes = matters, StatusCode = response.StatusCode }));
                            }
                        }
                    );
                }
                catch (Exception ex)
                {
                    Agent.Logger.Error("Error getting supported file types.", ex);
                    deferred.DoErrbacks(new DeferredError<FileTypesResponse>(ex));
                }
                return deferred;
            };

            return Deferred<FileTypesResponse>.DoAndRetryAfterFixError(getFileTypesImplementation, RetryUnauthorizedADCRequest<FileTypesResponse>) ;

        }

        /// <summary>
        /// The result and its list are created before parsing, and the catch swallows all errors.
        /// This method therefore returns a list with the status code set, either empty or partial,
        /// whenever parsing fails.
        /// </summary>
        private FileTypesResponse FileTypesProcessing(WebServiceCallResponse response)
        {
            var fileTypesData = new FileTypesResponse { FileTypes = new FileTypesList { StatusCode = response.StatusCode } };

            fileTypesData.StatusCode = response.StatusCode;

            try
            {
                var data = response.GetResponse<FileTypesListData>();

                foreach (var fileType in data.FileTypesDataList)
                {
                    // Each entry adds one FileTypes built only from its file extension. Entries
                    // are added in the order the response lists them.
                    fileTypesData.FileTypes.Add(new FileTypes(fileType.FileExtension));
                }

            }
            catch
            {
                //Do nothing
            }

            return fileTypesData;
        }
    }
}
