/*
 * Deletes one CalDAV resource with an HTTP DELETE and reports the outcome through a
 * Deferred<bool>. StartDelete checks the paths, builds an instance and starts the call.
 * StartDeleteImpl sends the request with a body stream. When the reply arrives,
 * ProcessDeleteResponse closes that stream and turns the status into a callback with true or into
 * an errback.
 */
using System;
using System.IO;
using System.Net;
using static MellaLor.JabberAgentService.ADC.ADCProductConnection;
using MellaLor.Utilities;
using MellaLor.Utilities.ElvoLix.Calendar;

namespace CyvaVio.Desktop.Agent.ADC.Calendars
{
    public class ADCCalDavItemDelete
    {
        private Stream _fileStream;

        /// <summary>
        /// Empty paths throw at once rather than through the deferred, so callers must handle both
        /// the exception and errbacks.
        /// </summary>
        public static Deferred<bool> StartDelete(CalDavFilePaths request, WebServiceCallFactory callFactory)
        {
            var doneDeferred = new Deferred<bool>();

            if (string.IsNullOrEmpty(request.FileSystemPath) || string.IsNullOrEmpty(request.ResourcePath))
            {
                throw new ArgumentException(string.Format("Invalid argument exception Request:{0}", request), "request");
            }

            var operation = new ADCCalDavItemDelete(request, callFactory, doneDeferred);
            operation.StartDeleteImpl();
            return doneDeferred;
        }

        public string DestinationHttpPath { get; private set; }
        public string VCalString { get; private set; }

        private WebServiceCallFactory _callFactory { get; set; }
        public Deferred<bool> Deferred { get; private set; }

        /// <summary>
        /// VCalString receives FileSystemPath, and that string is what is sent as the request body.
        /// </summary>
        public ADCCalDavItemDelete(CalDavFilePaths resourceHttpPath, WebServiceCallFactory callFactory,
                                   Deferred<bool> deferred)
        {
            DestinationHttpPath = resourceHttpPath.ResourcePath;
            VCalString = resourceHttpPath.FileSystemPath;

            _callFactory = callFactory;
            Deferred = deferred;
        }

        public void StartDeleteImpl()
        {
            try
            {
                var serviceCall = _callFactory();
                serviceCall.Method = "DELETE";
                serviceCall.ContentType = "text/calendar; charset=UTF-8";
                serviceCall.Url = DestinationHttpPath;

                _fileStream = GenerateStreamFromString(VCalString);

                // The stream stays open until ProcessDeleteResponse closes it, so the body stays
                // readable for the whole send.
                serviceCall.Send(response => ProcessDeleteResponse(response), _fileStream);
            }
            catch (Exception exception)
            {
                var failureMessage = string.Format(Context.ResourceManager.GetResourceTranslation(
                    "DAV.Agent.ADCCalDavItemDelete.LoadResourceProvider.ExceptionDelete"),
                                                     DestinationHttpPath);
                var deferredError = new DeferredError<bool>(new DeferredExecutionException(failureMessage, exception));
                Deferred.DoErrbacks(deferredError);
            }
        }

        public void ProcessDeleteResponse(WebServiceCallResponse response)
        {
            _fileStream.Close();
            // Only 204 No Content counts as success; any other status, including 200, is an error.
            // Connectivity failure is checked before 403, so it takes precedence.
            if (response.StatusCode == HttpStatusCode.NoContent)
            {
                Deferred.DoCallbacks(new DeferredResult<bool>(true));
            }
            else
            {
                if (response.ConnectivityFailure != ConnectivityFailure.None)
                {
                    Deferred.DoErrbacks(new WebServiceCallException(
                       Context.ResourceManager.GetResourceTranslation(
                           "DAV.Agent.ADCCalDavItemDelete.LoadResourceProvider.ExceptionConnectivity"), response));
                }
                else if (response.StatusCode == HttpStatusCode.Forbidden)
                {
                    Deferred.DoErrbacks(new WebServiceCallException(
                           Context.ResourceManager.GetResourceTranslation(
                                "DAV.Agent.ADCCalDavItemDelete.LoadResourceProvider.ExceptionForbidden"), response));
                }
                else
                {
                    // Unlike the two cases above, this error does not carry the response.
                    Deferred.DoErrbacks(new DeferredExecutionException(
                        Context.ResourceManager.GetResourceTranslation(
                           "DAV.Agent.ADCCalDavItemDelete.LoadResourceProvider.ExceptionRequest")));
                }
            }
        }

        /// <summary>
        /// StreamWriter built this way writes UTF-8 without a byte-order mark, matching the
        /// declared charset. The writer is flushed but not disposed, because disposing it would
        /// close the stream. Position is reset so reading starts at the first byte.
        /// </summary>
        public Stream GenerateStreamFromString(string s)
        {
            var stream = new MemoryStream();
            var writer = new StreamWriter(stream);
            writer.Write(s);
            writer.Flush();
            stream.Position = 0;
            return stream;
        }
    }
}
