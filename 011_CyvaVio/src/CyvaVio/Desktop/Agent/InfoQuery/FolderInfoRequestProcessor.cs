/*
 * Fetches a folder's metadata from an IADCResourceProvider and turns the flat resource list into
 * FolderContentMetaData entries of folders, emails and files, handed back through a Deferred.
 * Process stores the request, start time and a new Deferred in fields, then picks one of two
 * success callbacks; each reads those fields and completes the Deferred, so an instance serves one
 * request at a time. SuccessCallback groups resources under their parent Uri, while
 * NoPathMappingSuccessCallback puts everything into a single entry. GetFileMetadata wraps the
 * asynchronous flow in a blocking wait with a configured timeout and returns one file matching the
 * path's name.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Threading;
using MellaLor.JabberAgentService.ADC;
using MellaLor.Utilities;
using MellaLor.Utilities.Extensions;
using MellaLor.Utilities.Helpers;
using MellaLor.Utilities.ElvoLix.Files;
using MellaLor.Utilities.Services;
using CyvaVio.Desktop.Agent.ADC;

namespace CyvaVio.Desktop.Agent.InfoQuery
{
    class FolderInfoRequestProcessor
    {
        private FolderMetaDataRequest _request;
        private Deferred<FolderMetaDataResponse> _deferred;
        //this is logging variable
        private DateTime _starttime;

        /// <summary>
        /// Resets the per-request fields before starting the provider call, because the callbacks
        /// read _request and _starttime and complete whatever _deferred holds. The returned
        /// Deferred is completed later from a callback, not by this method.
        /// </summary>
        public Deferred<FolderMetaDataResponse> Process(FolderMetaDataRequest request, IADCResourceProvider provider)
        {
            _starttime = DateTime.Now;
            _request = request;
            _deferred = new Deferred<FolderMetaDataResponse>();

            // required for rebuild index in folder not mapped to any matter scenario in outlook.
            if (request.NoPathMappingNeeded || request.SkipFolderResolving)
            {
                provider.GetFolderMetaData(request)
                        .AddCallback(NoPathMappingSuccessCallback)
                        .AddErrorback(ErrorCallback);
            }
            else
            {
                provider.GetFolderMetaData(request)
                        .AddCallback(SuccessCallback)
                        .AddErrorback(ErrorCallback);
            }

            return _deferred;
        }

        /// <summary>
        /// Forwards the provider's exception to the caller's Deferred and returns the error
        /// unchanged so the provider chain still sees it.
        /// </summary>
        private DeferredResult<ResourceSet> ErrorCallback(DeferredError<ResourceSet> error)
        {
            _deferred.DoErrbacks(error.Exception);

            return error;
        }

        /// <summary>
        /// Builds one FolderContentMetaData per parent Uri. For example, with request Path "C:\A",
        /// root resource {Uri u1, Path "c:\a"}, folder {Uri u2, Parent u1} and file {Uri u3, Parent
        /// u2}, the folder is added to u1's Folders; then u2 gets its own entry with path taken
        /// from the folder resource, and the file goes into u2's Files, giving two entries.
        /// </summary>
        private DeferredResult<ResourceSet> SuccessCallback(DeferredResult<ResourceSet> result)
        {
            Agent.Logger.InfoFormat("FolderInfoRequestProcessor: Got metadata content from ADC {0}", _request);

            // The root is matched on Path ignoring case; when nothing matches, the request path
            // itself is used as both key and path.
            var rootResource = result.Data.Resources.FirstOrDefault(resource => _request.Path.Equals(resource.Path, StringComparison.InvariantCultureIgnoreCase));
            var rootUri = rootResource == null ? _request.Path : rootResource.Uri;
            var rootPath = rootResource == null ? _request.Path : rootResource.Path;

            var htResources = new Dictionary<string, FolderContentMetaData>
                                   {
                                       {
                                           rootUri, 
                                           new FolderContentMetaData
                                               {
                                                   ResourceUri = rootUri,
                                                   ResourcePath = rootPath
                                               }
                                       }
                                   };

            // The root is skipped here since it is already an entry; resources are handled in list
            // order, so a parent's entry may be created before its own resource is reached.
            foreach (var resource in result.Data.Resources.Where(resource => resource.Uri != rootUri))
            {
                // A parent that is not yet known gets an entry on first sight, labelled with the
                // parent's Uri and, when the parent is in the result set, its Path.
                if (!htResources.ContainsKey(resource.ParentUri))
                {
                    var parentUri = resource.ParentUri;
                    // Only used for the display path; a parent missing from the result keeps its
                    // Uri as its path.
                    var parentInResult = result.Data.Resources.FirstOrDefault(r => r.Uri == parentUri);
                    htResources.Add(
                        resource.ParentUri, 
                        new FolderContentMetaData
                            {
                                ResourceUri = parentUri,
                                ResourcePath = parentInResult == null ? parentUri : parentInResult.Path
                            }
                        );
                }

                var parentResource = htResources[resource.ParentUri];

                if (resource.IsCollection)
                {
                    parentResource.Folders.Add(AdcItem.CreateAdcFolder(resource));
                    continue;
                }

                AdcItem adcItem = AdcItem.CreateAdcItem(resource);
                if(adcItem is AdcEmail)
                {
                    // Emails are listed twice, as an email and, rebuilt as a plain file, in Files
                    // as well.
                    parentResource.Emails.Add(adcItem as AdcEmail);

                    // EAM has no references in DB, for these we will get email records for file system mail docs(non EAM). 
                    // We need to show these documents in folder which has parent email
                    resource.Type = "StdFile";
                    adcItem = AdcItem.CreateAdcItem(resource);
                    parentResource.Files.Add(adcItem as AdcFile);
                    continue;
                }

                parentResource.Files.Add(adcItem as AdcFile);
            }
            Agent.Logger.InfoFormat("GetFolder Process complete {0} Total Milliseconds:{1}", _request, DateTime.Now.Subtract(_starttime).TotalMilliseconds);
            // Completes the caller's Deferred; entry order follows dictionary enumeration, with
            // the root added first.
            _deferred.DoCallbacks(new FolderMetaDataResponse { MetaData = htResources.Values.ToList() });
            return result;
        }

        /// <summary>
        /// Puts every resource, the root included, into one unnamed FolderContentMetaData with no
        /// Uri or path set, so the response always holds exactly one entry. Emails go only to
        /// Emails here, not also to Files.
        /// </summary>
        private DeferredResult<ResourceSet> NoPathMappingSuccessCallback(DeferredResult<ResourceSet> result)
        {
            Agent.Logger.InfoFormat("FolderInfoRequestProcessor.NoPathMappingSuccessCallback: Got metadata content from ADC {0}", _request);

            List<FolderContentMetaData> metaDataList = new List<FolderContentMetaData>();
            FolderContentMetaData folderContentMetaData = new FolderContentMetaData();

            foreach (var resource in result.Data.Resources)
            {
                if (resource.IsCollection)
                {
                    folderContentMetaData.Folders.Add(AdcItem.CreateAdcFolder(resource));
                    continue;
                }

                AdcItem adcItem = AdcItem.CreateAdcItem(resource);
                if (adcItem is AdcEmail)
                {
                    folderContentMetaData.Emails.Add(adcItem as AdcEmail);
                    continue;
                }
                folderContentMetaData.Files.Add(adcItem as AdcFile);
            }

            metaDataList.Add(folderContentMetaData);

            Agent.Logger.InfoFormat("GetFolder Process complete {0} Total Milliseconds:{1}", _request, DateTime.Now.Subtract(_starttime).TotalMilliseconds);
            _deferred.DoCallbacks(new FolderMetaDataResponse { MetaData = metaDataList });
            return result;
        }

        /// <summary>
        /// Runs Process on a new instance with the cache bypassed and then blocks the calling
        /// thread until a callback fires or the timeout elapses.
        /// </summary>
        internal static AdcFile GetFileMetadata(string resourceFilePath, IADCResourceProvider provider)
        {
            var folderInfoRequestProcessor = new FolderInfoRequestProcessor();
            const bool isNonPathMappingRequired = true;
            var deferred = folderInfoRequestProcessor.Process(new FolderMetaDataRequest(resourceFilePath, FolderMetaDataRequest.CacheUsageOptions.BypassCache, default(FolderMetaDataRequest.DepthTypes), false, String.Empty, isNonPathMappingRequired), provider);

            List<FolderContentMetaData> metaData = null;
            AutoResetEvent resetEvent = new AutoResetEvent(false);
            Exception exception = null;

            try
            {
                // Both callbacks record their outcome in locals and release the wait; an exception
                // while reading the result is captured so it is rethrown on the waiting thread.
                deferred.AddCallback(result =>
                {
                    try
                    {
                        metaData = result.Data.MetaData;
                    }
                    catch (Exception e)
                    {
                        exception = e;
                    }
                    finally
                    {
                        resetEvent.TrySet();
                    }

                    return result;
                },
                    error =>
                    {
                        exception = error.Exception;
                        resetEvent.TrySet();
                        return error;
                    });

                // The ShortRequest app setting is the wait limit in milliseconds; a missing or
                // non-numeric value makes int.Parse throw, which the catch below logs and
                // rethrows.
                bool isResponseReceived = resetEvent.WaitOne(int.Parse(ConfigurationManager.AppSettings["ShortRequest"]));
                if (!isResponseReceived)
                {
                    exception =
                        new TimeoutException(string.Format(Context.ResourceManager.GetResourceTranslation("DAV.Agent.FolderInfoRequestProcessor.GetFileMetadata.Exception"),
                                                           resourceFilePath));
                }

                if (exception != null)
                {
                    throw exception;
                }

                // Appends the emails to the first entry's Files list itself, so a name match can
                // return either kind; the match compares the name from the path ignoring case, and
                // null means no match.
                if (metaData.Count > 0)
                {
                    var files = metaData[0].Files;
                    files.AddRange(metaData[0].Emails.Cast<AdcFile>());

                    return files.FirstOrDefault(file => file.Name.Equals(WindowsOSHelper.GetFileName(resourceFilePath), StringComparison.InvariantCultureIgnoreCase));
                }

                return null;
            }
            catch (Exception ex)
            {
                // Every failure, including the timeout, is logged and rethrown with the original
                // stack.
                Context.Current.Logger.Error("Can't get file metadata.", ex);
                throw;
            }
            finally
            {
                // The wait handle is closed on every exit path.
                resetEvent.Close();
            }
        }
    }
}
