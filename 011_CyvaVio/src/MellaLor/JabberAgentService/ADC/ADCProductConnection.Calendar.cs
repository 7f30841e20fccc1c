/*
 * Sends calendar, matter, category and attachment requests to a web service and hands each result
 * back through a Deferred. Each public method wraps its request in an implementation lambda and
 * passes it to Deferred.DoAndRetryAfterFixError together with RetryUnauthorizedADCRequest as the
 * FixError hook. Most of them build a WebServiceCall with CreateWebServiceCall, resolve the
 * resource path with ResourceToUri, and sort the answer in the Send callback. An Unauthorized
 * status becomes an errback carrying a WebServiceCallException. Any other failure resolves
 * normally with a status-only or raw-body result, and an OK answer goes to a private processing
 * helper. Upload and delete hand the work to ADCCalDavItemUpload and ADCCalDavItemDelete.
 */
namespace MellaLor.JabberAgentService.ADC
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using System.Net;
	using System.Text;
	using CyvaVio.Desktop.Agent;
	using CyvaVio.Desktop.Agent.ADC;
	using CyvaVio.Desktop.Agent.ADC.Calendars;
	using MellaLor.Utilities;
	using MellaLor.Utilities.Helpers;
	using MellaLor.Utilities.ElvoLix.Calendar;

    public partial class ADCProductConnection : IADCResourceProvider
	{
		/// <summary>
		/// Fetches the recent matters for a resource. The Deferred it returns reports an
		/// Unauthorized status as an error and every other outcome as a MattersResponse whose
		/// StatusCode tells the caller whether data came back.
		/// </summary>
		public Deferred<MattersResponse> GetRecentMatters(RecentMattersRequest request)
		{
		    // The lambda creates a new Deferred and a new WebServiceCall each time it runs. A
		    // repeated run therefore never reuses state from an earlier attempt.
		    Deferred<MattersResponse>.Implementation implementation = () =>
		        {
		            var returnTask = new Deferred<MattersResponse>();

		            try
		            {
		                // The query is added only for a positive Count. For Count 10 the URL ends
		                // in "?count=10"; for 0 or a negative value the resource URI is used
		                // unchanged.
		                string count = request.Count > 0 ? string.Format("?count={0}", request.Count) : string.Empty;
		                WebServiceCall call = CreateWebServiceCall();
		                call.Method = "GET";
		                call.Url = string.Format("{0}{1}", ResourceToUri(request.ResourcePath).AbsoluteUri, count);

		                call.Send(response =>
		                    {
		                        // A connectivity failure counts as an error even when the status
		                        // code reads OK, so both conditions lead here.
		                        if (response.ConnectivityFailure != ConnectivityFailure.None || response.StatusCode != HttpStatusCode.OK)
		                        {
			                        Agent.Logger.ErrorFormat("Error getting Recent Matters: {0}", response.StatusMessage);
		                            var matters = new MatterList { StatusCode = response.StatusCode };

		                            // Only Unauthorized is raised as an errback, because that is
		                            // the error path the FixError hook passed to
		                            // DoAndRetryAfterFixError sees. Every other failure resolves
		                            // with an empty MatterList that carries the status code.
		                            if (response.StatusCode == HttpStatusCode.Unauthorized)
		                            {
		                                returnTask.DoErrbacks(
		                                    new DeferredError<MattersResponse>(new WebServiceCallException(
		                                        Context.ResourceManager.GetResourceTranslation("DAV.Agent.ADCProductConnection.GetRecentMatters"),
		                                        response)));
		                                return;
		                            }

		                            returnTask.DoCallbacks(new DeferredResult<MattersResponse>(new MattersResponse { Matters = matters, StatusCode = response.StatusCode }));
		                            return;
		                        }

		                        try
		                        {
		                            // RecentMatterProcessing already swallows parse errors. This
		                            // catch handles whatever escapes it, and still resolves the
		                            // Deferred with an empty list so the caller is never left
		                            // waiting.
		                            MattersResponse processedResponse = RecentMatterProcessing(response, request.Client);
		                            returnTask.DoCallbacks(new DeferredResult<MattersResponse>(processedResponse));
		                        }
		                        catch (Exception e)
		                        {
			                        Agent.Logger.Error("Error getting Recent Matters: {0}", e);
		                            var matters = new MatterList { StatusCode = response.StatusCode };
		                            returnTask.DoCallbacks(new DeferredResult<MattersResponse>(new MattersResponse { Matters = matters, StatusCode = response.StatusCode }));
		                        }
		                    });
		            }
		            catch (Exception e)
		            {
			            // Reached when building or sending the call throws before any response
			            // exists. That is reported as an errback with the original exception.
			            Agent.Logger.Error("Error getting Recent Matters: {0}", e);
		                returnTask.DoErrbacks(new DeferredError<MattersResponse>(e));
		            }
		            return returnTask;
		        };

		    // The generic method group is converted to the FixError delegate for this response
		    // type.
		    Deferred<MattersResponse>.FixError fixError = RetryUnauthorizedADCRequest<MattersResponse>;
		    return Deferred<MattersResponse>.DoAndRetryAfterFixError(implementation, fixError);
		}

		/// <summary>
		/// Fetches the category list for a resource. It follows the same error split as
		/// GetRecentMatters: Unauthorized becomes an errback, other failures resolve with a
		/// status-only result, and OK goes to CategoriesDavProcessing.
		/// </summary>
		public Deferred<CategoriesDavResponse> GetCategories(CategoriesDavRequest request)
		{
		    Deferred<CategoriesDavResponse>.Implementation implementation = () =>
		        {
		            var returnTask = new Deferred<CategoriesDavResponse>();
                    
		            try
		            {
                        WebServiceCall call = CreateWebServiceCall();
		                call.Method = "GET";
		                // The absolute URI is trimmed of surrounding whitespace before it is used
		                // as the URL.
		                call.Url = ResourceToUri(request.ResourcePath).AbsoluteUri.Trim();

		                call.Send(response =>
		                {
		                    if (response.ConnectivityFailure != ConnectivityFailure.None || response.StatusCode != HttpStatusCode.OK)
		                    {
		                        Agent.Logger.ErrorFormat("Error getting Categories: {0}", response.StatusMessage);
		                        var categories = new CategoriesDavList { StatusCode = response.StatusCode };

		                        if (response.StatusCode == HttpStatusCode.Unauthorized)
		                        {
		                            returnTask.DoErrbacks(
		                                new DeferredError<CategoriesDavResponse>(new WebServiceCallException(
		                                    Context.ResourceManager.GetResourceTranslation("DAV.Agent.ADCProductConnection.GetRecentMatters"),
		                                    response)));
		                            return;
		                        }

		                        returnTask.DoCallbacks(new DeferredResult<CategoriesDavResponse>(new CategoriesDavResponse { Categories = categories, StatusCode = response.StatusCode }));
		                        return;
		                    }

		                    try
		                    {
		                        CategoriesDavResponse processedResponse = CategoriesDavProcessing(response);
		                        returnTask.DoCallbacks(new DeferredResult<CategoriesDavResponse>(processedResponse));
		                    }
		                    catch (Exception e)
		                    {
		                        Agent.Logger.Error("Error getting Categories.", e);
		                        // When processing throws, the fallback response has only a
		                        // StatusCode and its Categories is left unset, unlike the failure
		                        // path above, which supplies an empty list.
		                        returnTask.DoCallbacks(new DeferredResult<CategoriesDavResponse>(new CategoriesDavResponse { StatusCode = response.StatusCode }));
		                    }
		                });
		            }
		            catch (Exception e)
		            {
			            Agent.Logger.Error("Error getting Categories.", e);
		                returnTask.DoErrbacks(new DeferredError<CategoriesDavResponse>(e));
		            }
		            return returnTask;
		        };

		    Deferred<CategoriesDavResponse>.FixError fixError = RetryUnauthorizedADCRequest<CategoriesDavResponse>;
		    return Deferred<CategoriesDavResponse>.DoAndRetryAfterFixError(implementation, fixError);
		}

		/// <summary>
		/// Parses a MatterListData body and maps each entry through CreateMatter. An exception
		/// during parsing or mapping is swallowed, and the list built so far is returned. For
		/// example, if the third entry throws, the first two are kept and StatusCode still reflects
		/// the HTTP status.
		/// </summary>
		private MattersResponse MatterProcessing(WebServiceCallResponse response, string clientName)
		{
			var matterResponse = new MattersResponse { Matters = new MatterList { StatusCode = response.StatusCode } };
			matterResponse.StatusCode = response.StatusCode;
			try
			{
                var matterListData = response.GetResponse<MatterListData>(null, null);
                foreach (var matter in matterListData.MatterDataList)
                {
                    matterResponse.Matters.Add(this.CreateMatter(matter, clientName));
                }
			}
			catch
			{
			}
			return matterResponse;
		}

		/// <summary>
		/// Parses the recent-matters body into a MattersResponse. On a parse failure it returns
		/// whatever entries were already added, with the HTTP status attached.
		/// </summary>
		private MattersResponse RecentMatterProcessing(WebServiceCallResponse response, string clientName)
		{
			// DoesAggregate is true whenever clientName differs from the empty string. A null
			// clientName therefore also sets it.
			var recentMatterResponse = new MattersResponse { Matters = new MatterList { StatusCode = response.StatusCode, DoesAggregate = clientName != string.Empty } };
			recentMatterResponse.StatusCode = response.StatusCode;
			try
			{
                var recentMatterListData = response.GetResponse<MatterListData>(null, null);
                // An empty list from the server is turned into a single placeholder Matter that
                // holds only the client name. A successful parse therefore always yields at least
                // one entry.
                if (recentMatterListData.MatterDataList.Count() == 0)
                {
                    recentMatterResponse.Matters.Add(this.CreateMatter(null, clientName));
                }
                else
                {
                    foreach (var recentMatter in recentMatterListData.MatterDataList)
                    {
			            recentMatterResponse.Matters.Add(CreateMatter(recentMatter, clientName));
                    }
                }
			}
			catch
			{
			}
			return recentMatterResponse;
		}

		/// <summary>
		/// Builds a Matter from server data. A null input gives a placeholder that has only the
		/// client name, empty strings elsewhere, and IsClosed false.
		/// </summary>
		private Matter CreateMatter(MatterData matter, string clientName)
		{
		    if (matter == null)
		    {
                return new Matter("", clientName, "", "", "", "", false, "");
		    }

		    var naturalMatterName = WindowsOSHelper.CleanName(matter.MatterName);
			// The server's own client name takes precedence. The caller-supplied clientName is
			// used only when the server's value is null or empty, and the chosen name goes through
			// CleanName either way.
			var clientDisplayName = WindowsOSHelper.CleanName(string.IsNullOrEmpty(matter.ClientName) ? clientName : matter.ClientName);
		    // The first constructor argument is always passed as an empty string in this code.
		    return new Matter("", clientDisplayName, matter.ClientId, naturalMatterName, matter.MatterId, matter.MatterUrl, matter.IsClosed, matter.ClientType);
		}

		/// <summary>
		/// Maps a CategoriesListData body into a CategoriesDavResponse. As with the matter helpers,
		/// any parse exception is swallowed and the partial result is returned.
		/// </summary>
		private CategoriesDavResponse CategoriesDavProcessing(WebServiceCallResponse response)
        {
            var categoriesDavResponse = new CategoriesDavResponse { Categories = new CategoriesDavList { StatusCode = response.StatusCode } };
            categoriesDavResponse.StatusCode = response.StatusCode;
            try
            {
                var categoriesDavListData = response.GetResponse<CategoriesListData>(null, null);
                // An empty list produces one entry whose four fields are all empty strings. The
                // foreach below then adds nothing, so the caller receives exactly one blank
                // category.
                if (categoriesDavListData.CategoriesDataList.Count() == 0)
	            {
                    categoriesDavResponse.Categories.Add(new CategoriesDav(string.Empty, string.Empty, string.Empty, string.Empty));
	            }

	            foreach (var categoriesData in categoriesDavListData.CategoriesDataList)
                {
                    categoriesDavResponse.Categories.Add(new CategoriesDav(categoriesData.Id, categoriesData.Name, categoriesData.Color, categoriesData.Scope));
                }
            }
            catch
            {
            }
            return categoriesDavResponse;
        }

		/// <summary>
		/// A parameterless delegate type, so the chunk-reading lambda in EventProcessing can hold a
		/// reference to itself and start the next read.
		/// </summary>
		private delegate void asyncReader();

		/// <summary>
		/// Reads the calendar body asynchronously in 4 KB chunks, decoding it as UTF-8 as it goes.
		/// It resolves the given Deferred with the full text at end of stream, or fails it if a
		/// read throws. The method returns as soon as the first read starts.
		/// </summary>
		private void EventProcessing(WebServiceCallResponse response, bool namedPipe, Deferred<CalDavGetResponse> deferred)
		{
		    // The response has to outlive the Send callback that calls this method, because the
		    // reads complete later. This method disposes response.Response itself on both the
		    // success path and the error path.
		    response.DelayDisposal = true;
			var response_stream = response.GetResponseBodyStream();
		    var stringBuilder = new StringBuilder();
		    var buffer = new byte[4 * 1024];
		    // A Decoder keeps incomplete multi-byte sequences between calls. A character whose
		    // bytes are split across two 4 KB chunks therefore still decodes correctly instead of
		    // turning into replacement characters.
		    var decoder = Encoding.UTF8.GetDecoder();
		    // Sized with GetMaxCharCount for one full buffer, so a single GetChars call cannot
		    // overflow the array, even with bytes carried over from the previous chunk.
		    var chars = new char[Encoding.UTF8.GetMaxCharCount(buffer.Length)];
		    // Assigned null first because C# does not allow a lambda to refer to a local that is
		    // still being initialised. The second assignment lets the lambda call itself.
		    asyncReader asyncRead = null;
		    asyncRead = () =>
		        {
		            var read = asyncRead;
		            response_stream.BeginRead(buffer, 0, buffer.Length,
		                ar =>
		                    {
		                        int bytesRead;
		                        try
		                        {
		                            // EndRead throws the error of a failed read. The catch closes
		                            // the stream, disposes the response and fails the Deferred,
		                            // and no further read is started.
		                            bytesRead = response_stream.EndRead(ar);
		                        }
		                        catch (Exception e)
		                        {
		                            Agent.Logger.Error("Error getting calendar events.", e);
		                            response_stream.Close();
		                            ((IDisposable)response.Response).Dispose();
		                            deferred.DoErrbacks(new DeferredError<CalDavGetResponse>(e));
		                            return;
		                        }
		                        // Zero bytes read means the end of the stream.
		                        if (bytesRead == 0)
		                        {
		                            // Calling GetChars with an empty range and flush set to true
		                            // emits any bytes still held by the decoder before the text is
		                            // finished.
		                            stringBuilder.Append(chars, 0, decoder.GetChars(buffer, 0, 0, chars, 0, true));
		                            response_stream.Close();
		                            ((IDisposable)response.Response).Dispose();
		                            var calResult = new CalDavGetResponse(stringBuilder.ToString(), (int)response.StatusCode, namedPipe);
		                            deferred.DoCallbacks(new DeferredResult<CalDavGetResponse>(calResult));
		                            return;
		                        }
		                        // Decodes only the bytes actually read in this chunk. The read
		                        // callback then starts the next BeginRead, so the chunks are read
		                        // one after another until EndRead returns 0.
		                        stringBuilder.Append(chars, 0, decoder.GetChars(buffer, 0, bytesRead, chars, 0));
		                        if (read != null)
		                        {
		                            read();
		                        }
		                    }, null);
		        };
            asyncRead();
		}

		/// <summary>
		/// Reads the whole attachment body into memory and hex-encodes it. BitConverter.ToString
		/// gives "0A-FF" for bytes 0x0A, 0xFF, and removing the dashes leaves "0AFF", which is two
		/// upper-case hex digits per byte. An empty body gives an empty string.
		/// </summary>
		private CalDavDownloadAttachmentResponse AttachmentProcessing(WebServiceCallResponse response, bool namedPipe)
		{
            var stream = response.GetResponseBodyStream();
		    byte[] binResponse = null;
		    using (var ms = new System.IO.MemoryStream())
		    {
		        stream.CopyTo(ms);
		        binResponse = ms.ToArray();
		    }

		    var attachmentResponse = new CalDavDownloadAttachmentResponse(BitConverter.ToString(binResponse).Replace("-", ""), (int) response.StatusCode, namedPipe);

			return attachmentResponse;
		}

		/// <summary>
		/// The resolved absolute URI is set on the object returned by Clone, and that object is
		/// what the upload receives. The same internalRequest is handed to every attempt that
		/// DoAndRetryAfterFixError makes.
		/// </summary>
		public Deferred<CalDavSendResponse> UploadCalDavItem(CalDavSendRequest request)
		{
			var internalRequest = request.Clone();
			internalRequest.ResourcePath = ResourceToUri(request.ResourcePath).AbsoluteUri;
            // The WebServiceCallFactory wraps CreateWebServiceCall so that ADCCalDavItemUpload can
            // create its calls itself.
            var deferred = Deferred<CalDavSendResponse>.DoAndRetryAfterFixError(() => ADCCalDavItemUpload.StartUpload(new WebServiceCallFactory(CreateWebServiceCall), internalRequest), this.RetryUnauthorizedADCRequest);
		    return deferred;
		}

        /// <summary>
        /// Deletes a calendar item. It resolves the path in the same way as UploadCalDavItem and
        /// passes CreateWebServiceCall straight to ADCCalDavItemDelete.
        /// </summary>
        public Deferred<bool> DeleteCalDavItem(CalDavFilePaths request)
		{
			var internalRequest = request.Clone();
			internalRequest.ResourcePath = ResourceToUri(request.ResourcePath).AbsoluteUri;
            return Deferred<bool>.DoAndRetryAfterFixError(() => ADCCalDavItemDelete.StartDelete(internalRequest, CreateWebServiceCall), this.RetryUnauthorizedADCRequest);
		}

        /// <summary>
        /// Downloads an attachment from the URL carried in the request. The URL is used as given
        /// and does not go through ResourceToUri.
        /// </summary>
        public Deferred<CalDavDownloadAttachmentResponse> DownloadCalendarAttachment(CalDavDownloadAttachmentRequest request)
        { 
            var internalRequest = request.Clone();
            return Deferred<CalDavDownloadAttachmentResponse>.DoAndRetryAfterFixError(() =>
		        {
		            var returnTask = new Deferred<CalDavDownloadAttachmentResponse>();
                    
		            try
		            {
		                var call = CreateWebServiceCall();
		                call.Method = "GET";
		                call.Url = internalRequest.URL;

		                call.Send(response =>
		                {
		                    if (response.ConnectivityFailure != ConnectivityFailure.None || response.StatusCode != HttpStatusCode.OK)
		                    {
			                    Agent.Logger.ErrorFormat("Error getting Calendar attachment: {0}", response.StatusMessage);
		                        if (response.StatusCode == HttpStatusCode.Unauthorized)
		                        {
		                            returnTask.DoErrbacks(
		                                new DeferredError<CalDavDownloadAttachmentResponse>(new WebServiceCallException(
		                                    Context.ResourceManager.GetResourceTranslation("DAV.Agent.ADCProductConnection.DownloadCalendarAttachment"),
		                                    response)));
		                            return;
		                        }

                                // For a failure other than Unauthorized, the raw body text is
                                // returned with the status code instead of hex data. The caller
                                // has to check the status before decoding.
                                returnTask.DoCallbacks(new DeferredResult<CalDavDownloadAttachmentResponse>(new CalDavDownloadAttachmentResponse(response.GetResponseBodyString(), (int)response.StatusCode, request.NamedPipe)));
		                        return;
		                    }

		                    try
		                    {
		                        CalDavDownloadAttachmentResponse processedResponse = AttachmentProcessing(response, request.NamedPipe);
		                        returnTask.DoCallbacks(new DeferredResult<CalDavDownloadAttachmentResponse>(processedResponse));
		                    }
		                    catch (Exception e)
		                    {
			                    Agent.Logger.Error("Error getting calendar attachment.", e);
                                // If hex-encoding the body throws, the result falls back to the
                                // body read as a string, with the same status code.
                                returnTask.DoCallbacks(new DeferredResult<CalDavDownloadAttachmentResponse>(new CalDavDownloadAttachmentResponse(response.GetResponseBodyString(), (int)response.StatusCode, request.NamedPipe)));
		                    }
		                });
		            }
		            catch (Exception e)
		            {
			            Agent.Logger.Error("Error getting calendar attachment.", e);
		                returnTask.DoErrbacks(new DeferredError<CalDavDownloadAttachmentResponse>(e));
		            }
		            return returnTask;
		        }, this.RetryUnauthorizedADCRequest);
        }


		/// <summary>
		/// The IANA (Olson) id of the machine's time zone, sent as UserTimeZone. Mono on Linux
		/// already names zones that way; an id that is not an IANA name (a Windows id, or Mono's
		/// "Local" when the zone is unknown) becomes the fixed-offset Etc/GMT zone of the current
		/// offset, whose sign is inverted by convention (UTC+2 is Etc/GMT-2).
		/// </summary>
		private static string GetOlsonTimezoneId()
		{
			var local = TimeZoneInfo.Local;
			if (local.Id.Contains("/") || local.Id == "UTC")
			{
				return local.Id;
			}

			// The offset is taken at the current moment, so daylight saving time changes which Etc
			// zone is returned.
			var offset = local.GetUtcOffset(DateTime.UtcNow);
			// Etc/GMT zones exist only for whole hours. An offset such as UTC+5:30 (Minutes 30) or
			// UTC-3:30 (Minutes -30) therefore falls back to Etc/UTC, as does a zero offset.
			if (offset == TimeSpan.Zero || offset.Minutes != 0)
			{
				return "Etc/UTC";
			}
			// Worked example: at an offset of -5 hours, Hours is -5, so the sign is "+" and the
			// absolute value is 5, giving "Etc/GMT+5".
			return string.Format("Etc/GMT{0}{1}", offset.Hours > 0 ? "-" : "+", Math.Abs(offset.Hours));
		}

		/// <summary>
		/// Fetches calendar items for a resource. The body is streamed in through EventProcessing,
		/// so the Deferred resolves only after the whole body has been read, which can be well
		/// after the Send callback has returned.
		/// </summary>
		public Deferred<MellaLor.Utilities.ElvoLix.Calendar.CalDavGetResponse> GetCalendarItems(CalDavGetRequest request)
		{
			var internalRequest = request.Clone();
			internalRequest.ResourcePath = ResourceToUri(request.ResourcePath).AbsoluteUri;
            return Deferred<CalDavGetResponse>.DoAndRetryAfterFixError(() =>
		        {
		            var returnTask = new Deferred<CalDavGetResponse>();

		            try
		            {
		                WebServiceCall call = CreateWebServiceCall();
		                call.ContentType = "application/xml";
		                call.Method = "GET";
		                call.Url = internalRequest.ResourcePath;
		                // The headers are rebuilt on every attempt, so the UserTimeZone value is
		                // recomputed for each run.
		                call.Headers = new Dictionary<string, string>() { 
					        { "X-ATTACHMENT-LINK", "true" },
						    { "UserTimeZone", GetOlsonTimezoneId() }
					    };

		                call.Send(response =>
		                    {
		                        if (response.ConnectivityFailure != ConnectivityFailure.None || response.StatusCode != HttpStatusCode.OK)
		                        {
		                            Agent.Logger.ErrorFormat("Error getting Calendar items: {0}", response.StatusMessage);
		                            if (response.StatusCode == HttpStatusCode.Unauthorized)
		                            {
		                                returnTask.DoErrbacks(
		                                    new DeferredError<CalDavGetResponse>(new WebServiceCallException(
		                                        Context.ResourceManager.GetResourceTranslation("DAV.Agent.ADCProductConnection.GetCalendarItems"),
		                                        response)));
		                                return;
		                            }

		                            // For a failure other than Unauthorized, the body text is
		                            // returned as the result together with the numeric status
		                            // code.
		                            returnTask.DoCallbacks(new DeferredResult<CalDavGetResponse>(new CalDavGetResponse(response.GetResponseBodyString(), (int)response.StatusCode, request.NamedPipe)));
		                            return;
		                        }

						        try
		                        {
                                    // EventProcessing resolves returnTask later, from its own read
                                    // callbacks, and nothing is resolved here on the success path.
                                    EventProcessing(response, request.NamedPipe, returnTask);
		                        }
		                        catch (Exception e)
		                        {
			                        Agent.Logger.Error("Error getting calendar events.", e);
		                            // Covers exceptions that EventProcessing throws before its
		                            // first asynchronous read, for example while opening the body
		                            // stream. In that case the body is returned as a string
		                            // instead.
		                            returnTask.DoCallbacks(new DeferredResult<CalDavGetResponse>(new CalDavGetResponse(response.GetResponseBodyString(), (int)response.StatusCode, request.NamedPipe)));
		                        }
		                    });
		            }
		            catch (Exception e)
		            {
			            Agent.Logger.Error("Error getting calendar events.", e);
		                returnTask.DoErrbacks(new DeferredError<CalDavGetResponse>(e));
		            }
		            return returnTask;
		        }, this.RetryUnauthorizedADCRequest);	  
		}

        /// <summary>
        /// Fetches the events in a date range by calling the resource's "/range" endpoint. The
        /// result carries the body stream, the status code and the X last-modified date from the
        /// response, so the caller can use that date later in a delta request.
        /// </summary>
        public Deferred<CalDavEventsByDateResponse> GetCalendarEventsByDate(CalDavEventsByDateRequest request)
        {
            return Deferred<CalDavEventsByDateResponse>.DoAndRetryAfterFixError(
                new Deferred<CalDavEventsByDateResponse>.Implementation(() =>
                {
                    var deferred = new Deferred<CalDavEventsByDateResponse>();
                    try
                    {
                        var davRequestCall = CreateWebServiceCall();

                        davRequestCall.ContentType = "application/xml";

                        davRequestCall.Method = "GET";
                        // StartDate and EndDate are inserted through string.Format using their
                        // default string forms.
                        string query = string.Format("{0}/range?startDate={1}&endDate={2}", this.ResourceToUri(request.ResourcePath).AbsoluteUri, request.StartDate, request.EndDate);
                        davRequestCall.Url = query;
                        davRequestCall.Headers = new Dictionary<string, string>() {
                            {"X-ATTACHMENT-LINK", "true"},
                            {"UserTimeZone", GetOlsonTimezoneId()}
                        };

                        davRequestCall.Send(new WebServiceCall.ReceiveResponse((response) =>
                        {
                            if (response.ConnectivityFailure != ConnectivityFailure.None || response.StatusCode != HttpStatusCode.OK)
                            {
                                Agent.Logger.ErrorFormat("Error getting Calendar items: {0}", response.StatusMessage);

                                if (response.StatusCode == HttpStatusCode.Unauthorized)
                                {
                                    deferred.DoErrbacks(new DeferredError<CalDavEventsByDateResponse>(
                                        new WebServiceCallException(Context.ResourceManager.GetResourceTranslation("DAV.Agent.ADCProductConnection.GetCalendarItems"), response)));
                                }
                                else
                                {
                                    // A failure other than Unauthorized still resolves
                                    // successfully, with whatever body, status and last-modified
                                    // date the response holds.
                                    deferred.DoCallbacks(new DeferredResult<CalDavEventsByDateResponse>(
                                        new CalDavEventsByDateResponse(response.GetResponseBodyStream(), response.StatusCode, response.GetXLastModifiedDate())));
                                }
                            }
                            else
                            {
                                try
                                {
                                    // The body is read into memory first: the response is disposed when this
                                    // callback returns, and a caller whose callback is added after the answer
                                    // came reads the stream only then.
                                    response.SealResponse();
                                    deferred.DoCallbacks(new DeferredResult<CalDavEventsByDateResponse>(new CalDavEventsByDateResponse(response.GetResponseBodyStream(), response.StatusCode, response.GetXLastModifiedDate())));
                                }
                                catch (Exception ex)
                                {
                                    Agent.Logger.Error("Error getting calendar events.", ex);
                                    deferred.DoCallbacks(new DeferredResult<CalDavEventsByDateResponse>(new CalDavEventsByDateResponse(response.GetResponseBodyStream(), response.StatusCode, response.GetXLastModifiedDate())));
                                }
                            }
                        }));
                    }
                    catch (Exception e)
                    {
                        // Reached when building or sending the call throws. The exception becomes
                        // an errback.
                        deferred.DoErrbacks(new DeferredError<CalDavEventsByDateResponse>(e));
                    }

                    return deferred;
                }),
                new Deferred<CalDavEventsByDateResponse>.FixError(RetryUnauthorizedADCRequest));
        }

        /// <summary>
        /// Fetches the changes in a date range since a given modification time, from the resource's
        /// "/changes" endpoint. Apart from the URL, it works step for step like
        /// GetCalendarEventsByDate.
        /// </summary>
        public Deferred<CalDavEventsDeltaResponse> GetCalendarEventsDelta(CalDavEventsDeltaRequest request)
        {
            return Deferred<CalDavEventsDeltaResponse>.DoAndRetryAfterFixError(
               new Deferred<CalDavEventsDeltaResponse>.Implementation(() =>
               {
                   var localDeferred = new Deferred<CalDavEventsDeltaResponse>();
                   try
                   {
                       var davRequestCall = CreateWebServiceCall();

                       davRequestCall.ContentType = "application/xml";

                       davRequestCall.Method = "GET";
                       // LastModifiedDateTime is the third query parameter. It is inserted through
                       // string.Format in its default string form, like the two dates.
                       string query = string.Format("{0}/changes?startDate={1}&endDate={2}&lastModifiedDateTime={3}", this.ResourceToUri(request.ResourcePath).AbsoluteUri, request.StartDate, request.EndDate, request.LastModifiedDateTime);
                       davRequestCall.Url = query;
                       davRequestCall.Headers = new Dictionary<string, string>() {
                            {"X-ATTACHMENT-LINK", "true"},
                            {"UserTimeZone", GetOlsonTimezoneId()}
                        };

                       davRequestCall.Send(new WebServiceCall.ReceiveResponse((response) =>
                       {
                           if (response.ConnectivityFailure != ConnectivityFailure.None || response.StatusCode != HttpStatusCode.OK)
                           {
                               Agent.Logger.ErrorFormat("Error getting Calendar items: {0}", response.StatusMessage);
                               if (response.StatusCode == HttpStatusCode.Unauthorized)
                               {
                                   localDeferred.DoErrbacks(new DeferredError<CalDavEventsDeltaResponse>(
                                       new WebServiceCallException(Context.ResourceManager.GetResourceTranslation("DAV.Agent.ADCProductConnection.GetCalendarItems"), response)));
                               }
                               else
                               {
                                   localDeferred.DoCallbacks(new DeferredResult<CalDavEventsDeltaResponse>(
                                                               new CalDavEventsDeltaResponse(response.GetResponseBodyStream(), response.StatusCode, response.GetXLastModifiedDate())));
                               }
                           }
                           else
                           {
                               try
                               {
                                   // Read into memory before the response is disposed, as in GetCalendarEventsByDate.
                                   response.SealResponse();
                                   localDeferred.DoCallbacks(new DeferredResult<CalDavEventsDeltaResponse>(
                                                               new CalDavEventsDeltaResponse(response.GetResponseBodyStream(), response.StatusCode, response.GetXLastModifiedDate())));
                               }
                               catch (Exception ex)
                               {
                                   Agent.Logger.Error("Error getting calendar events.", ex);
                                   // When sealing or building the result throws, the Deferred
                                   // still resolves with the response's stream, status and date
                                   // instead of failing.
                                   localDeferred.DoCallbacks(new DeferredResult<CalDavEventsDeltaResponse>(
                                                              new CalDavEventsDeltaResponse(response.GetResponseBodyStream(), response.StatusCode, response.GetXLastModifiedDate())));
                               }
                           }
                       }));
                   }
                   catch (Exception e)
                   {
                       // Unlike the by-date variant, this path logs the exception before raising
                       // the errback.
                       Agent.Logger.Error("Error getting calendar events.", e);
                       localDeferred.DoErrbacks(new DeferredError<CalDavEventsDeltaResponse>(e));
                   }
                   return localDeferred;
               }), 
                new Deferred<CalDavEventsDeltaResponse>.FixError(RetryUnauthorizedADCRequest));
        }
    }
}
