/*
 * Creates a remote folder with a WebDAV MKCOL request and reports the outcome through a
 * Deferred<bool>. StartCreateFolder builds an instance that holds the paths, the call factory and
 * the deferred, then starts the work. Any exception thrown before the request is sent is logged
 * and turned into an errback. If the folder was already made during validation, success is
 * reported without any request. Otherwise the response callback resolves the deferred with true,
 * or with a connectivity, permission or validation error. The source path is used only in the
 * startup error message.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using ItemType = MellaLor.Utilities.ElvoLix.Files.FileValidationFailure.ItemType;
using FileValidationFailure = MellaLor.Utilities.ElvoLix.Files.FileValidationFailure;
using MellaLor.Utilities;
using MellaLor.Utilities.ElvoLix.Files;
using CyvaVio.Desktop.Agent.ADC;
using CyvaVio.Desktop.Agent.Providers;
using WebServiceCallFactory = MellaLor.JabberAgentService.ADC.ADCProductConnection.WebServiceCallFactory;


namespace CyvaVio.Desktop.Agent.ADC.Files
{
    public class ADCCreateFolder
    {
        #region Public Members

        public Deferred<bool> Deferred { get; set; }

        /// <summary>
        /// When bFolderCreated is true, the callbacks fire before this method returns, so the
        /// deferred comes back already resolved.
        /// </summary>
        public static Deferred<bool> StartCreateFolder(string sourcePath, string destinationPath, bool bFolderCreated,  WebServiceCallFactory callFactory)
        {
            var deferred = new Deferred<bool>();
            var folder = new ADCCreateFolder(sourcePath, destinationPath, bFolderCreated, callFactory, deferred);

            try
            {
                folder.StartUpload();
            }
            catch (Exception ex)
            {
                Context.Current.Logger.Error("Failure uploading.", ex);

                // The resource text is formatted with the source path, not the destination.
                string message = String.Format(Context.ResourceManager.GetResourceTranslation("DAV.Agent.ADCCalDavItemUpload.StartUpload.Exception"), sourcePath);
                var error = new DeferredError<bool>(new DeferredExecutionException(message, ex));
                deferred.DoErrbacks(error);
            }

            return deferred;
        }

        #endregion

        #region Instance Storage

        private readonly string _sourcePath;
        private readonly string _destinationPath;
        private readonly WebServiceCallFactory _callFactory;
        private readonly bool _folderCreateDuringValidation;

        #endregion


        #region Instance Methods
        private ADCCreateFolder(string sourcePath, string destinationPath, bool bFolderCreated, WebServiceCallFactory callFactory, Deferred<bool> deferred)
        {
            Deferred = deferred;
            _sourcePath = sourcePath;
            _destinationPath = destinationPath;
            _folderCreateDuringValidation = bFolderCreated;
            _callFactory = callFactory;
        }

        private void StartUpload()
        {
            // A folder created during validation needs no second MKCOL, which would otherwise be
            // sent for an existing folder.
            if (_folderCreateDuringValidation)
            {
                Deferred.DoCallbacks(new DeferredResult<bool>(true));
            }
            else
            {
                var headers = new Dictionary<string, string>();
                var call = _callFactory();
                call.Method = "MKCOL";
                call.ContentType = "text/xml; charset=UTF-8";
                call.Url = _destinationPath;
                call.Headers = headers;
                // MKCOL is sent with an empty body, so the content type describes no content.
                call.ContentLength = 0L;

                call.Send(response =>
                    {
                        // The using disposes the response on every branch, including the early
                        // return on success.
                        using (HttpWebResponse webResponse = response.Response)
                        {
                            if (response.IsSuccessful)
                            {
                                Deferred.DoCallbacks(new DeferredResult<bool>(true));
                                return;
                            }

                            // Connectivity is checked first, so a connectivity failure is reported
                            // as such whatever status code the response carries.
                            if (response.ConnectivityFailure != ConnectivityFailure.None)
                            {
                                Deferred.DoErrbacks(new WebServiceCallException(Context.ResourceManager.GetResourceTranslation("DAV.Agent.ADCCreateFolder.StartUpload.ExceptionConnectivity"), response));
                            }
                            else if (response.StatusCode == HttpStatusCode.Forbidden)
                            {
                                Deferred.DoErrbacks(new WebServiceCallException(Context.ResourceManager.GetResourceTranslation("DAV.Agent.ADCCreateFolder.StartUpload.ExceptionPermission"), response));
                            }
                            else
                            {
                                // Every other failing status is mapped to a directory validation
                                // failure. It is wrapped so the WebServiceCallException becomes
                                // the inner exception of the DeferredValidationException.
                                var failure = FileValidationFailure.GetValidationFailure((int)response.StatusCode, ItemType.Directory);
                                Deferred.DoErrbacks(new DeferredError<bool>(new DeferredValidationException(failure, new WebServiceCallException(failure.Message, response))));
                            }
                        }
                    });
            }
        }
        #endregion
    }
}
