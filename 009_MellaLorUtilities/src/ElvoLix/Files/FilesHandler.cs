/*
 * Sends file and folder operations as typed request and response pairs through the inherited
 * SendPayload, and adds logging, empty-list fallbacks and user-facing errors around some of them.
 * GetFolders and GetFolderResourceMappers return an empty list when the response holds a null
 * list. GetFolders rewraps a timeout with a localized message naming the requested path.
 * DeleteFiles shows a message box listing failed deletions unless every failure is a "could not
 * resolve in tree" error. RenameFile shows any exception to the user and returns a failed response
 * instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using MellaLor.Utilities.Jabber;
using MellaLor.Utilities.ElvoLix.Resources;
using MellaLor.Utilities.ElvoLix.ResourceMapping;
using MellaLor.Utilities.Services;
using MellaLor.Utilities.UI;

namespace MellaLor.Utilities.ElvoLix.Files {
    /// <summary>
    /// Sends file operations over the elvolix channel, using the given namespace for these
    /// payloads.
    /// </summary>
    public class FilesHandler : ElvoLixHandler {
        /// <summary>
        /// Every payload sent by this handler goes through the given channel under this namespace
        /// URI.
        /// </summary>
        public FilesHandler(ElvoLixChannel channel) : base(channel, "http://cyvavio.com/wsf/files") {}

        public List<FolderContentMetaData> GetFolders(FolderMetaDataRequest request) {
            try {
                // A null MetaData list becomes an empty one, so callers can iterate without a null
                // check.
                List<FolderContentMetaData> metaData = SendPayload<FolderMetaDataRequest, FolderMetaDataResponse>(request).MetaData;
                return metaData ?? new List<FolderContentMetaData>();
            } catch (TimeoutException ex) {
                // The localized template receives request.Path as {0}. The original timeout is
                // kept as the InnerException of the exception thrown to the caller.
                string message = string.Format(
                    ResourceMessagesManager.Instance().GetResourceTranslation("DAV.Utilities.FilesHandler.GetFolders.ExceptionTimeout"), request.Path);
                var timeoutException = new TimeoutException(message, ex);
                Context.Current.Logger.Error("GetFolders TimeoutException.", timeoutException);
                throw timeoutException;
            } catch (Exception ex) {
                Context.Current.Logger.Error("GetFolders Exception.", ex);
                // A bare throw rethrows with the original stack trace, after logging.
                throw;
            }
        }

        public void DownloadFileFromServer(FileDownloadRequest request) {
            SendPayload<FileDownloadRequest, FileDownloadResponse>(request);
            Context.Current.Logger.InfoFormat("Download complete webPath: {0}, localPath: {1}", request.Source, request.Destination);
        }

        public void CancelFiles(FileUploadCancelRequest request) {
            SendPayload<FileUploadCancelRequest, FileUploadCancelResponse>(request);
        }

        public FileDeleteResponse DeleteFiles(List<FilePaths> deleteRequests) {
            FileDeleteResponse fileDeleteResponse = null;
            try {
                fileDeleteResponse = SendPayload<FileDeleteRequest, FileDeleteResponse>(new FileDeleteRequest(deleteRequests));
                bool isFalseDeleteError = false;
                // Failures are inspected only when a response exists and reports Success as false.
                // A null response is returned as is.
                if (!(fileDeleteResponse == null || fileDeleteResponse.Success)) {
                    // The flag ends true only if every failed entry's message contains the phrase,
                    // compared case-insensitively. The first other message sets it false and stops
                    // the loop. An empty FailedRequests list leaves it false, so the box still
                    // opens with just the two header lines.
                    foreach (var failedResponse in fileDeleteResponse.FailedRequests) {
                        //Workaround ——— if row.ErrorMessage.Exists -- "Could not resolve in tree" then ignore this error
                        if (failedResponse.ErrorMessage.IndexOf(@"Could not resolve in tree", StringComparison.OrdinalIgnoreCase) >= 0) {
                            isFalseDeleteError = true;
                        } else {
                            isFalseDeleteError = false;
                            break;
                        }
                    }
                    if (!isFalseDeleteError) {
                        var sb = new StringBuilder();

                        var resourceMessageKeyBaseException =
                            ResourceMessagesManager.Instance().GetResourceTranslation("DAV.Utilities.FilesHandler.DeleteFiles.ExceptionBaseMessage");

                        var resourceMessageKeyColumnHeader =
                            string.Format("{0} -- {1}", ResourceMessagesManager.Instance().GetResourceTranslation("DAV.Utilities.DeleteExceptionBaseName"),
                                ResourceMessagesManager.Instance().GetResourceTranslation("DAV.Utilities.DeleteExceptionBaseReason")
                                );


                        sb.AppendLine(resourceMessageKeyBaseException);
                        sb.AppendLine(resourceMessageKeyColumnHeader);

                        // Each failure adds one line with the file name part of the resource path,
                        // then the server's message, for example "a.docx -- Access denied".
                        fileDeleteResponse.FailedRequests.ForEach(f => sb.AppendLine(string.Format("{0} -- {1}", Path.GetFileName(f.Request.ResourcePath), f.ErrorMessage)));
                        // Shows the message box and does not throw. The caller still receives the
                        // failed response below.
                        PaMessageBox.ShowError(sb.ToString());
                    }
                }
            } catch (Exception ex) {
                Context.Current.Logger.Error("Error deleting File.", ex);
                throw;
            }
            // Returned whether or not errors were shown, and null if SendPayload produced null.
            return fileDeleteResponse;
        }

        public void SendFilesAndFolders(FileOrFolderUploadRequest request) {
            SendPayload<FileOrFolderUploadRequest, FileOrFolderUploadResponse>(request);
        }

        public void DeleteOrphanedMonitoringFilesAsync(DeleteOrphanedFilesRequest request) {
            // Passes null as the second argument instead of naming a response type, and reads no
            // response.
            SendPayload(request, null);
        }

        public List<ResourceMapper> GetFolderResourceMappers() {
            // Asks only for mappers of the Folders type. A null Mappers list becomes an empty one
            // below.
            ResourceMappingResponse resourceMappingResponse =
                SendPayload<ResourceMapping.ResourceMappingRequest, ResourceMappingResponse> (new ResourceMapping.ResourceMappingRequest(ResourceMapper.Types.Folders));

            List<ResourceMapper> mappers = resourceMappingResponse.Mappers;
            Context.Current.Logger.Info("Got folder contents.");
            return mappers ?? new List<ResourceMapper>();
        }

        public UploadValidationResponse ValidateUpload(UploadValidationRequest request) {
            // Hands request.Clone() to SendPayload instead of request itself.
            return SendPayload<UploadValidationRequest, UploadValidationResponse>(request.Clone());
        }

        public ResourceTree GetFolderTree(FolderTreeRequest request) {
            return SendPayload<FolderTreeRequest, ResourceTree>(request);
        }

        public FileRenameResponse RenameFile(FileRenameRequest request) {
            try {
                // Any failure, including a timeout, is shown with its message and turned into a
                // response built with false. Callers learn of failure only from the returned
                // response.
                return SendPayload<FileRenameRequest, FileRenameResponse>(request);
            } catch (Exception e) {
                PaMessageBox.ShowError(e.Message);
                return new FileRenameResponse(false);
            }
        }

        public TransferTokenResponse GetTranferToken() {
            var request = new TransferTokenRequest();
            return SendPayload<TransferTokenRequest, TransferTokenResponse>(request);
        }
    }
}
