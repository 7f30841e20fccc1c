/*
 * Opens a session with the ADC service, loads its collection list, and then uses that session for
 * time-and-billing calls to delete a timer, fetch a billing rate and create a timer. CreateSession
 * chains CreateADCSession, which posts the signon token through BuildAndSendSessionCreateRequest
 * and, on a redirect, posts it once more to the location the service returned. The session-start
 * response fills the shared fields _cookies, _sessionCreated and _featuresObject, and sets Name
 * and RegistrationType. The timer and rate calls build their URLs from a request's ResourcePath
 * and report results through Deferred objects. On most failures those calls still resolve with a
 * response that carries only the HTTP status code.
 */
using System;
using System.Collections;
using Newtonsoft.Json.Linq;
using MellaLor.Utilities.ElvoLix.FeaturesArea;
using CyvaVio.Desktop.Agent;
using CyvaVio.Desktop.Agent.Providers;
using Agent = CyvaVio.Desktop.Agent.Agent;
using JsonSerializer = Newtonsoft.Json.JsonSerializer;

namespace MellaLor.JabberAgentService.ADC
{
    using CyvaVio.Desktop.Agent.ADC;

    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Net;

    using MellaLor.Utilities;
    using MellaLor.Utilities.Configuration;
    using CyvaVio.Desktop.Agent.NetworkStatus;
    using MellaLor.Utilities.ElvoLix.TimeAndBilling;
    using MellaLor.Utilities.ElvoLix.Resources;
    using MellaLor.Utilities.ElvoLix;
    using MellaLor.Utilities.Services.Helpers;

    /// <summary>
    /// Class that handles communication and data exchange with the ADC service.
    /// </summary>
    public partial class ADCProductConnection : IADCResourceProvider
    {
        /// <summary>
        /// Creates a session with the ADC.
        /// </summary>
        /// <returns>
        /// A deferred that resolves when the session has been created.
        /// </returns>
        private Deferred<bool> CreateSession()
        {
            // Returned to the caller and resolved as soon as the session-start request succeeds,
            // before the collection list arrives.
            var sessionCreated = new Deferred<bool>();

            // Step one: start the session. The collection list is requested only from inside its
            // success callback, so it is never fetched without a session.
            var built = CreateADCSession();
            built.AddCallback(
                result =>
                {
                    // Step two: fetch the collections. Only when this succeeds is the session
                    // treated as fully connected and listeners told.
                    var gotCollections = GetADCCollections();
                    gotCollections.AddCallback(
                        res =>
                        {
                            // Copies the returned array into a new list, so later changes to
                            // _collections do not touch the response data.
                            _collections = new List<ADCCollection>(res.Data);
                            SessionCreatedNotifier.SessionCreated();
                            FireOnConnectionChanged(true);

                            return res;
                        },
                        fail =>
                        {
                            // A collection failure tears the connection down, even though
                            // sessionCreated has already been resolved with the session result.
                            Disconnect(false);

                            return fail;
                        });

                    // Resolves the caller's deferred right after the collection request is issued,
                    // without waiting for its outcome. A caller that needs the collections must
                    // rely on the connection-changed event instead.
                    sessionCreated.DoCallbacks(result);

                    // Hands back a deferred of bool that becomes true when the collection fetch
                    // succeeds and false when it fails, by mapping IsError.
                    return DeferredBridge<bool, ADCCollection[]>.Bridge(gotCollections, item => new DeferredResult<bool>(!item.IsError));
                },
                fail =>
                {
                    // Wraps the session failure in DeferredExecutionException before passing it to
                    // the caller, then reports the connection as down.
                    sessionCreated.DoErrbacks(new DeferredError<bool>(new DeferredExecutionException(fail.Exception)));

                    FireOnConnectionChanged(false);

                    return fail;
                });

            return sessionCreated;
        }


        /// <summary>
        /// Creates a session with the ADC.
        /// </summary>
        /// <returns>
        /// A deferred object that resolves when the session is created.
        /// </returns>
        private Deferred<bool> CreateADCSession()
        {
            // Fails at once, without any network call, when no signon token is held.
            var sessionCreatedDeferred = new Deferred<bool>();
            // Both null and empty tokens take this early-error path.
            if (string.IsNullOrEmpty(_signonToken))
            {
                sessionCreatedDeferred.DoErrbacks(new DeferredError<bool>(new Exception("Unable to get Signon Data from Token Provider.")));
                return sessionCreatedDeferred;
            }

            // The deferred is resolved with true first; the send step and the redirect step below
            // are then chained onto it, so their returned deferreds decide what the caller finally
            // receives.
            sessionCreatedDeferred.DoCallbacks(true);

            // Add the callbacks and errbacks to the deferred.
            sessionCreatedDeferred.AddCallback(
                result =>
                {
                    // Keeps the scheme, host and port of the configured ADC URL and swaps in the
                    // fixed session-start path.
                    var sessionUrl = new UriBuilder(_targetEnvironment.AdcUrl)
                    {
                        Path = "/Remote/Session/v1/Start"
                    };

                    return BuildAndSendSessionCreateRequest(_signonToken, sessionUrl.Uri.ToString());
                }, null);

            // Handles one kind of failure: a redirect. Any other error is returned unchanged and
            // reaches the caller.
            sessionCreatedDeferred.AddErrorback(
                err =>
                {
                    // We need to redirect.
                    if (err.Exception.InnerException != null && err.Exception.InnerException.GetType() == typeof(RedirectException))
                    {
                        // Only an inner exception of exactly the RedirectException type matches
                        // here, because GetType is compared and subclasses fail the check. The
                        // session request is then posted again, with the same token, to the
                        // Location it carries.
                        var redirectTo = ((RedirectException)err.Exception.InnerException).Location;
                        return BuildAndSendSessionCreateRequest(_signonToken, redirectTo);
                    }

                    return err;
                });

            return sessionCreatedDeferred;
        }

        /// <summary>
        /// Builds the and send session create request.
        /// </summary>
        /// <param name="signonToken">The signon token.</param>
        /// <param name="url">The URL.</param>
        /// <returns></returns>
        private Deferred<bool> BuildAndSendSessionCreateRequest(string signonToken, string url)
        {
            // Resolved with true on a successful response; errored with a RedirectException on a
            // redirect, or with a WebException on any other failure.
            var requestFinished = new Deferred<bool>();

            // Read once here so the body-writing callback below can send it as SoftwareVersion.
            var version = CommonUtils.CoreVersionInfo();

            // First off, see if we can set a cookie using your desktop products cookie.
            string bindingKey;
            // When the current environment has a binding key, it is sent as a "BindingKey" cookie
            // scoped to the ADC host and root path. It is handed to CookieUpdater before the
            // request is built.
            if (TargetEnvironment.TryGetBindingKey(_targetEnvironment.Current, out bindingKey))
            {
                var myCookieCollection = new CookieCollection();
                var cookie = new Cookie("BindingKey", bindingKey, "/", new UriBuilder(_targetEnvironment.AdcUrl).Host);
                myCookieCollection.Add(cookie);

                CookieUpdater(myCookieCollection);
            }

            // Holds a single header: the locale from the product registry, sent as
            // Accept-Language. The same locale also goes into the body as Culture.
            var headerArguments = new Dictionary<string, string>
            {
                { "Accept-Language", MellaLor.Utilities.Registry.PaProducts.GetLocale(false) }
                
            };

            // The request is a JSON POST to the given URL. The first lambda handles the response
            // and the second writes the request body to the request stream.
            var config = CreateWebServiceCall();
            config.ContentType = "application/json";
            config.Method = "POST";
            config.Url = url;
            config.Headers = headerArguments;
            // The response handler tells three outcomes apart: success, redirect, and any other
            // error. Each one settles requestFinished exactly once.
            config.Send(
                webresponse =>
                {
                    // Everything in this branch runs before requestFinished resolves, so by then
                    // the caller can read the cookies, features, name and registration type.
                    if (webresponse.IsSuccessful)
                    {
                        // These cookies are saved here for later use, for example by
                        // UpdateErrorApiConfig, which writes them into the error API config.
                        _cookies = webresponse.Cookies;
                        _sessionCreated = true;

                        string status = "";
                        string messageTitle = "";
                        string message = "";
                        string updateUrl = "";

                        var body = webresponse.GetResponseBodyString();

                        // The success body must be a JSON object, since Parse is not wrapped in a
                        // try here.
                        var obj = Newtonsoft.Json.Linq.JObject.Parse(body);

                        // When present, Messages is read as a list of resource messages and pushed
                        // into the shared resource storage, and the storage is then refreshed.
                        if (obj["Messages"] != null)
                        {
                            JsonSerializer serializer = new JsonSerializer();
                            var messages =
                                serializer.Deserialize<IEnumerable<ResourceMessageItem>>(
                                    obj["Messages"].CreateReader());
                            if (messages != null)
                            {
                                ResourcesStorageFactory factory = ResourcesStorageFactory.Instance();
                                factory.Provider.UpdateResourceStorage(messages);
                                factory.Refresh();
                            }
                        }


                        // The features object is built from the whole response object, not just
                        // one property of it.
                        _featuresObject = new Features(obj);

                        Newtonsoft.Json.Linq.JToken firmNameAccessor;
                        // If FirmName is present but empty, Name becomes "Unknown". If FirmName is
                        // absent, Name keeps its previous value.
                        if (obj.TryGetValue("FirmName", out firmNameAccessor))
                            Name = string.IsNullOrEmpty((String)firmNameAccessor) ? "Unknown" : (String)firmNameAccessor;

                        Newtonsoft.Json.Linq.JToken userTypeAccessor;
                        // The UserType value is cast straight to Int32. When the key is missing,
                        // RegistrationType is left as it was.
                        if (obj.TryGetValue("UserType", out userTypeAccessor))
                            RegistrationType = (Int32)userTypeAccessor;

                        Newtonsoft.Json.Linq.JToken serviceStatusAccessor;
                        // ServiceStatus is checked for its StatusCode. Only the code "1008" raises
                        // a speedbump notice, built from the top-level UpdateUrl, MessageTitle and
                        // Message fields; any missing field is sent as an empty string.
                        if (obj.TryGetValue("ServiceStatus", out serviceStatusAccessor)) { 
                            if (serviceStatusAccessor != null)
                            {
                                if (serviceStatusAccessor["StatusCode"] != null)
                                {
                                    status = serviceStatusAccessor["StatusCode"].Value<string>();
                                }

                                // status stays "" when StatusCode is missing, so the notice is not
                                // raised in that case.
                                if (status == "1008")
                                {
                                    if (obj["UpdateUrl"] != null)
                                    {
                                        updateUrl = obj["UpdateUrl"].Value<string>();
                                    }

                                    if (obj["MessageTitle"] != null)
                                    {
                                        messageTitle = obj["MessageTitle"].Value<string>();
                                    }

                                    if (obj["Message"] != null)
                                    {
                                        message = obj["Message"].Value<string>();
                                    }
									
									SpeedbumpNotifier.OnSpeedbumpNotify(messageTitle, message, updateUrl);
                                }
                            }
                        }
                        // The speedbump notice fires before this resolution, so a session is still
                        // reported as created even when the notice is shown.
                        requestFinished.DoCallbacks(new DeferredResult<bool>(true));
                    }
                    // Check for redirection and return the location.
                    else if (webresponse.IsRedirect)
                    {
                        // Redirect is basically a failure, but the error contains the next ADC URL.
                        requestFinished.DoErrbacks(new DeferredError<bool>(new RedirectException(webresponse.Response)));
                    }
                    else
                    { 
                        // An error.
                        requestFinished.DoErrbacks(new DeferredError<bool>(new WebException(webresponse.StatusMessage, null, WebExceptionStatus.UnknownError, webresponse.Response)));

                        // The error has already been sent to the caller above. Only after that is
                        // a 412 body inspected, and only to raise an update-required notice.
                        if (webresponse.StatusCode == System.Net.HttpStatusCode.PreconditionFailed)
                        {
                            // Handle 412 scenario
                            Newtonsoft.Json.Linq.JObject bodyObject = null;

                            // A body that cannot be read or parsed is logged and leaves bodyObject
                            // null, and then no notice is raised.
                            try
                            {
                                var body = webresponse.GetResponseBodyString();
                                bodyObject = Newtonsoft.Json.Linq.JObject.Parse(body);
                            }
                            catch
                            {
                                Agent.Logger.Error("Could not parse ADC's 412 response.");
                            }

                            Newtonsoft.Json.Linq.JToken accessor;

                            string message = "";
                            string messageTitle = "";
                            string status = "";
                            string updateUrl = "";

                            // Mirrors the success-path speedbump check, but here the code is
                            // "1001" and the call goes to UpdateNotifier.OnUpdateRequired; missing
                            // fields again become empty strings.
                            if (bodyObject != null)
                            {
                                if (bodyObject.TryGetValue("ServiceStatus", out accessor) && accessor != null)
                                {
                                    if (accessor["StatusCode"] != null)
                                    {
                                        status = accessor["StatusCode"].Value<string>();
                                    }

                                    if (status == "1001")
                                    {
                                        if (bodyObject["UpdateUrl"] != null)
                                        {
                                            updateUrl = bodyObject["UpdateUrl"].Value<string>();
                                        }

                                        if (bodyObject["MessageTitle"] != null)
                                        {
                                            messageTitle = bodyObject["MessageTitle"].Value<string>();
                                        }

                                        if (bodyObject["Message"] != null)
                                        {
                                            message = bodyObject["Message"].Value<string>();
                                        }

                                        UpdateNotifier.OnUpdateRequired(messageTitle, message, updateUrl);
                                    }
                                }
                            }
                        }
                    }
                },
                stream =>
                {
                    // The body is a JSON request with three parameters: Culture, SoftwareVersion
                    // and SignonToken.
                    var data =
                        new WebServiceRequest(
                            "",
                            new WebServiceRequestParameter(
                                "Culture",
                                MellaLor.Utilities.Registry.PaProducts.GetLocale(false)),
                            new WebServiceRequestParameter(
                                "SoftwareVersion",
                                version),
                            new WebServiceRequestParameter(
                                "SignonToken",
                                signonToken));

                    // Get the underlying stream.
                    var writeStreamWriter = new StreamWriter(stream);
                    // The JSON is written through a StreamWriter around the request stream
                    // supplied by the web service call.
                    data.ToJSON(writeStreamWriter);
                },
                false);

            // Handed back at once, unresolved. It settles later from inside the response callback.
            return requestFinished;
        }

        /// <summary>
        /// Updates the error API config.
        /// </summary>
        private void UpdateErrorApiConfig()
        {
            try
            {
                // Builds an error API config from the current enabled flag, the session cookies
                // and the URI of the Logging collection, then saves it. Call it after a session
                // exists, or the cookies and collection URI may not be set yet.
                var errorApiCfg = new ErrorApiConfig(false)
                {
                    IsEnabled = IsErrorApiEnabled,
                    Cookies = _cookies,
                    Url = GetCollectionUriByType(ADCCollection.ADCCollectionType.Logging)
                };

                // A failure while saving is caught and logged below, so it never reaches the
                // caller.
                errorApiCfg.Save();
            }
            // hide any errors accessing the users.config file and just log them.
            catch (Exception e)
            {
                Context.Current.Logger.Error("Unable to update users.config for ErrorApi log4net appender.", e);
            }
        }

        /// <summary>
        /// Cleanups the error API config.
        /// </summary>
        private void CleanupErrorApiConfig()
        {
            try
            {
                // Clears the error API section. As in UpdateErrorApiConfig, any exception is
                // logged and not rethrown.
                var errorApiCfg = new ErrorApiConfig(false);
                errorApiCfg.Cleanup();
            }
            // hide any errors accessing the users.config file and just log them.
            catch (Exception e)
            {
                Context.Current.Logger.Error("Unable to cleanup users.config from ErrorApi log4net appender related section.", e);
            }
        }

       
        /// <summary>
        /// Deletes the time and billing timer.
        /// </summary>
        /// <param name="request">The DeleteTimerRequest.</param>
        /// <returns>A Deferred object.</returns>
        public Deferred<DeleteTimerResponse> DeleteTimer(DeleteTimerRequest request)
        {
            // Errored when the request cannot be set up, or on a 401. Resolved with a
            // DeleteTimerResponse holding the status code in every other case.
            var deferred = new Deferred<DeleteTimerResponse>();
            try
            {
                var config = CreateWebServiceCall();
                config.Method = "DELETE";
                // The URL is the resource URI followed by /timers/ and the timer id. For a
                // resource URI ending in /matters/7 and TimerId 42, that gives
                // .../matters/7/timers/42.
                config.Url = ResourceToUri(request.ResourcePath).AbsoluteUri;
                
                config.Url += "/timers/" + request.TimerId;
                config.Send(
                response =>
                {
                    // Only 204 No Content with no connectivity failure counts as success. A 200
                    // response, for example, is logged as an error here.
                    if (response.ConnectivityFailure != ConnectivityFailure.None || response.StatusCode != HttpStatusCode.NoContent)
                    {
                        Agent.Logger.ErrorFormat("Error deleting timer: {0}", response.StatusMessage);
                        // A 401 is the only failure sent down the error path, with a translated
                        // message.
                        if (response.StatusCode == HttpStatusCode.Unauthorized)
                        {
                            deferred.DoErrbacks(
                                new DeferredError<DeleteTimerResponse>(
                                    new WebServiceCallException(
                                        Context.ResourceManager.GetResourceTranslation("DAV.Agent.ADCProductConnection.GetRate.Exception"), response)));
                            return;
                        }


                        // Any other failure still resolves successfully, so callers must check
                        // StatusCode rather than rely on the errback.
                        deferred.DoCallbacks(
                            new DeferredResult<DeleteTimerResponse>(new DeleteTimerResponse() { StatusCode = response.StatusCode }));
                        return;
                    }

                    // On success the result holds only the status code, because a 204 response has
                    // no body to read.
                    try
                    {
                        var result = new DeleteTimerResponse { StatusCode = response.StatusCode };
                        
                        deferred.DoCallbacks(new DeferredResult<DeleteTimerResponse>(result));
                    }
                    catch (Exception e)
                    {
                        Agent.Logger.Error("Error deleting timer.", e);
                        deferred.DoCallbacks(
                            new DeferredResult<DeleteTimerResponse>(new DeleteTimerResponse { StatusCode = response.StatusCode }));
                    }
                });
            }
            catch (Exception e)
            {
                // This catch covers exceptions thrown while building or sending the request, not
                // inside the response callback.
                Agent.Logger.Error("Error deleting timer.", e);
                deferred.DoErrbacks(new DeferredError<DeleteTimerResponse>(e));
            }
            return deferred;
            
        }

        /// <summary>
        /// ADC flavor of rate get request.
        /// </summary>
        /// <param name="request">The RateGetRequest.</param>
        /// <returns>A RateGetResponse.</returns>
        public Deferred<RateGetResponse> GetRate(RateGetRequest request)
        {
            // Follows the same pattern as DeleteTimer: errored on a setup exception or a 401,
            // resolved with at least a status code otherwise.
            var deferred = new Deferred<RateGetResponse>();
            try
            {
                var config = CreateWebServiceCall();
                config.Method = "POST";
                // The body comes from FormulateRateRequest, passed to Send after the response
                // handler, and is sent with a text/xml content type.
                config.ContentType = "text/xml";
                config.Url = ResourceToUri(request.ResourcePath).AbsoluteUri;
                config.Url += "/rate";
                config.Send(
                response =>
                {
                    // Only 200 OK with no connectivity failure is read as a rate. Every other
                    // status skips reading the body.
                    if (response.ConnectivityFailure != ConnectivityFailure.None || response.StatusCode != HttpStatusCode.OK)
                    {
                        Agent.Logger.ErrorFormat("Error getting TnB billing rate: {0}", response.StatusMessage);
                        if (response.StatusCode == HttpStatusCode.Unauthorized)
                        {
                            deferred.DoErrbacks(
                                new DeferredError<RateGetResponse>(
                                    new WebServiceCallException(Context.ResourceManager.GetResourceTranslation("DAV.Agent.ADCProductConnection.GetRate.Exception"), response)));
                            return;
                        }

                        deferred.DoCallbacks(
                            new DeferredResult<RateGetResponse>(new RateGetResponse() { StatusCode = response.StatusCode }));
                        return;
                    }

                    try
                    {
                        // The string flags are compared without regard to case: "True" and "TRUE"
                        // both become true, and any other text becomes false. Rate goes through
                        // Convert.ToDecimal.
                        var r = response.GetResponse<BillingRateData>();
                        var result = new RateGetResponse
                        {
                            StatusCode = response.StatusCode,
                            AllowNonBillableSelection = r.AllowNonBillableSelection.ToLower().Equals("true"),
                            OverrideEnabled = r.OverrideEnabled.ToLower().Equals("true"),
                            Rate = Convert.ToDecimal(r.Rate),
                            RateBillingType = r.RateBillingType,
                            Type = r.Type
                        };
                        deferred.DoCallbacks(new DeferredResult<RateGetResponse>(result));
                    }
                    catch (Exception e)
                    {
                        // If the body cannot be read or converted, the caller gets a response with
                        // only the status code and the default rate fields, not an error.
                        Agent.Logger.Error("Error getting TnB billing rate.", e);
                        deferred.DoCallbacks(
                            new DeferredResult<RateGetResponse>(new RateGetResponse { StatusCode = response.StatusCode }));
                    }
                },
                FormulateRateRequest(request));
            }
            catch (Exception e)
            {
                // Setup failures, such as an unusable ResourcePath, reach the caller through the
                // errback.
                Agent.Logger.Error("Error getting TnB billing rate.", e);
                deferred.DoErrbacks(new DeferredError<RateGetResponse>(e));
            }
            return deferred;
        }

        /// <summary>
        /// Builds the body parameters of the rate request.
        /// </summary>
        /// <param name="request">The request object that will have those string parameters added on.</param>
        /// <returns>Returns a slightly expanded request object, to suit the Rate API</returns>
        private DAVWebServiceRequest FormulateRateRequest(RateGetRequest request)
        {
            // MatterId and ClientId are added only when non-empty. EffectiveDate is always added,
            // in the round-trip "o" format, which includes the time zone offset.
            var parameters = new List<WebServiceRequestParameter>();
            try
            {
                if (!string.IsNullOrEmpty(request.MatterId))
                {
                    parameters.Add(new WebServiceRequestParameter("MatterId",
                        request.MatterId, null));
                }
                if (!string.IsNullOrEmpty(request.ClientId))
                {
                    parameters.Add(new WebServiceRequestParameter("ClientId",
                        request.ClientId, null));
                }
                // This is the last parameter. If an earlier step throws, the catch below keeps
                // whatever parameters were already added.
                parameters.Add(new WebServiceRequestParameter("EffectiveDate",
                    request.EffectiveDate.ToString("o"), null));
            }
            catch
            {
                // ignored.
            }
            // The parameters are wrapped in a request named "Rate". That request is the body
            // argument to Send in GetRate.
            return new DAVWebServiceRequest("Rate", parameters.ToArray());
        }

        /// <summary>
        /// Creates a new time and billing timer.
        /// </summary>
        /// <param name="request">The CreateNewTimerRequest.</param>
        /// <returns>A deferred object.</returns>
        public Deferred<CreateNewTimerResponse> CreateNewTimer(CreateNewTimerRequest request)
        {
            // Errored on a setup exception or a 401. Every other failure resolves with a TimerData
            // that carries the status code and, when readable, the service's error message.
            var deferred = new Deferred<CreateNewTimerResponse>();
            try
            {
                var config = CreateWebServiceCall();
                config.Method = "POST";
                config.ContentType = "application/xml";
                // Posts to the resource URI with "/timers" appended, using the XML body built by
                // FormulateNewTimerRequest.
                config.Url = string.Format("{0}/timers", ResourceToUri(request.ResourcePath).AbsoluteUri);
                config.Send(
                    response =>
                    {
                        // Both 200 OK and 201 Created count as success here, unlike DeleteTimer
                        // and GetRate, which accept a single status.
                        if (response.ConnectivityFailure != ConnectivityFailure.None || (response.StatusCode != HttpStatusCode.OK && response.StatusCode != HttpStatusCode.Created))
                        {
                            Agent.Logger.ErrorFormat("Error creating new timer: {0}", response.StatusMessage);
                            if (response.StatusCode == HttpStatusCode.Unauthorized)
                            {
                                deferred.DoErrbacks(
                                    new DeferredError<CreateNewTimerResponse>(
                                        new WebServiceCallException(Context.ResourceManager.GetResourceTranslation("DAV.Agent.ADCProductConnection.CreateNewTimer.Exception"), response)));
                                return;
                            }

                            // The service's error text is passed back on the timer when the body
                            // can be read; otherwise the timer carries no error text.
                            TimerData timer = new TimerData(response.StatusCode);
                            try
                            {
                                var data = response.GetResponse<CreateNewTimerData>();
                                timer.ErrorMessage = data.Message;
                            }
                            catch (Exception e)
                            {
                                Agent.Logger.Error("Error reading new timer error response.", e);
                            }
                            deferred.DoCallbacks(
                            new DeferredResult<CreateNewTimerResponse>(new CreateNewTimerResponse { Timer = timer,  StatusCode = response.StatusCode }));
                            return;
                        }

                        try
                        {
                            // The result is built by CreateNewTimerProcessing, which yields null
                            // when the body cannot be read. In that case the callback receives a
                            // result holding null.
                            var result = CreateNewTimerProcessing(response, request);
                            deferred.DoCallbacks(new DeferredResult<CreateNewTimerResponse>(result));
                        }
                        catch (Exception e)
                        {
                            
                            Agent.Logger.Error("Error creating new timer.", e);
                            // When building the result throws, the body is read again as
                            // CreateNewTimerData so its Message can go back on the timer.
                            var data = response.GetResponse<CreateNewTimerData>();
                            TimerData timer = new TimerData(response.StatusCode)
                            { ErrorMessage = data.Message };
                            deferred.DoCallbacks(
                            new DeferredResult<CreateNewTimerResponse>(new CreateNewTimerResponse { Timer = timer, StatusCode = response.StatusCode }));
                        }
                    },
                    FormulateNewTimerRequest(request));
            }
            catch (Exception e)
            {
                deferred.DoErrbacks(new DeferredError<CreateNewTimerResponse>(e));
            }
            return deferred;
        }

        /// <summary>
        /// Builds a success response from the created-timer body. TimerId comes from the service,
        /// while Action, Paused and RecordedDate are copied from the original request rather than
        /// from the response.
        /// </summary>
        private CreateNewTimerResponse CreateNewTimerProcessing(WebServiceCallResponse response, CreateNewTimerRequest request)
        {
            CreateNewTimerResponse result = null;
            try
            {
                // A read failure jumps to the empty catch, so the method returns null. If the
                // failure happens after result is assigned, a partly filled response is returned.
                var data = response.GetResponse<CreateNewTimerData>();
                result = new CreateNewTimerResponse() { Timer = new TimerData(response.StatusCode) };
                result.StatusCode = response.StatusCode;
                result.Timer.TimerId = data.TimerId;
                result.Timer.Action = request.Action;
                result.Timer.Paused = request.Paused;
                result.Timer.RecordedDate = request.RecordedDate;
            }
            // return null if anything bad happens so that the caller can deal with it.
            catch
            {
            }
            // Returns null when the body could not be read, as the caller's result handling must
            // allow.
            return result;
        }

        /// <summary>
        /// The new timer request is submitted as XML
        /// </summary>
        /// <param name="request">The request object that will have those string parameters added on.</param>
        /// <returns>Returns a slightly expanded request object, to suit the Timer API</returns>
        private DAVWebServiceRequest FormulateNewTimerRequest(CreateNewTimerRequest request)
        {
            // Action and Paused are sent only when non-empty. RecordedDate, ElapsedDuration and
            // TimeZone are always sent.
            var parameters = new List<WebServiceRequestParameter>();

            if (!string.IsNullOrEmpty(request.Action))
            {             
                parameters.Add(new WebServiceRequestParameter("Action", request.Action, null));
            }
            if (!string.IsNullOrEmpty(request.Paused))
            {
                parameters.Add(new WebServiceRequestParameter("Paused", request.Paused, null));
            }

            // RecordedDate uses the round-trip "o" format, the same format FormulateRateRequest
            // uses for EffectiveDate.
            parameters.Add(new WebServiceRequestParameter("RecordedDate", request.RecordedDate.ToString("o"), null));
            // Every new timer is sent with an elapsed duration of "0".
            parameters.Add(new WebServiceRequestParameter("ElapsedDuration", "0", null));
            // The time zone is sent as the local zone's display name, not its id.
            parameters.Add(new WebServiceRequestParameter("TimeZone", TimeZoneInfo.Local.DisplayName, null));

            return new DAVWebServiceRequest("Timer", parameters.ToArray());
        }


        /// <summary>
        /// Copies the service's timer fields onto the given TimerData and returns that same object.
        /// Numeric and date fields that fail to parse keep the timer's existing values.
        /// </summary>
        private TimerData CreateNewTimer(CreateNewTimerData responseData, TimerData timer)
        {
            timer.ActivityId = responseData.ActivityId;
            timer.Client = responseData.ClientId;
            int duration;
            // ElapsedDuration and OverriddenDuration are parsed as integers. For example, "90"
            // sets 90, while "" or "1.5" leaves the field unchanged.
            if (int.TryParse(responseData.ElapsedDuration, out duration))
            {
                timer.ElapsedDuration = duration;
            }
            int newDuration;
            if (int.TryParse(responseData.OverriddenDuration, out newDuration))
            {
                timer.OverriddenDuration = newDuration;
            }
            timer.IsNonBillable = responseData.IsNonBillable;
            timer.Matter = responseData.MatterId;
            timer.Narrative = responseData.Narrative;
            timer.Note = responseData.Note;
            // Paused is stored lowercased, so "True" becomes "true".
            timer.Paused = responseData.Paused.ToLower();
            timer.TaskId = responseData.TaskId;
            timer.PhaseId = responseData.PhaseId;
            timer.TimerId = responseData.TimerId;

            decimal rate;
            // RateBillingType is copied only when OverriddenRate parses as a decimal. Without a
            // usable overriding rate, the timer keeps its earlier billing type.
            if (decimal.TryParse(responseData.OverriddenRate, out rate))
            {
                timer.OverriddenRate = rate;
                timer.RateBillingType = responseData.RateBillingType;
            }

            // The three dates are parsed in order inside one try. If StartDateTime fails to parse,
            // RecordedDate and EndDateTime are skipped and keep their previous values, and the
            // error is swallowed.
            try
            {
                if (!string.IsNullOrEmpty(responseData.StartDateTime))
                {
                    var startdate = ADCConversions.ParseDateTime(responseData.StartDateTime);
                    timer.StartDateTime = startdate;
                }
                if (!string.IsNullOrEmpty(responseData.RecordedDate))
                {
                    var recordeddate = ADCConversions.ParseDateTime(responseData.RecordedDate);
                    timer.RecordedDate = recordeddate;
                }
                if (!string.IsNullOrEmpty(responseData.EndDateTime))
                {
                    var enddate = ADCConversions.ParseDateTime(responseData.EndDateTime);
                    timer.EndDateTime = enddate;
                }
            }
            catch
            {
                // ignored.
            }

            return timer;
        }


    }
}
