/*
 * Validates an upload request in stages and reports the outcome through a
 * Deferred<ValidationResult>. Process can run pre-queue checks (same source and destination, an
 * in-progress queued item for the destination, path length). For overwrites it then runs local
 * checks on stub files and folder sync metadata. Only when every stage that runs passes does it
 * ask the provider to validate the file or create the folder. A local failure resolves the
 * deferred before Process returns, while provider outcomes resolve it later from callbacks.
 * Progress goes out through two static events, so each handler hears from every instance.
 */
using MellaLor.Utilities;
using MellaLor.Utilities.Helpers;
using MellaLor.Utilities.NamespaceExtensions;
using MellaLor.Utilities.Jabber.Messages;
using MellaLor.Utilities.ElvoLix.Files;
using MellaLor.Utilities.Services;
using System.Linq;
using System.Text;

namespace CyvaVio.Desktop.Agent.ADC.Files
{
    internal class ValidateUploadProcessor
    {
        public static event FolderUploadProgressHandler FolderCreationStatusChanged;
        public static event FileUploadProgressHandler FileUploadStatusChanged;

        /// <summary>
        /// A destination path over 225 characters fails the length check unless the request is an
        /// email document: a 226-character path is rejected and a 225-character one passes.
        /// </summary>
        private const int _maximumUploadPathLength = 225;

        private readonly UploadValidationRequest _request;
        private readonly IADCResourceProvider _provider;
        /// <summary>
        /// Process creates a new deferred on each call. The provider callbacks read this field when
        /// they run, not when they are registered.
        /// </summary>
        private Deferred<ValidationResult> _deferred;

        public ValidateUploadProcessor(UploadValidationRequest request,
            IADCResourceProvider provider)
        {
            _request = request;
            _provider = provider;
        }

        /// <summary>
        /// Each check returns null to mean it passed. The first non-null result is delivered
        /// through DoCallbacks, so the deferred handed back is already resolved. When ADCValidation
        /// is reached, the deferred is resolved later by the provider's callbacks.
        /// </summary>
        public Deferred<ValidationResult> Process()
        {
            _deferred = new Deferred<ValidationResult>();
            ValidationResult prevalidationResult, localValidationResult;

            if (_request.IncludePreValidation)
            {
                prevalidationResult = PreQueueValidation(_request);
                if (prevalidationResult != null)
                {
                    _deferred.DoCallbacks(prevalidationResult);
                    return _deferred;
                }
            }

            // Stub-file and sync-folder checks apply only to overwrites; other file actions go
            // straight to the provider.
            if (_request.FileAction == FileAction.Overwrite)
            {
                localValidationResult = LocalValidation(_request);
                if (localValidationResult != null)
                {
                    _deferred.DoCallbacks(localValidationResult);
                    return _deferred;
                }
            }

            ADCValidation(_request);
            return _deferred;
        }

        /// <summary>
        /// Runs only the path-length check and reports a failure as an Error progress event built
        /// from the move request. It raises a folder item if this processor's source path is a
        /// directory and a file item otherwise, carrying the failure message. It returns false on
        /// failure and true when the path fits.
        /// </summary>
        public bool HandlePrevalidationLengthCheck(FileMoveRequest request)
        {
            ValidationResult result = DoPrevalidationLengthCheck();

            if (result != null)
            {
                if (WindowsOSHelper.GetIOType(_request.SourceFilePath) == IOTypes.directory)
                {
                    var directoryRequest = GetFolderCreateItemFromMoveRequest(request);
                    directoryRequest.ProgressType = ProgressInformation.ProgressType.Error;
                    directoryRequest.ErrorMessage = result.Response.ValidateFailure.Message;
                    RaiseFolderUploadStatusChanged(directoryRequest);
                }
                else
                {
                    FileUploadItem fileReq = GetFileUploadItemFromMoveRequest(request);
                    fileReq.ProgressType = ProgressInformation.ProgressType.Error;
                    fileReq.ErrorMessage = result.Response.ValidateFailure.Message;
                    RaiseFileUploadStatusChanged(fileReq);
                }

                return false;
            }
            else
            {
                return true;
            }
        }

        /// <summary>
        /// The type of the source path picks the branch: a directory leads to folder creation and
        /// anything else to file validation.
        /// </summary>
        private void ADCValidation(UploadValidationRequest request)
        {
            if (WindowsOSHelper.GetIOType(request.SourceFilePath) == IOTypes.directory)
            {
                ProcessFolderCreation(request);
            }
            else
            {
                ProcessFileCreation(request);
            }
        }

        private void ProcessFileCreation(UploadValidationRequest request)
        {
            // When the source file does not exist, a size of 1 is sent to the provider instead of
            // its length.
            long filesize = 1;
            var file = new System.IO.FileInfo(request.SourceFilePath);
            if (file.Exists)
            {
                filesize = file.Length;
            }

            Deferred<bool> validateUpload = null;

            validateUpload = _provider.ValidateFileUpload(request.DestinationFilePath,
                request.SourceFilePath,
                filesize,
                request.FileAction,
                request.DuplicateAction,
                request.KeepAnnotations,
                request.NoPathMappingNeeded,
                request.DestinationUrlPath,
                request.SourceUrl,
                request.NewName);

            // Success resolves with no failure and FolderCreatedDuringValidation false. A
            // DeferredValidationException is turned into a result carrying its failure. The second
            // ValidationResult argument is false for PreConditionFail, StoredSearchQueryParameters
            // or ConflictingResult and true for any other code. Any other exception is passed on
            // through DoErrbacks.
            validateUpload.AddCallback(
            success =>
            {
                _deferred.DoCallbacks(
                     new ValidationResult(
                        new UploadValidationResponse
                        {
                            FolderCreatedDuringValidation = false
                        }, false));

                return success;

            }, failure =>
            {
                var error = failure.Exception as DeferredValidationException;
                if (error != null)
                {
                    var canContinue = error.Failure.ValidationFailureCode != WebResponseFailureCode.PreConditionFail &&
                        error.Failure.ValidationFailureCode != WebResponseFailureCode.StoredSearchQueryParameters &&
                        error.Failure.ValidationFailureCode != WebResponseFailureCode.ConflictingResult;

                    _deferred.DoCallbacks(new ValidationResult(
                        new UploadValidationResponse
                        {
                            ValidateFailure = error.Failure,
                            FolderCreatedDuringValidation = false,
                        }, canContinue));
                }
                else
                {
                    _deferred.DoErrbacks(failure.Exception);
                }

                return failure;
            });
        }

        /// <summary>
        /// Raises Start and then Messages before calling CreateFolder, because the same item object
        /// is reused and its ProgressType is changed before each raise. End follows success or a
        /// validation failure, and Error follows any other exception.
        /// </summary>
        private void ProcessFolderCreation(UploadValidationRequest request)
        {
            Deferred<MellaLor.JabberAgentService.ADC.ResourceSet> createDirRes = null;

            FolderCreateItem item = new FolderCreateItem(request);

            item.ProgressType = ProgressInformation.ProgressType.Start;
            RaiseFolderUploadStatusChanged(item);
            item.ProgressType = ProgressInformation.ProgressType.Messages;
            RaiseFolderUploadStatusChanged(item);

            createDirRes = _provider.CreateFolder(item);
            // Success resolves with FolderCreatedDuringValidation true. For a validation failure
            // the second ValidationResult argument is false only for MethodNotAllowed or
            // TargetLocked.
            createDirRes.AddCallback(
                   success =>
                   {
                       item.ProgressType = ProgressInformation.ProgressType.End;
                       RaiseFolderUploadStatusChanged(item);

                       _deferred.DoCallbacks(
                           new ValidationResult(
                              new UploadValidationResponse
                              {
                                  FolderCreatedDuringValidation = true
                              }, false));

                       return success;

                   }, failure =>
                   {
                       var error = failure.Exception as DeferredValidationException;
                       if (error != null)
                       {
                           //ResourceAlreadyExists = 405,
                           //ResourceIsLocked = 403,
                           var canContinue = error.Failure.ValidationFailureCode != WebResponseFailureCode.MethodNotAllowed &&
                           error.Failure.ValidationFailureCode != WebResponseFailureCode.TargetLocked;

                           item.ProgressType = ProgressInformation.ProgressType.End;
                           RaiseFolderUploadStatusChanged(item);

                           _deferred.DoCallbacks(new ValidationResult(
                               new UploadValidationResponse
                               {
                                   ValidateFailure = error.Failure,
                                   FolderCreatedDuringValidation = false
                               }, canContinue));

                       }
                       else
                       {
                           item.ProgressType = ProgressInformation.ProgressType.Error;
                           RaiseFolderUploadStatusChanged(item);

                           _deferred.DoErrbacks(failure.Exception);
                       }

                       return failure;
                   });
        }

        private void RaiseFolderUploadStatusChanged(FolderCreateItem item)
        {
            if (FolderCreationStatusChanged != null)
            {
                FolderCreationStatusChanged(item);
            }
        }

        private void RaiseFileUploadStatusChanged(FileUploadItem item)
        {
            if (FileUploadStatusChanged != null)
            {
                FileUploadStatusChanged(item);
            }
        }

        /// <summary>
        /// The stub check runs first: a stub file that has changed fails with reason StubFiled
        /// before folder metadata is read. Both failures here pass true as the second
        /// ValidationResult argument, and null means both checks passed.
        /// </summary>
        private ValidationResult LocalValidation(UploadValidationRequest request)
        {
            if (StubFiles.IsStubFile(request.SourceFilePath) && StubFiles.HasChanged(request.SourceFilePath))
            {
                string resourceString = Context.ResourceManager.GetResourceTranslation("DAV.Agent.ValidateFileProcessor.LocalValidation.ExceptionStubFile");
                FileValidationFailure validationFailureDueRehydrate =
                   new FileValidationFailure(resourceString,
                                             FileValidationFailure.ValidationFailureReason.StubFiled,
                                             0);

                return new ValidationResult(new UploadValidationResponse { ValidateFailure = validationFailureDueRehydrate }, true);

            }

            var folderMetadata = FolderINI.GetMetaDataType(System.IO.Path.GetDirectoryName(request.SourceFilePath));
            // This is a bit test, so metadata holding Sync together with other flags passes, and
            // any value without the Sync bit fails with reason ReadOnly.
            if ((folderMetadata & (MetaDataTypes.Sync)) != MetaDataTypes.Sync)
            {
                string resourceString = Context.ResourceManager.GetResourceTranslation("DAV.Agent.ValidateFileProcessor.LocalValidation.ExceptionReadOnly");
                FileValidationFailure readOnlyTargetFolder =
                    new FileValidationFailure(resourceString,
                                              FileValidationFailure.ValidationFailureReason.ReadOnly,
                                              0);

                return new ValidationResult(new UploadValidationResponse { ValidateFailure = readOnlyTargetFolder }, true);
            }

            return null;
        }

        /// <summary>
        /// The self-target test compares the strings exactly, so paths that differ only in case
        /// pass it. Queued items for the destination block the upload only while one is InProgress.
        /// These two failures pass false as the second ValidationResult argument, and the length
        /// check passes true.
        /// </summary>
        private ValidationResult PreQueueValidation(UploadValidationRequest request)
        {
            if (request.DestinationFilePath == request.SourceFilePath)
            {
                FileValidationFailure selfTargetFailure =
                     FileValidationFailure.GetValidationFailure(FileValidationFailure.ValidationFailureReason.DestinationSameAsSource, 0, FileValidationFailure.ItemType.Document);

                return new ValidationResult(new UploadValidationResponse { ValidateFailure = selfTargetFailure }, false);
            }

            var fileUploadItems = PersistentQueue.GetItemsByWebPath(request.DestinationFilePath);

            var activeTransfers = fileUploadItems.Any(uploadItem => uploadItem.InProgress);
            if (activeTransfers)
            {
                FileValidationFailure readOnlyTargetFolder =
                    FileValidationFailure.GetValidationFailure(FileValidationFailure.ValidationFailureReason.ConflictInPersistentQueue, 0, FileValidationFailure.ItemType.Document);

                return new ValidationResult(new UploadValidationResponse { ValidateFailure = readOnlyTargetFolder }, false);
            }

            return DoPrevalidationLengthCheck();
        }

        /// <summary>
        /// Reads the processor's own _request rather than taking a parameter, so
        /// HandlePrevalidationLengthCheck and PreQueueValidation check the same request. The
        /// message is formatted with the 225 limit and a shortcut form of the destination. That
        /// form is built from the UID of the first WebDAV collection in CurrentCollections, if
        /// there is one.
        /// </summary>
        private ValidationResult DoPrevalidationLengthCheck()
        {
            if (!_request.IsEmailDocument && _request.DestinationFilePath.Length > _maximumUploadPathLength)
            {
                StringBuilder message = new StringBuilder();

                string libId = string.Empty;
                var myDocumentsCollection = _provider.CurrentCollections.Where(x => x.CollectionType == ADCCollection.ADCCollectionType.WebDAV).FirstOrDefault();
                if (myDocumentsCollection != null)
                {
                    libId = myDocumentsCollection.UID;
                }

                message.AppendFormat(Context.ResourceManager.GetResourceTranslation("DAV.Agent.ValidateFileProcessor.PreQueueValidation.ExceptionPath"), _maximumUploadPathLength, _request.GetShortcutDestinationFilePath(libId));

                FileValidationFailure pathLengthFailure =
                    new FileValidationFailure(message.ToString(),
                                              FileValidationFailure.ValidationFailureReason.Error,
                                              0);

                return new ValidationResult(new UploadValidationResponse { ValidateFailure = pathLengthFailure }, true);
            }

            return null;
        }

        #region Utilities
        /// <summary>
        /// Copies the move request's fields positionally into the FileUploadItem constructor, so
        /// the order of arguments must match that constructor.
        /// </summary>
        private FileUploadItem GetFileUploadItemFromMoveRequest(FileMoveRequest request)
        {
            return new FileUploadItem(request.Source, request.Destination, request.UnreadMsg, request.CreationDate,
                request.Action, request.DuplicateAction, request.KeepAnnotations, request.UploadSnapshotAction,
                request.UploadFailureDirectory, null, request.EmailMoveSource, request.EmailDestination, request.NoPathMappinNeeded, request.DestinationUrlPath, request.SourceUrl, request.NewFileName);
        }

        /// <summary>
        /// Builds a folder item with FolderOption.Normal and converts the file duplicate action
        /// into a folder duplicate option.
        /// </summary>
        private FolderCreateItem GetFolderCreateItemFromMoveRequest(FileMoveRequest request)
        {
            return new FolderCreateItem(request.CreationDate, FolderOption.Normal, request.FolderCreatedDuringValidation,
                EnumTranslations.TranslateDupFileToDupFolderOption(request.DuplicateAction), request.Refresh, request.Source, request.Destination, request.SourceUrl, request.DestinationUrlPath, request.NewFileName);
        }
        #endregion
    }
}
