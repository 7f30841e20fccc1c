/*
 * Uploads one local file to a server path with an HTTP PUT, and reports the outcome through a
 * Deferred<bool> instead of by throwing. StartUploadFile builds an instance holding the upload
 * options and refuses stub files. It then opens the file and sends it with headers for the
 * overwrite choice, original timestamps and optional unread flag. Synchronous failures during
 * setup, and the result of the asynchronous send, both end in the same deferred. A success sends a
 * callback with true, and every failure sends an errback. The file stream is a field so that both
 * the error path and the send callback can close it.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Net;
using System.Security.Cryptography;

using CyvaVio.Desktop.Agent.ADC;
using CyvaVio.Desktop.Agent.ADC.Files;

using static MellaLor.JabberAgentService.ADC.ADCProductConnection;
using MellaLor.Utilities;
using MellaLor.Utilities.NamespaceExtensions;
using MellaLor.Utilities.ElvoLix.Calendar;
using MellaLor.Utilities.ElvoLix.Files;

namespace CyvaVio.Desktop.Agent.ADC.Files
{
    public class ADCUploadFile
    {
        public Deferred<bool> Deferred { get; set; }
        /// <summary>
        /// Always returns the deferred. Errors found before the request is sent are delivered as
        /// errbacks during this call, so callbacks added afterwards still see them, provided the
        /// deferred keeps results.
        /// </summary>
        public static Deferred<bool> StartUploadFile(string sourcePath, string destinationPath, string unreadMsg, DuplicacteFileOption duplicateOption, DateTime creationDate, DateTime lastModifiedDate, WebServiceCallFactory callFactory)
        {
            Deferred<bool> deferred = new Deferred<bool>();

            ADCUploadFile instance = new ADCUploadFile(sourcePath, destinationPath, unreadMsg, duplicateOption, creationDate, lastModifiedDate, callFactory, deferred);

            try
            {
                if (StubFiles.IsStubFile(sourcePath))
                {
                    throw new Exception("Cannot upload stub file");
                }

                instance.StartUpload();
            }
            catch (Exception e)
            {
                Context.Current.Logger.Error("Failure uploading.", e);
                // _fileStr is set only once File.Open succeeds, so it is null when the failure
                // came earlier, for example from the stub check.
                if (instance._fileStr != null)
                {
                    instance._fileStr.Close();
                }

                // The localized message is a format string that receives the source path as {0}.
                string errorMessage = string.Format(Context.ResourceManager.GetResourceTranslation("DAV.Agent.ADCCalDavItemUpload.StartUpload.Exception"),
                                                    sourcePath);

                var deferredError = new DeferredError<bool>(new DeferredExecutionException(errorMessage, e));
                deferred.DoErrbacks(deferredError);
            }

            return deferred;
        }

        /// <summary>
        /// DefaultValue is only metadata for designers and serializers. The real value always comes
        /// from the constructor.
        /// </summary>
        [DefaultValue(DuplicacteFileOption.NoneSpecified)]
        public DuplicacteFileOption DuplicateAction { get; set; }

        private readonly string _sourcePath;
        private readonly string _destinationPath;
        private readonly string _unreadMsg;
        private readonly DateTime _creationDate;
        private readonly DateTime _lastModifiedDate;
        private readonly WebServiceCallFactory _callFactory;

        /// <summary>
        /// Source file stream. It is opened in StartUpload and closed either in the send callback
        /// or in StartUploadFile's catch.
        /// </summary>
        private Stream _fileStr;

        private ADCUploadFile(string sourcePath, string destinationPath, string unreadMsg, DuplicacteFileOption duplicateOption,
                              DateTime creationDate, DateTime lastModifiedDate, WebServiceCallFactory callFactory, Deferred<bool> deferred)
        {
            Deferred = deferred;

            _sourcePath = sourcePath;
            _destinationPath = destinationPath;
            DuplicateAction = duplicateOption;

            _creationDate = creationDate;
            _lastModifiedDate = lastModifiedDate;

            _unreadMsg = unreadMsg;

            _callFactory = callFactory;
        }

        private void StartUpload()
        {
            var headers = new Dictionary<string, string>();

            // If we're replacing or forcing, we need to set overwrite flag
            headers.Add("Overwrite",
                        DuplicateAction == DuplicacteFileOption.Replace || DuplicateAction == DuplicacteFileOption.Force
                            ? "T"
                            : "F");

            // The "o" round-trip format writes ISO 8601 with fractional seconds and the offset or
            // kind, so the server can restore exact timestamps.
            headers.Add("X-OriginalCreationDate", _creationDate.ToString("o"));
            headers.Add("X-OriginalModificationDate", _lastModifiedDate.ToString("o"));
            // The header is omitted for null or empty text rather than sent blank.
            if (!String.IsNullOrEmpty(_unreadMsg))
            {
                headers.Add("X-EmailUnread", _unreadMsg);
            }

            //Perform HTTP Put
            var articleAdder = _callFactory.Invoke();
            articleAdder.Method = "PUT";
            articleAdder.ContentType = "application/octet-stream";
            articleAdder.Url = _destinationPath;
            articleAdder.Headers = headers;
            // FileShare.ReadWrite lets other processes keep the file open, even for writing, while
            // it is being uploaded.
            _fileStr = File.Open(_sourcePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);

            articleAdder.Send(response =>
            {
                // Closed before the response is checked, so the file is released whatever the
                // outcome.
                _fileStr.Close();

                using(response.Response)
                {
                    if(response.IsSuccessful)
                    {
                        Deferred.DoCallbacks(new DeferredResult<bool>(true));
                    }
                    else if(response.ConnectivityFailure != ConnectivityFailure.None)
                    {
                        Deferred.DoErrbacks(new WebServiceCallException(Context.ResourceManager.GetResourceTranslation("DAV.Agent.ADCUploadFile.StartUpload.ExceptionConnectivity"), response));
                    }
                    else if(response.StatusCode == HttpStatusCode.Forbidden)
                    {
                        Deferred.DoErrbacks(new WebServiceCallException(Context.ResourceManager.GetResourceTranslation("DAV.Agent.ADCUploadFile.StartUpload.ExceptionPermission"), response));
                    }
                    else
                    {
                        Deferred.DoErrbacks(new WebServiceCallException(Context.ResourceManager.GetResourceTranslation("DAV.Agent.ADCUploadFile.StartUpload.ExceptionRequest"), response));
                    }
                }
            }, _fileStr);
        }
    }
}
