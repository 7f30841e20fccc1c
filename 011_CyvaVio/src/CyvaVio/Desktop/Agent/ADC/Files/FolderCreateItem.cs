using System;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Security;
using System.Xml.Serialization;
using MellaLor.Utilities.ElvoLix.Files;
using MellaLor.Utilities.Services;

namespace CyvaVio.Desktop.Agent.ADC.Files
{
  /// <summary>
  /// this class holds a request to create a folder
  /// </summary>
  public class FolderCreateItem
  {
    /// <summary>
    /// Queue entry for a new folder action; this overload generates a fresh hyphenated GUID ("D"
    /// format) as the Uid.
    /// </summary>
    internal FolderCreateItem(DateTime creationDate, FolderOption folderOption, bool folderCreatedDuringValidation,
        DuplicacteFolderOption duplicateOption, bool refreshFolder, string localPath, string webPath,
        string sourceUrl = "", string destinationUrl = "", string newFileName = ""
        )
        : this(Guid.NewGuid().ToString("D"), creationDate, folderOption, folderCreatedDuringValidation, duplicateOption,
            refreshFolder,
            localPath,
            webPath, sourceUrl, destinationUrl, newFileName)
    {
    }

    /// <summary>
    /// Built from an upload validation request: the folder counts as created during validation,
    /// refresh is off and the creation date is the current local time.
    /// </summary>
    internal FolderCreateItem(UploadValidationRequest item)
        : this(Guid.NewGuid().ToString("D"), DateTime.Now,
            EnumTranslations.TranslateFileActionToFolderOption(item.FileAction), true,
            EnumTranslations.TranslateDupFileToDupFolderOption(item.DuplicateAction), false, item.SourceFilePath,
            item.DestinationFilePath, item.SourceUrl, item.DestinationUrlPath, item.NewName)
    {
    }

    /// <summary>
    /// Rebuilds an entry from a stored queue item, keeping its Guid so the action is tracked under
    /// the same id; a missing creation date becomes DateTime.MinValue.
    /// </summary>
    internal FolderCreateItem(FolderQueueItem i)
        : this(i.Guid, i.CreationDate.GetValueOrDefault(), i.FolderActionType, false,
            i.DuplicateActionType, i.RefreshFolder, i.LocalPath, i.WebPath, i.SourceUrl, i.DestinationUrl,
            i.NewFolderName, i.ProgressStatusType)
    {
      // Set again after the chained constructor has already assigned the same value.
      ProgressType = i.ProgressStatusType;
    }

    /// <summary>
    /// The constructor that every other overload chains to; it assigns all state, and FailCount
    /// starts at zero.
    /// </summary>
    internal FolderCreateItem(string guid, DateTime creationDate, FolderOption folderOption, bool folderCreatedDuringValidation,
        DuplicacteFolderOption duplicateOption, bool refreshFolder, string localPath,
        string webPath, string sourceUrl = "", string destinationUrl = "",
        string newFileName = "", MellaLor.Utilities.Jabber.Messages.ProgressInformation.ProgressType progressType = default(MellaLor.Utilities.Jabber.Messages.ProgressInformation.ProgressType))
    {
      Uid = guid;
      CreationDate = creationDate;
      FolderOption = folderOption;
      FolderCreatedDuringValidation = folderCreatedDuringValidation;
      DuplicateFolderOption = duplicateOption;
      ProgressType = progressType;
      RefreshFolder = refreshFolder;
      LocalPath = localPath;
      WebPath = webPath;
      SourceUrl = sourceUrl;
      DestinationUrl = destinationUrl;
      NewFolderName = newFileName;
    }

    /// <summary>
    /// unique identifier for this ADD/DELETE action
    /// </summary>
    internal string Uid { get; set; }

    /// <summary>
    /// Time added to the queue.
    /// </summary>
    internal DateTime CreationDate { get; set; }

    /// <summary>
    /// Action to perform.
    /// </summary>
    internal FolderOption FolderOption { get; set; }

    /// <summary>
    /// DefaultValue only affects serializers and designers; the property itself starts at the
    /// enum's zero value unless a constructor sets it.
    /// </summary>
    [DefaultValue(DuplicacteFolderOption.Reject)]
    internal DuplicacteFolderOption DuplicateFolderOption { get; set; }

    /// <summary>
    /// the progress type of the folder.
    /// </summary>
    internal MellaLor.Utilities.Jabber.Messages.ProgressInformation.ProgressType ProgressType { get; set; }

    internal bool RefreshFolder { get; set; }

    /// <summary>
    /// number of failed attempts.
    /// </summary>
    internal int FailCount { get; set; }

    /// <summary>
    /// returns folder name
    /// </summary>
    internal string FolderName
    {
      get
      {
        // A KeepBoth duplicate uses the renamed folder's last segment, but only when a new name
        // was supplied; otherwise the name comes from the local path.
        if (DuplicateFolderOption == DuplicacteFolderOption.KeepBoth && !String.IsNullOrEmpty(NewFolderName))
          return Path.GetFileName(NewFolderName);
        else
          return Path.GetFileName(LocalPath);
      }
    }

    /// <summary>
    /// returns webpath's parent
    /// </summary>
    internal string ParentWebPath
    {
      // Returns null when WebPath is a root or null, so callers must handle a missing parent.
      // Under Mono the parent comes back with '/' separators; the agent's paths take '\'.
      get { return Path.GetDirectoryName(WebPath)?.Replace('/', '\\'); }
    }

    /// <summary>
    /// item local file path
    /// </summary>
    internal string LocalPath { get; set; }

    /// <summary>
    /// item Web folder path
    /// </summary>
    internal string WebPath { get; set; }

    /// <summary>
    /// item Adc webPath
    /// </summary>
    internal string AdcCWebPath { get; set; }

    /// <summary>
    /// file Source Url
    /// </summary>
    internal string SourceUrl { get; set; }

    /// <summary>
    /// file Destination Url
    /// </summary>
    internal string DestinationUrl { get; set; }

    /// <summary>
    /// new folder name
    /// </summary>
    [DefaultValue("")]
    public string NewFolderName { get; set; }

    /// <summary>
    /// folder was created during validation
    /// </summary>
    internal bool FolderCreatedDuringValidation { get; set; }

    /// <summary>
    /// the id the caller knows the folder by (the queue id)
    /// </summary>
    internal string LocalId
    {
      get { return Uid; }
    }

    /// <summary>
    /// the kind of collection the folder is on the service
    /// </summary>
    internal MetaDataTypes CollType
    {
      get { return MetaDataTypes.Folder; }
    }

    /// <summary>
    /// name the folder gets on the service
    /// </summary>
    internal string DisplayName
    {
      get { return FolderName; }
    }

    /// <summary>
    /// whether the local folder is hidden
    /// </summary>
    internal bool IsHidden
    {
      get { return Directory.Exists(LocalPath) && (File.GetAttributes(LocalPath) & FileAttributes.Hidden) == FileAttributes.Hidden; }
    }

    /// <summary>
    /// last write time (UTC) of the local folder; DateTime.MinValue when there is none
    /// </summary>
    internal DateTime LastModifiedDate
    {
      get { return Directory.Exists(LocalPath) ? Directory.GetLastWriteTimeUtc(LocalPath) : DateTime.MinValue; }
    }

    /// <summary>
    /// the modification date the folder keeps on the service (that of the local folder)
    /// </summary>
    internal DateTime ModificationDate
    {
      get { return LastModifiedDate; }
    }


    /// <summary>
    /// error message
    /// </summary>
    [DefaultValue("")]
    internal string ErrorMessage { get; set; }

    /// <summary>
    /// True while the action may still run (not started, running or paused) and false once it has
    /// finished in any way.
    /// </summary>
    internal bool InProgress
    {
      get
      {
        switch (ProgressType)
        {
          case MellaLor.Utilities.Jabber.Messages.ProgressInformation.ProgressType.Not_Started:
          case MellaLor.Utilities.Jabber.Messages.ProgressInformation.ProgressType.In_Progress:
          case MellaLor.Utilities.Jabber.Messages.ProgressInformation.ProgressType.Paused:
            return true;
          case MellaLor.Utilities.Jabber.Messages.ProgressInformation.ProgressType.Failed:
          case MellaLor.Utilities.Jabber.Messages.ProgressInformation.ProgressType.Completed:
          case MellaLor.Utilities.Jabber.Messages.ProgressInformation.ProgressType.Error:
            return false;
          default:
            // A progress value added later must be listed here, or reading InProgress will throw.
            throw new Exception(String.Format("unknown progress type: {0}", ProgressType));
        }
      }
    }

    /// <summary>
    /// removes the provider name segment from the uri
    /// </summary>
    public string RemoveProviderName(string providerName, string uri)
    {
      // Null or empty input gives an empty string, never null.
      if (String.IsNullOrEmpty(uri))
        return String.Empty;

      // This is a case-sensitive substring test, so a provider name in a different case returns
      // the uri unchanged.
      if (!uri.Contains(providerName))
        return uri;

      // Only the third backslash-separated segment is removed, with a case-insensitive match. For
      // example, "\\host\prov\a" splits into "", "", "host", "prov", "a", so a provider equal to
      // "host" is the segment dropped.
      var uriParts = uri.Split('\\').ToList();
      // look to see if the webpath match the providerName 
      if (uriParts.Count() > 2 && uriParts[2].Equals(providerName, StringComparison.InvariantCultureIgnoreCase))
      {
        // remove
        uriParts.RemoveAt(2);
      }

      // Rejoins the segments with single backslashes, so leading empty segments keep the leading
      // double backslash.
      var retval = String.Join(@"\", uriParts);
      return retval;
    }
  }
}
