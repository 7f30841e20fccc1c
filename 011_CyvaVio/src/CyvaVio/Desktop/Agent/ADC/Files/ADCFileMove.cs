/*
 * Moves a file on the web server with an HTTP MOVE request and reports the outcome through a
 * Deferred<bool>. ADCFileMoveDeferred creates the Deferred, builds an instance holding the move
 * settings, starts the move at once, and then hands the Deferred back. StartMove turns the
 * duplicate and annotation options into request headers and sends the call. ProcessMoveResponse
 * maps the reply to a true result or an error. A failure while building or sending the request is
 * also reported as an errback.
 */
namespace CyvaVio.Desktop.Agent.ADC.Files
{
    using System;
    using System.Collections.Generic;
    using System.Net;

    using static MellaLor.JabberAgentService.ADC.ADCProductConnection;
    using MellaLor.Utilities;
    using MellaLor.Utilities.ElvoLix.Files;

    public class ADCFileMove
    {
        public static Deferred<bool> ADCFileMoveDeferred(string sourceHttpPath, string destinationHttpPath, WebServiceCallFactory callFactory, DuplicacteFileOption duplicateOption, KeepAnnotationsType keepAnnotations, string newFileName)
        {
            var deferred = new Deferred<bool>();
            var file1 = new ADCFileMove(sourceHttpPath, destinationHttpPath, callFactory, duplicateOption, keepAnnotations, deferred, newFileName);
            file1.StartMove();
            return deferred;
        }

        public string SourceHttpPath { get; private set; }

        public string DestinationHttpPath { get; private set; }

        private WebServiceCallFactory _callFactory { get; set; }

        /// <summary>
        /// The attribute is metadata only; the value comes from the constructor.
        /// </summary>
        [System.ComponentModel.DefaultValue(DuplicacteFileOption.Cancel)]
        public DuplicacteFileOption DuplicateAction { get; set; }

        public string NewfileName { get; private set; }

        public KeepAnnotationsType KeepAnnotations { get; set; }

        public Deferred<bool> Deferred { get; private set; }

        public ADCFileMove(string sourceHttpPath, string destinationHttpPath, WebServiceCallFactory callFactory, DuplicacteFileOption duplicateOption, KeepAnnotationsType keepAnnotations, Deferred<bool> deferred, string newFileName = "")
        {
            this.SourceHttpPath = sourceHttpPath;
            this.DestinationHttpPath = destinationHttpPath;
            this._callFactory = callFactory;
            this.DuplicateAction = duplicateOption;
            this.KeepAnnotations = keepAnnotations;
            this.Deferred = deferred;
            this.NewfileName = newFileName;
        }

        private void StartMove()
        {
            var uploadSuccessfulCallback = new WebServiceCall.ReceiveResponse((response) => this.ProcessMoveResponse(response));
            try
            {
                // Overwrite is T only for Overwrite and OverwriteMetaData. Every other option,
                // such as KeepBoth or Cancel, sends F.
                var headers = new Dictionary<string, string>
                {
                    { "Overwrite", 
                        ((this.DuplicateAction == DuplicacteFileOption.Overwrite) || (this.DuplicateAction == DuplicacteFileOption.OverwriteMetaData)
                            ? "T" 
                            : "F")
                    },
                    {
                        "Destination", this.DestinationHttpPath
                    }
                };

                // A rename name is sent only when keeping both copies. It is cut to its file name
                // part, with en dashes turned into hyphens: C:\tmp\Plan – v2.pdf gives Plan -
                // v2.pdf.
                if (this.DuplicateAction == DuplicacteFileOption.KeepBoth && !string.IsNullOrEmpty(this.NewfileName))
                {
                    headers.Add("Rename", System.IO.Path.GetFileName(this.NewfileName).Replace('–', '-'));
                }

                // NotChanged sends no annotation header. Yes sends T, and any other value sends F.
                if (this.KeepAnnotations != KeepAnnotationsType.NotChanged)
                {
                    headers.Add("X-KeepSharedAnnos", (this.KeepAnnotations == KeepAnnotationsType.Yes) ? "T" : "F");
                }

                var call = this._callFactory();
                call.Method = "MOVE";
                call.Url = this.SourceHttpPath;
                call.Headers = headers;
                call.Send(uploadSuccessfulCallback);
            }
            catch (Exception e)
            {
                // Wraps the caught exception with a translated message naming both paths, so the
                // failure reaches the Deferred's errbacks instead of escaping to the caller.
                var msg = string.Format(MellaLor.Utilities.Context.ResourceManager.GetResourceTranslation("DAV.Agent.ADCFileMove.StartMove.Exception"), this.SourceHttpPath, this.DestinationHttpPath);
                var d = new DeferredError<bool>(new DeferredExecutionException(msg, e));
                this.Deferred.DoErrbacks(d);
            }
        }

        public void ProcessMoveResponse(WebServiceCallResponse response)
        {
            // Only 201 Created counts as success; any other status, such as 200, ends in one of
            // the error branches.
            if (response.StatusCode == HttpStatusCode.Created)
            {
                this.Deferred.DoCallbacks(new DeferredResult<bool>(true));
            }
            else if (response.ConnectivityFailure != ConnectivityFailure.None)
            {
                this.Deferred.DoErrbacks(new WebServiceCallException(MellaLor.Utilities.Context.ResourceManager.GetResourceTranslation("DAV.Agent.ADCFileMove.ProcessMoveResponse.ExceptionConnectivity"), response));
            }
            else if(response.StatusCode == HttpStatusCode.Forbidden)
            {
                this.Deferred.DoErrbacks(new WebServiceCallException(MellaLor.Utilities.Context.ResourceManager.GetResourceTranslation("DAV.Agent.ADCFileMove.ProcessMoveResponse.ExceptionPermission"), response));
            }
            else
            {
                // Remaining statuses get a generic request error that, unlike the branches above,
                // does not carry the response.
                this.Deferred.DoErrbacks(new DeferredExecutionException(MellaLor.Utilities.Context.ResourceManager.GetResourceTranslation("DAV.Agent.ADCFileMove.ProcessMoveResponse.ExceptionRequest")));
            }
        }
    }
}
