/*
 * Implements the folder and file operations of the ADC resource provider against a WebDAV-style
 * service. It reads folder metadata and structure with PROPFIND and creates folders with MKCOL,
 * and it hands delete, move, rename, copy, copy-id, upload, upload validation, conflict resolution
 * and contacts customization to helper classes. Every operation gets the CreateWebServiceCall
 * factory, so the helpers build their own calls. Most paths are turned into service URIs through
 * ResourceToUri, but some are passed on as given. The three DAV methods build their request inside
 * a Deferred implementation delegate run by DoAndRetryAfterFixError, with
 * RetryUnauthorizedADCRequest as the FixError handler, and finish an inner Deferred from the
 * response callback.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Net;
using System.Xml.Serialization;
using System.Collections.ObjectModel;
using MellaLor.Utilities.Extensions;
using MellaLor.Utilities.Helpers;
using MellaLor.Utilities.Services;
using MellaLor.Utilities;
using MellaLor.Utilities.ElvoLix.Calendar;
using MellaLor.Utilities.ElvoLix.Files;
using MellaLor.Utilities.ElvoLix.Contacts;
using MellaLor.Utilities.Logger;
using CyvaVio.Desktop.Agent;
using CyvaVio.Desktop.Agent.ADC;
using CyvaVio.Desktop.Agent.ADC.Files;
using CyvaVio.Desktop.Agent.ADC.Contacts;
using CyvaVio.Desktop.Agent.Formatting;
using MellaLor.Contacts.ContactResolver;
using MellaLor.Utilities.DAV;
using MellaLor.Utilities.ElvoLix.Email;


namespace MellaLor.JabberAgentService.ADC
{
    /// <summary>
    /// 
    /// Developer's Note
    /// The ADC spec is to provide a MetaDataResource for a given set of files/folder/whatever...
    /// Notice this doesn't specify whether the next call will be for MetaData that is delta or full...
    /// So in the test cases, do a full then a delta, then subsequently a delta
    /// in the future, those delta calls will call GetFileTree (old style DAV) after which will return the delta MetaDataResource
    /// 
    /// </summary>
    public partial class ADCProductConnection : IADCResourceProvider
    {
        /// ///////////////////////////////////////////////
        /// FOLDER METADATA
        /// ///////////////////////////////////////////////

        /// <summary>
        /// Developer's Note
        /// This is the ADC guarenteed method
        /// </summary>
        public Deferred<ResourceSet> GetFolderMetaData(FolderMetaDataRequest request)
        {
            // The timer starts before the request is built, so its span covers request setup as
            // well as waiting for the response.
            using ( var timer = new LoggableTimer(Context.Current.Logger, "Line 1252"))
            {
                // The request is built inside the Implementation delegate rather than up front, so
                // DoAndRetryAfterFixError runs it and any failure goes to
                // RetryUnauthorizedADCRequest as the FixError handler.
                return Deferred<ResourceSet>.DoAndRetryAfterFixError(
                    new Deferred<ResourceSet>.Implementation(() =>
                    {
                        // This inner Deferred is what the delegate returns; only the response
                        // callback below completes it, through DoCallbacks or DoErrbacks.
                        var implDeferred = new Deferred<ResourceSet>();

                        var headers = new Dictionary<string, string>();

                        // DepthZero sends "DEPTH: 0" and DepthOne sends "DEPTH: 1". DepthInfinity
                        // sends no DEPTH header, so the server's default depth applies. Any other
                        // value throws here, before a request is created or sent, with the
                        // translated message followed by the value.
                        switch (request.Depth)
                        {
                            case FolderMetaDataRequest.DepthTypes.DepthZero:
                                headers.Add("DEPTH", "0");
                                break;

                            case FolderMetaDataRequest.DepthTypes.DepthOne:
                                headers.Add("DEPTH", "1");
                                break;

                            case FolderMetaDataRequest.DepthTypes.DepthInfinity:
                                break;

                            default:
                                throw new Exception(Context.ResourceManager.GetResourceTranslation("DAV.Agent.ADCProductConnection.GetFolderMetaData.ExceptionDepth") + request.Depth);
                        }

                        // bool.ToString() gives "True" or "False" with a capital letter, so the
                        // FILE header carries that exact text.
                        headers.Add("FILE", request.SkipFolderResolving.ToString());

                        var davRequestCall = CreateWebServiceCall();
                        // With NoPathMappingNeeded set, MatterURL is sent verbatim; otherwise Path
                        // is mapped through ResourceToUri, and MatterURL is ignored.
                        davRequestCall.Url = request.NoPathMappingNeeded ? request.MatterURL : ResourceToUri(request.Path).ToString();
                        davRequestCall.Method = "PROPFIND";
                        davRequestCall.ContentType = "text/xml";
                        davRequestCall.Headers = headers;

               

                        // The second argument is the PROPFIND body asking for allprop; the lambda
                        // is the only place the result is produced.
                        davRequestCall.Send(new WebServiceCall.ReceiveResponse(webresponse =>
                        {
                            // Disposing the outer timer here ends its measured span when the
                            // response arrives, leaving the transform to the separate timer below.
                            using (timer) { }

                            // This timer covers both the success transform and the two failure
                            // branches.
                            using ( var transform= new LoggableTimer(Context.Current.Logger, "Transform"))
                            { 
                            if (webresponse.IsSuccessful)
                            {
                                try
                                {
                                    // The collection is looked up from the URI the response
                                    // reports, not from davRequestCall.Url; GetFolderStructure
                                    // instead uses its request URL.
                                    var collection = GetCollectionByUri(webresponse.ResponseUri.AbsoluteUri);

                                    // GetResponse turns the body into a ResourceSet through a
                                    // MetadataTransformHelper built from the matched collection
                                    // and the response itself.
                                    var deferred = new DeferredResult<ResourceSet>(
                                        webresponse.GetResponse<ResourceSet>(new MetadataTransformHelper(collection, webresponse)));

                                    // The result is always marked as a full (non-delta) read. The
                                    // chained assignment gives LatestFullRequestDate and
                                    // LastModifiedDate the same value from the response's
                                    // X-Last-Modified date, which later delta requests can build
                                    // on.
                                    deferred.Data.IsDelta = false;
                                    deferred.Data.LatestFullRequestDate = deferred.Data.LastModifiedDate = webresponse.GetXLastModifiedDate();
                                    implDeferred.DoCallbacks(deferred);
                                }
                                catch (Exception e)
                                {
                                    new DeferredExecutionException(Context.ResourceManager.GetResourceTranslation("DAV.Agent.ADCProductConnection.GetFolderMetaData.ExceptionResourceSet"), e);
                                    // The errback receives the original exception e from the
                                    // lookup or the transform.
                                    implDeferred.DoErrbacks(e);
                                }
                            }
                            else if (webresponse.ConnectivityFailure != WebServiceCallResponse.ConnectionFailureType.NoFailure)
                            {
                                // A connectivity failure is reported without a status code, since
                                // no usable HTTP status is assumed in that case.
                                implDeferred.DoErrbacks(new WebServiceCallException(Context.ResourceManager.GetResourceTranslation("DAV.Agent.ADCProductConnection.GetFolderMetaData.ExceptionConnectivity"), webresponse));
                            }
                            else
                            {
                                // Any other unsuccessful response reaches here; StatusCode and
                                // StatusMessage fill the translated format string as arguments {0}
                                // and {1}.
                                implDeferred.DoErrbacks(new WebServiceCallException(
                                                            string.Format(Context.ResourceManager.GetResourceTranslation("DAV.Agent.ADCProductConnection.GetFolderMetaData.ExceptionRequestFailed"),
                                                            webresponse.StatusCode, webresponse.StatusMessage), webresponse));
                            }
                            }
                        }),
                                                 new DAVWebServiceRequest("propfind", new DAVRequestParameter("allprop")));
                        

                        // Returned as soon as Send is called; callers attach callbacks and get the
                        // result when the response lambda fires.
                        return implDeferred;
                    }),
                    new Deferred<ResourceSet>.FixError(RetryUnauthorizedADCRequest));
            }
        }

        /// ///////////////////////////////////////////////
        /// FOLDER STRUCTURE
        /// ///////////////////////////////////////////////

        /// <summary>
        /// Developer's Note
        /// This is the ADC guarenteed method.  We need to specify the number of depth levels to return
        /// </summary>
        public Deferred<ResourceTree> GetFolderStructure(FolderTreeRequest request)
        {
            return Deferred<ResourceTree>.DoAndRetryAfterFixError(
                new Deferred<ResourceTree>.Implementation(() =>
                {
                    // As in GetFolderMetaData, the response callback alone completes this
                    // Deferred.
                    var implDeferred = new Deferred<ResourceTree>();

                    var headers = new Dictionary<string, string>();
                    string url;

                    // A null or empty MatterUrl selects path mapping, and only then is the
                    // FoldersOnly header added. With a MatterUrl the request goes out with no
                    // headers, so FoldersOnly has no effect. Neither branch sends a DEPTH header.
                    if (string.IsNullOrEmpty(request.MatterUrl))
                    {
                        if (request.FoldersOnly)
                        {
                            headers.Add("FoldersOnly", "true");
                        }

                        url = ResourceToUri(request.Path).ToString();
                    }
                    else
                    {
                        url = request.MatterUrl;
                    }

                    var davRequestCall = CreateWebServiceCall();
                    davRequestCall.Method = "PROPFIND";
                    davRequestCall.ContentType = "text/xml";
                    davRequestCall.Url = url;
                    davRequestCall.Headers = headers;

                    // The same three-way split as GetFolderMetaData: success, connectivity
                    // failure, then any other failure with status code and message.
                    davRequestCall.Send(new WebServiceCall.ReceiveResponse(webresponse =>
                    {
                        if (webresponse.IsSuccessful)
                        {
                            try
                            {
                                // The collection is found from the captured request url rather
                                // than the response URI.
                                var collection = GetCollectionByUri(url);

                                // Only the Resources collection is copied into the tree; the set's
                                // IsDelta flag and dates are not carried over.
                                var tree = new ResourceTree { Resources = webresponse.GetResponse<ResourceSet>(new MetadataTransformHelper(collection, webresponse)).Resources };

                                var deferred = new DeferredResult<ResourceTree>(tree);
                                implDeferred.DoCallbacks(deferred);
                            }
                            catch (Exception e)
                            {
                                new DeferredExecutionException(Context.ResourceManager.GetResourceTranslation("DAV.Agent.ADCProductConnection.GetFolderStructure.ExceptionResourceTree"), e);
                                // The errback receives the original exception e.
                                implDeferred.DoErrbacks(e);
                            }
                        }
                        else if (webresponse.ConnectivityFailure != WebServiceCallResponse.ConnectionFailureType.NoFailure)
                        {
                            implDeferred.DoErrbacks(new WebServiceCallException(Context.ResourceManager.GetResourceTranslation("DAV.Agent.ADCProductConnection.GetFolderStructure.ExceptionConnectivity"), webresponse));
                        }
                        else
                        {
                            implDeferred.DoErrbacks(new WebServiceCallException(
                                string.Format(Context.ResourceManager.GetResourceTranslation("DAV.Agent.ADCProductConnection.GetFolderStructure.ExceptionRequestFailed"),
                                webresponse.StatusCode, webresponse.StatusMessage), webresponse));
                        }
                    }),
                                             new DAVWebServiceRequest("propfind", new DAVRequestParameter("allprop")));
                    // Returned before the response arrives; the lambda above completes it later.
                    return implDeferred;
                    
                }),
                new Deferred<ResourceTree>.FixError(RetryUnauthorizedADCRequest));
             
        }

        #region File And Folders
        /// <summary>
        /// Deletes the file
        /// </summary>
        /// <param name="destinationHttpPath"></param>
        /// <returns></returns>
        public Deferred<bool> DeleteFile(string destinationHttpPath)
        {
            // destinationHttpPath is passed to ADCFileDelete as given, without ResourceToUri
            // mapping.
            return ADCFileDelete.ADCFileDeleteDeferred(destinationHttpPath, CreateWebServiceCall);
        }

        /// <summary>
        /// Gets the customization metadata
        /// </summary>
        /// <param name="destinationHttpPath"></param>
        /// <returns></returns>
        public Deferred<ContactsCustomizationResponse> GetContactsCustomization(string destinationHttpPath)
        {
            // The path goes to ADCContactCustomization unmapped, together with the call factory.
            return ADCContactCustomization.ADCContactCustomizationDeferred(destinationHttpPath, CreateWebServiceCall);
        }

        /// <summary>
        /// Starts the conflict-resolution service on the given url without mapping it; the Deferred
        /// yields a string.
        /// </summary>
        public Deferred<string> GetConflictResolution(string url)
        {
            return ADCFilesConflictResolution.StartService(url, CreateWebServiceCall);
        }

        /// <summary>
        /// Move a file or a folder
        /// </summary>
        /// <param name="sourcePath"></param>
        /// <param name="destinationPath"></param>
        /// <param name="unreadMsg"></param>
        /// <param name="duplicateOption"></param>
        /// <returns></returns>
        public Deferred<bool> MoveFile(string sourcePath, string destinationPath, string unreadMsg, DuplicacteFileOption duplicateOption, bool isFolder)
        {
            // isFolder picks the source mapping: folders use the default ResourceToUri, files map
            // against the Support collection type. The destination always uses the default
            // mapping.
            return ADCFileMove.StartMoveFile(isFolder ? ResourceToUri(sourcePath).ToString() : ResourceToUri(sourcePath, ADCCollection.ADCCollectionType.Support).ToString(),
                                             ResourceToUri(destinationPath).ToString(),
                                             unreadMsg,
                                             duplicateOption,
                                             CreateWebServiceCall);
        }

        /// <summary>
        /// Rename a file or a folder
        /// </summary>
        /// <param name="sourcePath"></param>
        /// <param name="newName"></param>
        /// <returns></returns>
        public Deferred<bool> RenameFile(string sourcePath, string newName, bool isFolder)
        {
            // The new path keeps the source's directory and swaps in newName. If GetDirectoryName
            // returns null, for example at a root, only newName is used. The joined string must
            // parse as an absolute URI, or new Uri throws UriFormatException before any request is
            // made.
            var destinationPath = new Uri(Path.Combine(Path.GetDirectoryName(sourcePath) ?? string.Empty, newName));
            // A rename is sent as a move with an empty unread message and
            // DuplicacteFileOption.Overwrite, so an existing item at the new name is subject to
            // the overwrite option.
            return ADCFileMove.StartMoveFile(isFolder ? ResourceToUri(sourcePath).ToString() : ResourceToUri(sourcePath, ADCCollection.ADCCollectionType.Support).ToString(),
                                             ResourceToUri(destinationPath.ToString()).ToString(),
                                             string.Empty,
                                             DuplicacteFileOption.Overwrite,
                                             CreateWebServiceCall);
        }

        /// <summary>
        /// Gets a copy id for provided document
        /// </summary>
        /// <param name="sourcePath"></param>
        /// <returns></returns>
        public Deferred<string> GetCopyFileId(string sourcePath)
        {
            // The source path is mapped with the default collection type before the copy-id
            // service is started.
            return ADCGetCopyFileId.StartService(ResourceToUri(sourcePath).ToString(),
                                               CreateWebServiceCall);
        }

        /// <summary>
        /// Copy a file or a folder
        /// </summary>
        /// <param name="sourcePath"></param>
        /// <param name="destinationPath"></param>
        /// <param name="duplicateOption"></param>
        /// <returns></returns>
        public Deferred<bool> CopyFile(string sourcePath, string destinationPath, DuplicacteFileOption duplicateOption, bool isFolder)
        {
            // Source and destination both use the default ResourceToUri mapping, and the
            // unread-message argument is an empty string.
            return ADCFileCopy.StartCopyFile(ResourceToUri(sourcePath).ToString(),
                                             ResourceToUri(destinationPath).ToString(),
                                             "",
                                             duplicateOption,
                                             CreateWebServiceCall);
        }

        /// <summary>
        /// Validate the upload requirements
        /// </summary>
        /// <param name="sourceFile"></param>
        /// <param name="filename"></param>
        /// <param name="filesize"></param>
        /// <param name="fileAction"></param>
        /// <param name="duplicateOption"></param>
        /// <returns></returns>
        public Deferred<bool> ValidateUploadFile(string sourceFile, string filename, long filesize, FileAction fileAction, DuplicacteFileOption duplicateOption, KeepAnnotationsType keepAnnotations)
        {
            // Only filename is mapped to a URI; sourceFile goes to the validator as given, and the
            // trailing empty string is the source URL.
            string filenameUri = ResourceToUri(filename).ToString();
            return ADCUploadValidation.StartValidation(filenameUri, sourceFile, filesize, fileAction, duplicateOption, keepAnnotations, CreateWebServiceCall, "");
        }

        /// <summary>
        /// Validate the email upload requirements
        /// </summary>
        /// <param name="sourceFile"></param>
        /// <param name="filename"></param>
        /// <param name="filesize"></param>
        /// <param name="fileAction"></param>
        /// <param name="duplicateOption"></param>
        /// <returns></returns>
        public Deferred<bool> ValidateUploadEmail(string sourceFile, string filename, long filesize, FileAction fileAction, DuplicacteFileOption duplicateOption, KeepAnnotationsType keepAnnotations, string sourceUrl)
        {
            string filenameUri = ResourceToUri(filename).ToString();
            // Same validation as ValidateUploadFile, except that the caller's sourceUrl is passed
            // as the last argument.
            return ADCUploadValidation.StartValidation(filenameUri, sourceFile, filesize, fileAction, duplicateOption, keepAnnotations, CreateWebServiceCall, sourceUrl);
        }

        //UNTIL NET SUPPORTS OVERLOADS WITH DIFFERENT DEFAULT VALUES... KEEP THIS OVERLOAD
        public Deferred<bool> ValidateUploadEmail(string sourceFile, string filename, long filesize, FileAction fileAction, DuplicacteFileOption duplicateOption, KeepAnnotationsType keepAnnotations)
        {
            string filenameUri = ResourceToUri(filename).ToString();
            // Same call as ValidateUploadFile, with an empty source URL.
            return ADCUploadValidation.StartValidation(filenameUri, sourceFile, filesize, fileAction, duplicateOption, keepAnnotations, CreateWebServiceCall, "");
        }

        public Deferred<bool> UploadFile(string sourcePath, string destinationPath, string unreadMsg, DuplicacteFileOption duplicateOption, DateTime creationDate, DateTime lastModifiedDate)
        {
            // Neither path goes through ResourceToUri here; both go to ADCUploadFile as given,
            // together with the creation and last-modified dates.
            return ADCUploadFile.StartUploadFile(sourcePath,
                                                 destinationPath,
                                                 unreadMsg,
                                                 duplicateOption,
                                                 creationDate,
                                                 lastModifiedDate,
                                                 CreateWebServiceCall);
        }

        public Deferred<ResourceSet> CreateFolder(string destinationPath)
        {
            // Same Deferred wrapping as the PROPFIND methods, with RetryUnauthorizedADCRequest as
            // the FixError handler.
            return Deferred<ResourceSet>.DoAndRetryAfterFixError( 
                new Deferred<ResourceSet>.Implementation(() =>
                {
                    Agent.Logger.DebugFormat("Enter CreateFolder()");
                    Deferred<ResourceSet> implDeferred = new Deferred<ResourceSet>();

                    var davRequestCall = CreateWebServiceCall();
                    davRequestCall.Method = "MKCOL";
                    davRequestCall.ContentType = "application/xml";
                    // MKCOL targets the mapped destinationPath; the second Send argument below
                    // supplies the request body object.
                    davRequestCall.Url = ResourceToUri(destinationPath).ToString();
                    davRequestCall.Send(new WebServiceCall.ReceiveResponse(webresponse =>
                    {
                        // On success no response body is parsed; the single resource is built
                        // locally from destinationPath and the response URI.
                        if (webresponse.IsSuccessful)
                        {
                            // The collection is found from the response URI, and its UID becomes
                            // the item's CollectionIdentifier.
                            var collection = GetCollectionByUri(webresponse.ResponseUri.AbsoluteUri);

                            // DisplayName drops the last extension-like part, so "Docs/New.Folder"
                            // becomes "New". Path swaps "/" for "\", Http keeps destinationPath
                            // unchanged, and Identifier is derived from the response URI through
                            // Utils.CreateID.
                            MetaDataMetadataItemType resource = new MetaDataMetadataItemType
                            {
                                CollectionIdentifier = collection.UID,
                                DisplayName = Path.GetFileNameWithoutExtension(destinationPath),
                                Path = destinationPath.Replace("/", "\\"),
                                Http = destinationPath,
                                Uri = webresponse.ResponseUri.AbsoluteUri,
                                Identifier = Utils.CreateID(webresponse.ResponseUri.AbsoluteUri),
                                ETag = "TODO-ETag",
                                ItemKey = "TODO-ItemKey",
                                ItemType =
                                    new MetadataType()
                                    {
                                        Value = MetaDataTypes.Folder.ToString()
                                    },
                                OwnerUser = "TODO-User"
                            };
                            // Both dates are the local UTC time of the response, not a server
                            // header as in GetFolderMetaData; IsDelta is not set here.
                            ResourceSet rs = new ResourceSet();
                            rs.LatestFullRequestDate = DateTime.UtcNow;
                            rs.LastModifiedDate = DateTime.UtcNow;
                            // The set always holds exactly one resource, the new folder.
                            rs.Resources = new Collection<MetaDataMetadataItemType>(new List<MetaDataMetadataItemType> { resource });

                            Agent.Logger.DebugFormat("Exit CreateFolder()");
                            DeferredResult<ResourceSet> deferred = new DeferredResult<ResourceSet>(rs);
                            implDeferred.DoCallbacks(deferred);
                        }
                        else if (webresponse.ConnectivityFailure != WebServiceCallResponse.ConnectionFailureType.NoFailure)
                        {
                            // Failure messages reuse the GetFolderMetaData resource keys, resolved
                            // through the Resource() extension; each failure branch logs before
                            // calling the errbacks.
                            Exception ex = new WebServiceCallException("DAV.Agent.ADCProductConnection.GetFolderMetaData.ExceptionConnectivity".Resource(), webresponse);
                            Agent.Logger.ErrorFormat("Exit CreateFolder with exception: {0}", ex);
                            implDeferred.DoErrbacks(ex);
                        }
                        else
                        {
                            // Status code and message fill the translated format string, as in
                            // GetFolderMetaData.
                            Exception ex = new WebServiceCallException(
                                string.Format("DAV.Agent.ADCProductConnection.GetFolderMetaData.ExceptionRequestFailed".Resource(),
                                webresponse.StatusCode, webresponse.StatusMessage), webresponse);
                            Agent.Logger.ErrorFormat("Exit CreateFolder with exception: {0}", ex);
                            implDeferred.DoErrbacks(ex);
                        }
                    }),
                                             new DAVWebServiceRequest("MKCOL", new DAVRequestParameter("allprop")));
                    // Returned right after Send; the response lambda completes it with the
                    // one-item set or an exception.
                    return implDeferred;
                }),
                new Deferred<ResourceSet>.FixError(RetryUnauthorizedADCRequest));
        }

        #endregion
    }
}
