/*
 * Uploads one iCalendar item to a CalDAV resource and reports the outcome through a Deferred.
 * StartUpload checks the request, builds a private instance holding the factory, request and
 * deferred, and calls StartUploadImpl, which streams the content and sends it as POST or PUT. The
 * WebServiceResponse callback closes that stream and maps the HTTP result to callbacks or
 * errbacks. Failures thrown either at start or in the callback are logged and delivered as
 * errbacks, not thrown to the caller.
 */
using System;
using System.IO;
using System.Net;
using static MellaLor.JabberAgentService.ADC.ADCProductConnection;
using MellaLor.Utilities;
using MellaLor.Utilities.ElvoLix.Calendar;
using System.Diagnostics.CodeAnalysis;
using System.Text.RegularExpressions;
using Context = MellaLor.Utilities.Context;

namespace CyvaVio.Desktop.Agent.ADC.Calendars
{
    /// <summary>
    /// Handles the upload of a caldav item using the Frontier's caldav
    /// implementation
    /// </summary>
    public class ADCCalDavItemUpload
    {
        /// <summary>
        /// Starts the upload.
        /// </summary>
        /// <param name="callFactory">The call factory.</param>
        /// <param name="request">The request. Null values are not acceptable for the request</param>
        /// <returns></returns>
        public static Deferred<CalDavSendResponse> StartUpload(WebServiceCallFactory callFactory, CalDavSendRequest request)
        {
            // Created before the try so the catch below can report any failure through it; the
            // caller always gets this deferred back.
            var deferred = new Deferred<CalDavSendResponse>();
            try
            {
                if (request == null)
                {
                    throw new ArgumentNullException("request");
                }
                // Empty content or an empty path is rejected as well as null, so StartUploadImpl
                // can rely on both being present.
                if (String.IsNullOrEmpty(request.CalendarContent) || String.IsNullOrEmpty(request.ResourcePath))
                {
                    throw new ArgumentException(String.Format("Invalid argument exception Request:{0}", request), "request");
                }
                var uploader = new ADCCalDavItemUpload(callFactory, request, deferred);
                uploader.StartUploadImpl();
            }
            catch (Exception ex)
            {
                Context.Current.Logger.Error("Failure uploading.", ex);
                // The translated message is formatted with the calendar content, or an empty
                // string when the request itself was null.
                string message = String.Format(Context.ResourceManager.GetResourceTranslation("DAV.Agent.ADCCalDavItemUpload.StartUpload.Exception"),
                                                           request == null ? "" : request.CalendarContent);
                var error = new DeferredError<CalDavSendResponse>(new DeferredExecutionException(message, ex));
                deferred.DoErrbacks(error);
            }
            return deferred;
        }

        private enum UploadAction
        {
            Create,
            Update
        }
        /// <summary>
        /// Only filled for a Create, so an Update reports Id and XUid as empty strings.
        /// </summary>
        private String _eventId = "";
        private String _xuid = "";
        private DateTime lastModified = new DateTime();
        private String _verb = "";
        private readonly WebServiceCallFactory _callFactory;
        /// <summary>
        /// Opened in StartUploadImpl and closed first thing in WebServiceResponse.
        /// </summary>
        private Stream _fileStream;
        private readonly Deferred<CalDavSendResponse> _deferred;
        private readonly CalDavSendRequest _request;
        private UploadAction _uploadAction;
        /// <summary>
        /// Private: instances are only made by StartUpload, after its argument checks.
        /// </summary>
        [ExcludeFromCodeCoverage]
        private ADCCalDavItemUpload(WebServiceCallFactory callFactory, CalDavSendRequest request,
                                    Deferred<CalDavSendResponse> deferred)
        {
            _callFactory = callFactory;
            _deferred = deferred;
            _request = request;
        }

        private void StartUploadImpl()
        {
            //open file for upload
            _fileStream = GenerateStreamFromString(_request.CalendarContent);
            //caldav Item to Ical format
            const string s = @"^X-UID:(?<uid>[\w-]+)";
            // Multiline lets ^ match at each line start, so a line like X-UID:abc-1 anywhere in
            // the content selects Update and PUT; without one the item is created with POST.
            Regex rg = new Regex(s, RegexOptions.Multiline);

            Match match = rg.Match(_request.CalendarContent);
            if (match.Success)
            {
                _uploadAction = UploadAction.Update;
                _verb = "PUT";
            }
            else
            {
                _uploadAction = UploadAction.Create;
                _verb = "POST";
            }

            //A matter may or may not be there. Only add matter ID if exists
            string matterPath = "";
            // Only null is tested; any other MatterID is appended after a slash, e.g. ResourcePath
            // cal with MatterID 7 gives cal/7.
            if (_request.MatterID != null)
            {
                matterPath = _request.ResourcePath + "/" + _request.MatterID;
            }
            else
            {
                matterPath = _request.ResourcePath;
            }
            WebServiceCall request = _callFactory.Invoke();
            request.Method = _verb;
            // The UTF-8 charset matches the StreamWriter default encoding used in
            // GenerateStreamFromString.
            request.ContentType = "text/calendar; charset=UTF-8";

            request.Url = matterPath;
            request.Send(WebServiceResponse, _fileStream);
        }

        private void WebServiceResponse(WebServiceCallResponse response)
        {
            try
            {
                // Closed before anything else so the stream is released on every branch, including
                // the exceptions caught below.
                _fileStream.Close();
                using (HttpWebResponse httpResponse = response.Response)
                {
                    CalDavSendResponse _uploadResponse;
                    if (response.IsSuccessful)
                    {
                        // A missing header gives DateTime.MinValue; an unparsable one throws and
                        // ends in the catch as an errback.
                        lastModified = Convert.ToDateTime(response.Headers[HttpResponseHeader.LastModified]);
                        if (_uploadAction == UploadAction.Create)
                        {
                            _eventId = response.Headers[HttpResponseHeader.ETag];
                            _xuid = response.Headers["X-UID"];

                            // A Create answered without an ETag is turned into an errback by this
                            // throw and the catch below.
                            if (string.IsNullOrEmpty(_eventId))
                            {
                                throw new Exception("invalid UID returned");
                            }
                        }
                        _uploadResponse = new CalDavSendResponse()
                        {
                            Id = _eventId,
                            XUid = _xuid,
                            StatusCode = Convert.ToInt32(response.StatusCode),
                            LastModified = lastModified
                        };
                        _deferred.DoCallbacks(_uploadResponse);
                    }
                    else if (response.ConnectivityFailure != ConnectivityFailure.None)
                    {
                        // Connectivity failures are checked before status codes, so 403 and 412
                        // are only considered when the server replied.
                        _deferred.DoErrbacks(
                        new WebServiceCallException(Context.ResourceManager.GetResourceTranslation("DAV.Agent.ADCCalDavItemUpload.WebServiceResponse.ExceptionConnectivity"), response));
                    }
                    else if (response.StatusCode == HttpStatusCode.Forbidden)
                    {
                        _deferred.DoErrbacks(
                            new WebServiceCallException(Context.ResourceManager.GetResourceTranslation("DAV.Agent.ADCCalDavItemUpload.WebServiceResponse.ExceptionPermission"), response));
                    }
                    else if (response.StatusCode == HttpStatusCode.PreconditionFailed)
                    {
                        // A 412 goes through the success path with only StatusCode set, so callers
                        // must check StatusCode to tell it from a real success.
                        _uploadResponse = new CalDavSendResponse()
                        {
                            StatusCode = Convert.ToInt32(response.StatusCode)
                        };
                        _deferred.DoCallbacks(_uploadResponse);
                    }
                    else
                    {
                        _deferred.DoErrbacks(
                            new WebServiceCallException(Context.ResourceManager.GetResourceTranslation("DAV.Agent.ADCCalDavItemUpload.WebServiceResponse.ExceptionGeneral"), response));
                    }
                }
            }
            catch (Exception ex)
            {
                Context.Current.Logger.Error("Failure uploading.", ex);
                string message = String.Format(Context.ResourceManager.GetResourceTranslation("DAV.Agent.ADCCalDavItemUpload.StartUpload.Exception"), 
                    _request == null ? "" : _request.CalendarContent);
                var error = new DeferredError<CalDavSendResponse>(new DeferredExecutionException(message, ex));
                _deferred.DoErrbacks(error);
            }
        }

        /// <summary>
        /// The writer is flushed but not disposed, because disposing a StreamWriter closes the
        /// MemoryStream under it.
        /// </summary>
        public Stream GenerateStreamFromString(string s)
        {
            var stream = new MemoryStream();
            var writer = new StreamWriter(stream);
            writer.Write(s);
            writer.Flush();
            // Rewinding to 0 lets Send read the content from its start instead of from the end.
            stream.Position = 0;
            return stream;
        }
    }
}
