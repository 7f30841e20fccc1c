using System;
using System.Collections.Generic;

using MellaLor.JabberAgentService.ADC;
using MellaLor.Utilities;
using MellaLor.Utilities.ElvoLix;
using MellaLor.Utilities.ElvoLix.Calendar;
using MellaLor.Utilities.ElvoLix.Contacts;
using MellaLor.Utilities.ElvoLix.Files;
using MellaLor.Utilities.ElvoLix.FeaturesArea;
using MellaLor.Utilities.ElvoLix.Resources;
using MellaLor.Utilities.ElvoLix.TimeAndBilling;
using MellaLor.Utilities.Services;

using CyvaVio.Desktop.Agent.ADC.Files;
using CyvaVio.Desktop.Agent.OnePass;

namespace CyvaVio.Desktop.Agent.ADC
{
    /// <summary>
    /// Contract for a connection to the practice-management service; each file, contact, calendar
    /// and timer operation returns a Deferred that completes asynchronously.
    /// </summary>
    public interface IADCResourceProvider
    {
        /// <summary>
        /// Reports whether this provider serves the named resource, so callers can pick among
        /// several providers.
        /// </summary>
        bool WillProvideResource(string resource);

        bool WillProvideProductResource(PaProductFamily productFamily);

        bool IsConnected { get; }

        string Name { get; set; }

        string ClientGuid { get; }

        PaProductFamily ProductFamily { get; }

        List<ADCCollection> CurrentCollections { get; }

        int RegistrationType { get; set; }

        event ConnectionChanged OnConnectionChanged;

        /// <summary>
        /// A null argument means the caller does not say whether the user signed off.
        /// </summary>
        void Disconnect(bool? userHasSignedOff);

        /// <summary>
        /// Uses the token provider for sign-on; the Deferred reports whether the connection was
        /// made.
        /// </summary>
        Deferred<bool> Connect(IAccessTokenProvider tokenProvider);

        /// <summary>
        ///     Uploads a locally stored file to the remote Pa file system.
        /// </summary>
        /// <param name="localPath">The local path of the file to upload.</param>
        /// <param name="sourcePath">Path of the file in Pa</param>
        /// <param name="destinationPath">The path on Pa file system where to upload the file.</param>
        /// <param name="unreadMsg">PA message for matters to flag for unread file count purposes</param>
        /// <returns>A Deferred object on witch to register a callback for successful, failed and cancelled operations.</returns>
        Deferred<bool> UploadFile(
            string localPath,
            string sourcePath,
            string destinationPath,
            string unreadMsg,
            DateTime creationDate,
            DateTime lastModifiedDate,
            DuplicacteFileOption duplicateOption,
            bool noPathMappingNeeded = false,
            string destinationUrlPath = "");

        /// <summary>
        /// The returned ResourceSet describes the folder as created remotely.
        /// </summary>
        Deferred<ResourceSet> CreateFolder(FolderCreateItem item);

        /// <summary>
        ///     Downloads a file stored on Pa File System in the specified local directory.
        /// </summary>
        /// <param name="fileDownloadRequest">Information needed to do the file download</param>
        /// <param name="meta">A reference for the file to be downloaded.</param>
        /// <returns>A Deferred object on witch to register a callback for successful, failed and cancelled operations.</returns>
        Deferred<FileDownloadResponse> DownloadFile(FileDownloadRequest fileDownloadRequest, AdcFile meta);

        /// <summary>
        /// Overload without file metadata, for callers holding only the request.
        /// </summary>
        Deferred<FileDownloadResponse> DownloadFile(FileDownloadRequest fileDownloadRequest);

        Deferred<ContactList> GetContacts(ContactsGetRequest request);

        Deferred<VCFData> DownloadContact(string path);

        Deferred<bool> UploadContact(ContactSendRequest request);

        Deferred<bool> DeleteContact(string destinationHttpPath);

        Deferred<ContactsCustomizationResponse> GetContactsCustomization(string path);

        Deferred<ActivitiesGetResponse> GetActivities(string path);

        Deferred<TimersGetResponse> GetAllTimers(string path);

        /// <summary>
        /// Checks an upload, move or copy before it is sent; duplicateOption and keepAnnotations
        /// are passed through unchanged to that check.
        /// </summary>
        Deferred<bool> ValidateFileUpload(
            string filename,
            string sourceFile,
            long filesize,
            FileAction fileAction,
            DuplicacteFileOption duplicateOption,
            KeepAnnotationsType keepAnnotations,
            bool noPathMappingNeeded = false,
            string destinationUrlPath = "",
            string sourceUrl = "",
            string newName = "");

        /// <summary>
        /// The optional trailing parameters default to no override, so existing calls keep working
        /// when they are omitted.
        /// </summary>
        Deferred<bool> MoveFile(
            string sourceHttpPath,
            string destinationHttpPath,
            DuplicacteFileOption duplicateOption,
            KeepAnnotationsType keepAnnotations,
            bool noPathMappingNeeded = false,
            string destinationUrlPath = "",
            string sourceURL = "",
            string newFileName = "");

        Deferred<FileRenameResponse> RenameFile(FileRenameRequest request);

        Deferred<bool> CopyFile(
            string sourceHttpPath,
            string destinationHttpPath,
            DuplicacteFileOption duplicateOption,
            KeepAnnotationsType keepAnnotations,
            bool noPathMappingNeeded = false,
            string destinationUrlPath = "",
            string sourceURL = "",
            string newFileName = "");

        /// <summary>
        ///     Deletes a remote file stored on Pa File System.
        /// </summary>
        /// <param name="destinationHttpPath">The path of the file to be deleted in HTTP path format.</param>
        /// <returns>A Deferred object on witch to register a callback for successful, failed and cancelled operations.</returns>
        Deferred<bool> DeleteFile(FilePaths destinationHttpPath);

        /// <summary>
        ///     Deletes an orphaned remote file stored on Pa File System.
        /// </summary>
        /// <param name="request">The path of the file to be deleted in HTTP path format.</param>
        /// <returns>A Deferred object on witch to register a callback for successful, failed and cancelled operations.</returns>
        Deferred<bool> DeleteOrphanedFile(FilePaths request);

        /// <summary>
        /// Returns only the collections of the requested type.
        /// </summary>
        Deferred<ADCCollection[]> GetCollections(ADCCollection.ADCCollectionType type);

        Deferred<ResourceSet> GetFolderMetaData(FolderMetaDataRequest request);

        Deferred<MattersResponse> GetMatters(MattersRequest request);

        Deferred<TaskCodesResponse> GetTaskCodes(TaskCodesRequest request);

        Deferred<CreateNewTimerResponse> CreateNewTimer(CreateNewTimerRequest request);

        Deferred<UpdateTimersResponse> UpdateTimers(UpdateTimersRequest request);

        Deferred<DeleteTimerResponse> DeleteTimer(DeleteTimerRequest request);

        Deferred<RateGetResponse> GetRate(RateGetRequest request);

        Deferred<ResourceTree> GetFolderStructure(FolderTreeRequest request);

        Deferred<CalDavSendResponse> UploadCalDavItem(CalDavSendRequest request);

        /// <summary>
        /// Takes CalDAV-specific paths rather than the FilePaths used for matter files.
        /// </summary>
        Deferred<bool> DeleteCalDavItem(CalDavFilePaths destinationHttpPath);

        Deferred<CalDavGetResponse> GetCalendarItems(CalDavGetRequest request);

        Deferred<CalDavDownloadAttachmentResponse> DownloadCalendarAttachment(CalDavDownloadAttachmentRequest request);

        Deferred<MattersResponse> GetRecentMatters(RecentMattersRequest request);

        Deferred<CategoriesDavResponse> GetCategories(CategoriesDavRequest request);

        Deferred<FileTypesResponse> GetFileTypes(FileTypesRequest request);

        Deferred<CalDavEventsByDateResponse> GetCalendarEventsByDate(CalDavEventsByDateRequest request);

        /// <summary>
        /// Fetches only changes since a prior sync, unlike GetCalendarEventsByDate, which fetches a
        /// date range.
        /// </summary>
        Deferred<CalDavEventsDeltaResponse> GetCalendarEventsDelta(CalDavEventsDeltaRequest request);

        /// <summary>
        /// Synchronous, unlike the rest of the contract; returns metadata for the CalDAV provider.
        /// </summary>
        ProviderMetadata GetCalDavProviderMetadata();

        ProviderMetadata GetCalendarEventsProviderMetadata();

        /// <summary>
        /// Synchronous; reports which features the connected service offers.
        /// </summary>
        Features GetFeatureInfo();
    }
}
