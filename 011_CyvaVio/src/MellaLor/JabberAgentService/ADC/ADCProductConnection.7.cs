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
        public Deferred<CalDavEventsByDateResponse> GetCalendarEventsByDate(CalDavEventsByDateRequest request)
        {
            // Each run of this implementation builds a new call and deferred, because it may run a
            // second time after RetryUnauthorizedADCRequest has dealt with an unauthorised error.
            return Deferred<CalDavEventsByDateResponse>.DoAndRetryAfterFixError(
                new Deferred<CalDavEventsByDateResponse>.Implementation(() =>
                {
                    var deferred = new Deferred<CalDavEventsByDateResponse>();
                    try
                    {
                        var davRequestCall = CreateWebServiceCall();

                        davRequestCall.ContentType = "application/xml";

                        //For CHOD-17992
                        davRequestCall.Method = "GET";
                        string query = string.Format("{0}/range?startDate={1}&endDate={2}", this.ResourceToUri(request.ResourcePath).AbsoluteUri, request.StartDate, request.EndDate);
                        davRequestCall.Url = query;
                        // The attachment-link header and the user's Olson time zone id go with
                        // every request. This lets the server shape event times and attachments
                        // for the caller.
                        davRequestCall.Headers = new Dictionary<string, string>() {
                            {"X-ATTACHMENT-LINK", "true"},
                            {"UserTimeZone", GetOlsonTimezoneId()}
                        };

                        davRequestCall.Send(new WebServiceCall.ReceiveResponse((response) =>
                        {
                            // A connectivity failure or any status other than 200 counts as an
                            // error here and is logged.
                            if (response.ConnectivityFailure != WebServiceCallResponse.ConnectionFailureType.NoFailure || response.StatusCode != HttpStatusCode.OK)
                            {
                                Agent.Logger.ErrorFormat("Error getting Calendar items: {0}", response.StatusMessage);

                                // Only 401 goes to the errbacks, so only 401 reaches the retry
                                // fix. Every other failure comes back as a normal result that
                                // carries the status code, so callers must check StatusCode.
                                if (response.StatusCode == HttpStatusCode.Unauthorized)
                                {
                                    deferred.DoErrbacks(new DeferredError<CalDavEventsByDateResponse>(
                                        new WebServiceCallException(Context.ResourceManager.GetResourceTranslation("DAV.Agent.ADCProductConnection.GetCalendarItems"), response)));
                                }
                                else
                                {
                                    deferred.DoCallbacks(new DeferredResult<CalDavEventsByDateResponse>(
                                        new CalDavEventsByDateResponse(response.GetResponseBodyStream(), response.StatusCode, response.GetXLastModifiedDate())));
                                }
                            }
                            else
                            {
                                // If building or delivering the result throws, the error is logged
                                // and the same response is built and delivered a second time.
                                try
                                {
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
                        // Anything thrown while building or sending the call is handed to the
                        // errbacks instead of escaping the implementation.
                        deferred.DoErrbacks(new DeferredError<CalDavEventsByDateResponse>(e));
                    }

                    return deferred;
                }),
                new Deferred<CalDavEventsByDateResponse>.FixError(RetryUnauthorizedADCRequest));
        }

        public Deferred<CalDavEventsDeltaResponse> GetCalendarEventsDelta(CalDavEventsDeltaRequest request)
        {
            // Works like GetCalendarEventsByDate, but hits the changes endpoint and also sends the
            // last-modified time the caller already holds.
            return Deferred<CalDavEventsDeltaResponse>.DoAndRetryAfterFixError(
               new Deferred<CalDavEventsDeltaResponse>.Implementation(() =>
               {
                   var localDeferred = new Deferred<CalDavEventsDeltaResponse>();
                   try
                   {
                       var davRequestCall = CreateWebServiceCall();

                       davRequestCall.ContentType = "application/xml";

                       //For CHOD-17992
                       davRequestCall.Method = "GET";
                       string query = string.Format("{0}/changes?startDate={1}&endDate={2}&lastModifiedDateTime={3}", this.ResourceToUri(request.ResourcePath).AbsoluteUri, request.StartDate, request.EndDate, request.LastModifiedDateTime);
                       davRequestCall.Url = query;
                       davRequestCall.Headers = new Dictionary<string, string>() {
                            {"X-ATTACHMENT-LINK", "true"},
                            {"UserTimeZone", GetOlsonTimezoneId()}
                        };

                       davRequestCall.Send(new WebServiceCall.ReceiveResponse((response) =>
                       {
                           // Only 401 goes to the errbacks and so to the retry fix. Other failures
                           // come back as results with their status code.
                           if (response.ConnectivityFailure != WebServiceCallResponse.ConnectionFailureType.NoFailure || response.StatusCode != HttpStatusCode.OK)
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
                                   localDeferred.DoCallbacks(new DeferredResult<CalDavEventsDeltaResponse>(
                                                               new CalDavEventsDeltaResponse(response.GetResponseBodyStream(), response.StatusCode, response.GetXLastModifiedDate())));
                               }
                               catch (Exception ex)
                               {
                                   Agent.Logger.Error("Error getting calendar events.", ex);
                                   localDeferred.DoCallbacks(new DeferredResult<CalDavEventsDeltaResponse>(
                                                              new CalDavEventsDeltaResponse(response.GetResponseBodyStream(), response.StatusCode, response.GetXLastModifiedDate())));
                               }
                           }
                       }));
                   }
                   catch (Exception e)
                   {
                       Agent.Logger.Error("Error getting calendar events.", e);
                       localDeferred.DoErrbacks(new DeferredError<CalDavEventsDeltaResponse>(e));
                   }
                   return localDeferred;
               }), 
                new Deferred<CalDavEventsDeltaResponse>.FixError(RetryUnauthorizedADCRequest));
        }


        /// <summary>
        /// Passed to GetResponse so each item in a DAV response can be mapped into the collection's
        /// UID-based Windows paths and metadata types.
        /// </summary>
        internal class MetadataTransformHelper
        {
            private readonly ADCCollection _collection;
            private readonly WebServiceCallResponse _response;

            internal MetadataTransformHelper(ADCCollection collection, WebServiceCallResponse response)
            {
                _collection = collection;
                _response = response;
            }

            /// <summary>
            /// Returns how long the result stays valid, as TimeSpan text. For example, Date
            /// 10:00:00 and Expires 10:15:00 give "00:15:00". If Expires comes before Date, the
            /// result is negative. If either header is missing or cannot be parsed, it falls back
            /// to "00:05:00".
            /// </summary>
            public string GetRequestExpiration()
            {
                var expires = _response.Headers[HttpResponseHeader.Expires];
                var date = _response.Headers[HttpResponseHeader.Date];

                DateTime result;
                DateTime expire;
                TimeSpan expiTime;
                if (DateTime.TryParse(expires, out result) && DateTime.TryParse(date, out expire))
                {
                    expiTime = (result - expire);
                }
                else
                {
                    expiTime = new TimeSpan(0, 5, 0);
                }
                return expiTime.ToString();
            }

            /// <summary>
            /// The uri is ignored, so every item is given the UID of the collection this helper was
            /// built for.
            /// </summary>
            public string GetCollectionID(string uri)
            {
                return _collection.UID;
            }

            /// <summary>
            /// Drops the last backslash segment, so "M1\docs\a.doc" becomes "M1\docs". A single
            /// segment has no parent and gives "".
            /// </summary>
            public string GetParentUri(string uri)
            {
                var rsc_uri = GetUri(uri);
                var parts = rsc_uri.Split('\\').ToList();
                if (parts.Count < 2) return "";

                parts.RemoveAt(parts.Count - 1);
                var parent_path = string.Join("\\", parts);
            
                return parent_path;
            }

            public string GetPath(string uri)
            {
                var builder = new UriBuilder(uri);
                string itemUri = builder.Uri.LocalPath;

                // Forward slashes become backslashes so that GetParentUri can split on '\'.
                var path = itemUri.ReplaceStart(_collection.Uri, _collection.UID).Replace("/", "\\");

                return path;
            }

            public string GetUri(string uri)
            {
                return GetPath(uri);
            }

            /// <summary>
            /// The root item is named after the collection UID. All other names are cleaned for
            /// Windows.
            /// </summary>
            public string GetDisplayName(string displayName, string itemId)
            {
                //do not CleanName at root, expecting collection UID
                return !itemId.Equals("root", StringComparison.InvariantCultureIgnoreCase)
                    ? WindowsOSHelper.CleanName(displayName)
                    : _collection.UID;
            }

            /// <summary>
            /// Collections and names with no extension use typeName when it parses as a
            /// MetaDataTypes value, and Folder otherwise. Files are Email only for an exact ".msg"
            /// match, so ".MSG" gives Document.
            /// </summary>
            public string MetadataTypeFromPath(string displayName, bool isCollection, string typeName)
            {
                var ext = string.Empty;
                
                try
                {
                    ext = Path.GetExtension(WindowsOSHelper.CleanName(displayName));
                }
                catch
                {
                    // names that cannot be cleaned are treated as having no extension
                }

                if (string.IsNullOrEmpty(ext) || isCollection)
                {
                    MetaDataTypes parentType;
                    if (Enum.TryParse(typeName, out parentType))
                    {
                        return parentType.ToString();
                    }

                    return MetaDataTypes.Folder.ToString();
                }

                return (ext == ".msg" ? MetaDataTypes.Email : MetaDataTypes.Document).ToString();
            }

        }

        /// ///////////////////////////////////////////////
        /// FOLDER METADATA
        /// ///////////////////////////////////////////////

        /// <summary>
        /// Developer's Note
        /// This is the ADC guarenteed method
        /// </summary>
        public Deferred<ResourceSet> GetFolderMetaData(FolderMetaDataRequest request)
        {
            // The timer is disposed from the response callback below, so its span runs until the
            // response arrives, not only until this method returns.
            using ( var timer = new LoggableTimer(Context.Current.Logger, "Line 1252"))
            {
                return Deferred<ResourceSet>.DoAndRetryAfterFixError(
                    new Deferred<ResourceSet>.Implementation(() =>
                    {
                        var implDeferred = new Deferred<ResourceSet>();

                        var headers = new Dictionary<string, string>();

                        // For DepthInfinity no DEPTH header is sent, so the server's default depth
                        // applies. An unknown depth throws out of the implementation before
                        // anything is sent.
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

                        // Sent as "True" or "False", from bool.ToString.
                        headers.Add("FILE", request.SkipFolderResolving.ToString());

                        var davRequestCall = CreateWebServiceCall();
                        // When no mapping is needed, the matter URL is used exactly as given and
                        // Path is ignored.
                        davRequestCall.Url = request.NoPathMappingNeeded ? request.MatterURL : ResourceToUri(request.Path).ToString();
                        davRequestCall.Method = "PROPFIND";
                        davRequestCall.ContentType = "text/xml";
                        davRequestCall.Headers = headers;

               

                        davRequestCall.Send(new WebServiceCall.ReceiveResponse(webresponse =>
                        {
                            // Ends the outer timer here, when the response arrives.
                            using (timer) { }

                            using ( var transform= new LoggableTimer(Context.Current.Logger, "Transform"))
                            { 
                            if (webresponse.IsSuccessful)
                            {
                                try
                                {
                                    // The collection is looked up from the URI that actually
                                    // answered, which may differ from the requested URL.
                                    var collection = GetCollectionByUri(webresponse.ResponseUri.AbsoluteUri);

                                    var deferred = new DeferredResult<ResourceSet>(
                                        webresponse.GetResponse<ResourceSet>(new MetadataTransformHelper(collection, webresponse)));

                                    // A PROPFIND result is always a full set. Both dates take the
                                    // server's X-Last-Modified value so a later delta request can
                                    // start from it.
                                    deferred.Data.IsDelta = false;
                                    deferred.Data.LatestFullRequestDate = deferred.Data.LastModifiedDate = webresponse.GetXLastModifiedDate();
                                    implDeferred.DoCallbacks(deferred);
                                }
                                catch (Exception e)
                                {
                                    new DeferredExecutionException(Context.ResourceManager.GetResourceTranslation("DAV.Agent.ADCProductConnection.GetFolderMetaData.ExceptionResourceSet"), e);
                                    implDeferred.DoErrbacks(e);
                                }
                            }
                            else if (webresponse.ConnectivityFailure != WebServiceCallResponse.ConnectionFailureType.NoFailure)
                            {
                                implDeferred.DoErrbacks(new WebServiceCallException(Context.ResourceManager.GetResourceTranslation("DAV.Agent.ADCProductConnection.GetFolderMetaData.ExceptionConnectivity"), webresponse));
                            }
                            else
                            {
                                implDeferred.DoErrbacks(new WebServiceCallException(
                                                            string.Format(Context.ResourceManager.GetResourceTranslation("DAV.Agent.ADCProductConnection.GetFolderMetaData.ExceptionRequestFailed"),
                                                            webresponse.StatusCode, webresponse.StatusMessage), webresponse));
                            }
                            }
                        }),
                                                 new DAVWebServiceRequest("propfind", new DAVRequestParameter("allprop")));
                        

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
                    var implDeferred = new Deferred<ResourceTree>();

                    var headers = new Dictionary<string, string>();
                    string url;

                    // The FoldersOnly header is only sent when the tree is addressed by Path. A
                    // matter URL is used as it stands, with no extra headers.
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

                    davRequestCall.Send(new WebServiceCall.ReceiveResponse(webresponse =>
                    {
                        if (webresponse.IsSuccessful)
                        {
                            try
                            {
                                // Unlike GetFolderMetaData, the collection here is found from the
                                // requested URL.
                                var collection = GetCollectionByUri(url);

                                var tree = new ResourceTree { Resources = webresponse.GetResponse<ResourceSet>(new MetadataTransformHelper(collection, webresponse)).Resources };

                                var deferred = new DeferredResult<ResourceTree>(tree);
                                implDeferred.DoCallbacks(deferred);
                            }
                            catch (Exception e)
                            {
                                new DeferredExecutionException(Context.ResourceManager.GetResourceTranslation("DAV.Agent.ADCProductConnection.GetFolderStructure.ExceptionResourceTree"), e);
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
            // The delete call, its handling and its retries all live in ADCFileDelete. This class
            // only supplies the factory for web calls.
            return ADCFileDelete.ADCFileDeleteDeferred(destinationHttpPath, CreateWebServiceCall);
        }

        /// <summary>
        /// Gets the customization metadata
        /// </summary>
        /// <param name="destinationHttpPath"></param>
        /// <returns></returns>
        public Deferred<ContactsCustomizationResponse> GetContactsCustomization(string destinationHttpPath)
        {
            return ADCContactCustomization.ADCContactCustomizationDeferred(destinationHttpPath, CreateWebServiceCall);
        }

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
            // Folders resolve against the default collection and files against the Support
            // collection. The destination always uses the default collection.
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
            // Keeps the source directory and swaps in the new name, so "C:\M1\docs\a.doc" with
            // "b.doc" becomes "C:\M1\docs\b.doc". The combined path must be absolute or new Uri
            // throws. At a root, GetDirectoryName gives null and newName is used alone.
            var destinationPath = new Uri(Path.Combine(Path.GetDirectoryName(sourcePath) ?? string.Empty, newName));
            // A rename is a move that always overwrites and sends no unread message.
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
            // The destination name is mapped to its server URI. The local source file is passed
            // through unchanged.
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
            return ADCUploadValidation.StartValidation(filenameUri, sourceFile, filesize, fileAction, duplicateOption, keepAnnotations, CreateWebServiceCall, sourceUrl);
        }

        //UNTIL NET SUPPORTS OVERLOADS WITH DIFFERENT DEFAULT VALUES... KEEP THIS OVERLOAD
        public Deferred<bool> ValidateUploadEmail(string sourceFile, string filename, long filesize, FileAction fileAction, DuplicacteFileOption duplicateOption, KeepAnnotationsType keepAnnotations)
        {
            string filenameUri = ResourceToUri(filename).ToString();
            return ADCUploadValidation.StartValidation(filenameUri, sourceFile, filesize, fileAction, duplicateOption, keepAnnotations, CreateWebServiceCall, "");
        }

        public Deferred<bool> UploadFile(string sourcePath, string destinationPath, string unreadMsg, DuplicacteFileOption duplicateOption, DateTime creationDate, DateTime lastModifiedDate)
        {
            // Both paths are passed through as given, with no ResourceToUri mapping, unlike move,
            // copy and validate.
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
            return Deferred<ResourceSet>.DoAndRetryAfterFixError( 
                new Deferred<ResourceSet>.Implementation(() =>
                {
                    Agent.Logger.DebugFormat("Enter CreateFolder()");
                    Deferred<ResourceSet> implDeferred = new Deferred<ResourceSet>();

                    var davRequestCall = CreateWebServiceCall();
                    davRequestCall.Method = "MKCOL";
                    davRequestCall.ContentType = "application/xml";
                    // MKCOL creates a collection at the mapped URI. On success, the returned item
                    // is built here from the request, not read from the server.
                    davRequestCall.Url = ResourceToUri(destinationPath).ToString();
                    davRequestCall.Send(new WebServiceCall.ReceiveResponse(webresponse =>
                    {
                        if (webresponse.IsSuccessful)
                        {
                            var collection = GetCollectionByUri(webresponse.ResponseUri.AbsoluteUri);

                            // DisplayName drops anything after the last dot, so "Docs.2019"
                            // becomes "Docs". Path uses backslashes, while Http keeps the path as
                            // passed in.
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
                            // Both dates use the local UTC clock, because no server last-modified
                            // value is read for MKCOL.
                            ResourceSet rs = new ResourceSet();
                            rs.LatestFullRequestDate = DateTime.UtcNow;
                            rs.LastModifiedDate = DateTime.UtcNow;
                            rs.Resources = new Collection<MetaDataMetadataItemType>(new List<MetaDataMetadataItemType> { resource });

                            Agent.Logger.DebugFormat("Exit CreateFolder()");
                            DeferredResult<ResourceSet> deferred = new DeferredResult<ResourceSet>(rs);
                            implDeferred.DoCallbacks(deferred);
                        }
                        else if (webresponse.ConnectivityFailure != WebServiceCallResponse.ConnectionFailureType.NoFailure)
                        {
                            // The error messages reuse the GetFolderMetaData resource keys.
                            Exception ex = new WebServiceCallException("DAV.Agent.ADCProductConnection.GetFolderMetaData.ExceptionConnectivity".Resource(), webresponse);
                            Agent.Logger.ErrorFormat("Exit CreateFolder with exception: {0}", ex);
                            implDeferred.DoErrbacks(ex);
                        }
                        else
                        {
                            Exception ex = new WebServiceCallException(
                                string.Format("DAV.Agent.ADCProductConnection.GetFolderMetaData.ExceptionRequestFailed".Resource(),
                                webresponse.StatusCode, webresponse.StatusMessage), webresponse);
                            Agent.Logger.ErrorFormat("Exit CreateFolder with exception: {0}", ex);
                            implDeferred.DoErrbacks(ex);
                        }
                    }),
                                             new DAVWebServiceRequest("MKCOL", new DAVRequestParameter("allprop")));
                    return implDeferred;
                }),
                new Deferred<ResourceSet>.FixError(RetryUnauthorizedADCRequest));
        }

        #endregion
    }
}
