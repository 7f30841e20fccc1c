/*
 * Delegates for file upload progress, for folder creation with its resource provider, and for
 * folder upload progress notifications.
 */
using MellaLor.Utilities.Services;

namespace CyvaVio.Desktop.Agent.ADC.Files
{
    internal delegate void FileUploadProgressHandler(FileUploadItem status);

    internal delegate void FolderCreatedHandler(FolderCreateItem item, IADCResourceProvider provider);

    public delegate void FolderUploadProgressHandler(FolderCreateItem status);
}
