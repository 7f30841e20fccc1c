/*
 * Copies a server resource by sending an HTTP COPY request and reports the outcome through a
 * Deferred<bool>. ADCFileCopyDeferred creates the deferred, builds an ADCFileCopy around it,
 * starts the copy and returns the same deferred so the caller can attach callbacks. StartCopy
 * turns the duplicate and annotation options into request headers and gets a new call from the
 * factory. It passes ProcessCopyResponse to Send, and that method settles the deferred from the
 * response. The Deferred property is the one link between the caller and the response handling.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;

using CyvaVio.Desktop.Agent.ADC;

using MellaLor.Utilities;
using MellaLor.Utilities.Jabber.Messages;
using MellaLor.Utilities.Services;
using MellaLor.Utilities.ElvoLix.Files;
namespace CyvaVio.Desktop.Agent.ADC.Files
{

    public class ADCFileCopy
    {
        public static Deferred<bool> ADCFileCopyDeferred(String sourceHttpPath, String destinationHttpPath, MellaLor.JabberAgentService.ADC.ADCProductConnection.WebServiceCallFactory callFactory
        , DuplicacteFileOption duplicateOption , KeepAnnotationsType keepAnnotations, String newFileName = "")
        {
            var ADCCopyDeferred = new Deferred<bool>();
            
            var adcFileCopy = new ADCFileCopy(sourceHttpPath, destinationHttpPath, callFactory, duplicateOption, keepAnnotations, ADCCopyDeferred , newFileName);

            adcFileCopy.StartCopy();

            return ADCCopyDeferred;

        }
        public String SourceHttpPath { get; private set; }
        public String DestinationHttpPath { get; private set; }

        private MellaLor.JabberAgentService.ADC.ADCProductConnection.WebServiceCallFactory _callFactory { get; set; }

        public String NewfileName { get; private set; }
        public KeepAnnotationsType KeepAnnotations { get; set; }
        public Deferred<bool> Deferred { get; private set; }

        [DefaultValue(DuplicacteFileOption.None)]
        public DuplicacteFileOption DuplicateAction { get; set; }

        public ADCFileCopy(String sourceHttpPath, String destinationHttpPath, MellaLor.JabberAgentService.ADC.ADCProductConnection.WebServiceCallFactory callFactory
            , DuplicacteFileOption duplicateOption, KeepAnnotationsType keepAnnotations, Deferred<bool> deferred, String newFileName = "")
        {
            SourceHttpPath = sourceHttpPath;
            DestinationHttpPath = destinationHttpPath;
            _callFactory = callFactory;
            DuplicateAction = duplicateOption;
            KeepAnnotations = keepAnnotations;
            Deferred = deferred;
            NewfileName = newFileName;
        }

        public void StartCopy()
        {
            try
            {
                var headers = new Dictionary<String, String>();

                // Overwrite and OverwriteIfNewer both send "T", and every other option sends "F".
                // Nothing in this request compares file dates.
                headers.Add("Overwrite", DuplicateAction == DuplicacteFileOption.Overwrite || DuplicateAction == DuplicacteFileOption.OverwriteIfNewer ? "T" : "F");
                headers.Add("Destination", DestinationHttpPath);

                // GetFileName drops any folder part, and en dashes become hyphens. For example,
                // "C:\docs\Q1–Q2.txt" is sent as "Q1-Q2.txt". The header is left out unless Rename
                // is chosen and a name is given.
                if (DuplicateAction == DuplicacteFileOption.Rename && !String.IsNullOrEmpty(NewfileName))
                {
                    headers.Add("Rename", System.IO.Path.GetFileName(NewfileName).Replace('–', '-'));
                }
                // When the value is None the header is omitted. SharedLinks sends "T", and any
                // other non-None value sends "F".
                if (KeepAnnotations != KeepAnnotationsType.None)
                {
                    headers.Add("X-KeepSharedAnnos", KeepAnnotations == KeepAnnotationsType.SharedLinks ? "T" : "F");
                }



                var webServiceCall = _callFactory();
                webServiceCall.Method = "COPY";
                webServiceCall.Url = SourceHttpPath;
                webServiceCall.Headers = headers;
                // ProcessCopyResponse receives the response and is the only place that settles the
                // deferred after a send.
                webServiceCall.Send(ProcessCopyResponse);
            }
            catch (Exception exception)
            {
                // A failure while building or sending the request goes to the errbacks instead of
                // propagating. The message is formatted with the source and destination paths, and
                // the original exception is kept as the inner exception.
                var errorMessage = String.Format(Context.ResourceManager.GetResourceTranslation("DAV.Agent.ADCFileCopy.StartCopy"), SourceHttpPath, DestinationHttpPath);
                var error = new DeferredError<bool>(new DeferredExecutionException(errorMessage, exception));
                Deferred.DoErrbacks(error);
            }
        }



        public void ProcessCopyResponse(WebServiceCallResponse response)
        {

            // Only 201 Created counts as success. Any other status, including other 2xx codes,
            // falls through to an error branch. Connectivity is checked before Forbidden, so a
            // connectivity failure is reported as such whatever the status code.
            if (response.StatusCode == System.Net.HttpStatusCode.Created)
            {
                Deferred.DoCallbacks(new DeferredResult<bool>(true));
            }
            else if (response.ConnectivityFailure != ConnectivityFailure.None)
            {
                Deferred.DoErrbacks(new WebServiceCallException(Context.ResourceManager.GetResourceTranslation("DAV.Agent.ProcessCopyResponse.ExceptionConnectivity"), response));
            }
            else if (response.StatusCode == System.Net.HttpStatusCode.Forbidden)
            {
                // Insufficient permissions
                Deferred.DoErrbacks(new WebServiceCallException(Context.ResourceManager.GetResourceTranslation("DAV.Agent.ProcessCopyResponse.ExceptionPermission"), response));
            }
            else
            {
                // Bad request
                Deferred.DoErrbacks(new DeferredExecutionException(Context.ResourceManager.GetResourceTranslation("DAV.Agent.ProcessCopyResponse.ExceptionRequest")));
            }
        }

    }

}
