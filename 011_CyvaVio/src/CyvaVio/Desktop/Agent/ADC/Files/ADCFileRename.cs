/*
 * Renames a file on the web server by sending an HTTP MOVE request with a Rename header, and
 * reports the result through a Deferred<FileRenameResponse>. StartADCRequest is the entry point.
 * It creates an instance, whose constructor makes the Deferred, and calls Start, which sends the
 * request and returns that Deferred. ResponseCallback later settles it with a successful
 * FileRenameResponse or an error.
 */
namespace CyvaVio.Desktop.Agent.ADC.Files
{
    using System;
    using System.Collections.Generic;
    using System.Net;

    using static MellaLor.JabberAgentService.ADC.ADCProductConnection;
    using MellaLor.Utilities;
    using MellaLor.Utilities.ElvoLix.Files;

    public class ADCFileRename
    {
        private readonly FileRenameRequest _request;
        private readonly WebServiceCallFactory _callFactory;
        /// <summary>
        /// The Deferred handed out by Start and settled by Start's catch or by ResponseCallback.
        /// </summary>
        private readonly Deferred<FileRenameResponse> _deferred;

        [System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
        public ADCFileRename(FileRenameRequest request, WebServiceCallFactory callFactory)
        {
            this._request = request;
            this._callFactory = callFactory;
            this._deferred = new Deferred<FileRenameResponse>();
        }

        [System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
        public static Deferred<FileRenameResponse> StartADCRequest(FileRenameRequest request, WebServiceCallFactory callFactory)
        {
            // Any exception here, including the null check below, is returned as a new Deferred
            // that already carries the error, so callers get a Deferred back rather than an
            // exception.
            try
            {
                if (ReferenceEquals(request, null))
                {
                    throw new ArgumentNullException("request");
                }
                var instance = new ADCFileRename(request, callFactory);
                return instance.Start();
            }
            catch (Exception e)
            {
                Deferred<FileRenameResponse> d = new Deferred<FileRenameResponse>();
                d.DoErrbacks(new DeferredExecutionException(e));
                return d;
            }
        }


        public Deferred<FileRenameResponse> Start()
        {
            try
            {
                // The Rename value is the requested name with en dashes replaced by hyphens and,
                // unlike the move, no path stripping. A null NewFileName throws here and is
                // reported through the catch.
                var headers = new Dictionary<string, string>
                {
                    { 
                        "Overwrite", this._request.Overwrite ? "T" : "F" 
                    },
                    {
                        "Destination", this._request.SourceFile
                    },
                    {
                        "Rename", this._request.NewFileName.Replace('–','-')
                    }
                };
                var call = this._callFactory();
                call.Method = "MOVE";
                call.Url = this._request.SourceFile;
                call.Headers = headers;
                call.Send(this.ResponseCallback);
            }
            catch (Exception e)
            {
                var msg = string.Format(
                    MellaLor.Utilities.Context.ResourceManager.GetResourceTranslation("DAV.Agent.ADCFileRename.Start.Exception"),
                    this._request.SourceFile,
                    this._request.NewFileName);
                var d = new DeferredError<FileRenameResponse>(new DeferredExecutionException(msg, e));
                this._deferred.DoErrbacks(d);
            }
            // Both paths return the instance's Deferred; on failure it has already received its
            // errback.
            return this._deferred;
        }

        private void ResponseCallback(WebServiceCallResponse response)
        {
            // Status handling matches the move. 201 Created is the only success, a connectivity
            // failure outranks 403, and any other status becomes a generic request error.
            if (response.StatusCode == HttpStatusCode.Created)
            {
                this._deferred.DoCallbacks(new FileRenameResponse(true));
            }
            else if (response.ConnectivityFailure != ConnectivityFailure.None)
            {
                this._deferred.DoErrbacks(new WebServiceCallException(MellaLor.Utilities.Context.ResourceManager.GetResourceTranslation("DAV.Agent.ADCFileRename.ResponseCallback.ExceptionConnectivity"), response));
            }
            else if (response.StatusCode == HttpStatusCode.Forbidden)
            {
                this._deferred.DoErrbacks(new WebServiceCallException(MellaLor.Utilities.Context.ResourceManager.GetResourceTranslation("DAV.Agent.ADCFileRename.ResponseCallback.ExceptionPermission"), response));
            }
            else
            {
                this._deferred.DoErrbacks(new DeferredExecutionException(MellaLor.Utilities.Context.ResourceManager.GetResourceTranslation("DAV.Agent.ADCFileRename.ResponseCallback.ExceptionRequest")));
            }
        }
    }
}
