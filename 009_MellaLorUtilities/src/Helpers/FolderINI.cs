using System;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Text.RegularExpressions;
using MellaLor.Utilities.Services;

namespace MellaLor.Utilities.Helpers
{
  /// <summary>
  /// Helper class to read and write the directory meta data from/to folder metadata file if it exists.
  /// Folder metadata file gets to be hidden.
  /// </summary>
  public static class FolderINI
  {
    /// <summary>
    /// Fixed file name that marks a folder; it is matched exactly and case-sensitively by
    /// IsFolderMetadataFile.
    /// </summary>
    private const string FolderMetadataFile = "0EBCEB01B5234E9B83B49C61AF291035";
    private const string MetadataTypeElement = "MetaDataType";

    /// <summary>
    /// Check if a file is a hidden folder metadata file.
    /// </summary>
    /// <param name="filePath">File path.</param>
    /// <returns>True if it is folder metadata file, false if not.</returns>
    public static bool IsFolderMetadataFile(string filePath)
    {
      return FolderMetadataFile.Equals(Path.GetFileName(filePath));
    }

    /// <summary>
    /// Creates a hidden directory if it doesn't exist
    /// </summary>
    /// <param name="folderPath"></param>
    /// <param name="metaDataType"></param>
    /// <returns>is a reference to the created sub-directory. </returns>
    [ExcludeFromCodeCoverage]
    public static DirectoryInfo CreateNSEDirectoryIfNotExists(string folderPath, MetaDataTypes metaDataType)
    {
      var directoryInfo = WindowsOSHelper.CreateDirectoryIfNotExists(folderPath);

      // Only writes when the stored type differs; a missing file reads as AllowDrop, so asking for
      // AllowDrop on a folder with no file writes nothing.
      if (GetMetaDataType(folderPath) != metaDataType)
      {
        try
        {
          // Write a file with meta data.
          string filePath = Path.Combine(folderPath, FolderINI.FolderMetadataFile);

          // OpenOrCreate keeps the old contents, so the length is cut to the written position
          // afterwards; without that, a shorter new value would leave old bytes trailing.
          using (var writer = new StreamWriter(new FileStream(filePath, FileMode.OpenOrCreate, FileAccess.Write, FileShare.ReadWrite)) { AutoFlush = true })
          {
            // Content looks like <MetaDataType>3</MetaDataType>, holding the enum's integer value.
            writer.Write(string.Format("<{0}>{1}</{0}>", MetadataTypeElement, (int)metaDataType));
            writer.BaseStream.SetLength(writer.BaseStream.Position);
          }

          // Sets Hidden as the only attribute, replacing any others on the file.
          File.SetAttributes(filePath, FileAttributes.Hidden);
        }
        catch (Exception ex)
        {
          // A failed write is logged and the directory is still returned.
          Context.Current.Logger.Error("Failed to write folder metadata file.", ex);
        }
      }

      return directoryInfo;
    }

    /// <summary>
    /// Removes a directory.
    /// </summary>
    /// <param name="folderPath">Path to be removed.</param>
    /// <returns>Returns true if it was removed.</returns>
    /// <remarks>It will delete the directory even if it is not empty.</remarks>
    public static bool TryDeleteNSEDirectory(string folderPath)
    {
      try
      {
        // The marker is deleted first, then the folder recursively; any exception is reported as
        // false.
        string filePath = Path.Combine(folderPath, FolderINI.FolderMetadataFile);
        WindowsOSHelper.TryDeleteFileIfExists(filePath);
        var result = WindowsOSHelper.TryDeleteFolderIfExists(folderPath, true);
        return result;
      }
      catch (Exception)
      {
        return false;
      }
    }

    /// <summary>
    /// Reads the meta data from a folder.
    /// </summary>
    /// <param name="folderPath">The path to read from.</param>
    /// <returns>The meta daata type, AllowDrop if there is no metadata file, None if no supported value is found.</returns>
    public static MetaDataTypes GetMetaDataType(string folderPath)
    {
      MetaDataTypes metaDataType = MetaDataTypes.None;

      try
      {
        string filePath = Path.Combine(folderPath, FolderINI.FolderMetadataFile);

        // No marker means the folder allows drops by default.
        if (!WindowsOSHelper.FileExists(filePath))
        {
          return MetaDataTypes.AllowDrop;
        }

        string contents = File.ReadAllText(filePath);
        Match match = Regex.Match(contents, string.Format("<{0}>{1}<\\/{0}>", MetadataTypeElement, "(\\d+)"));
        if (match.Success)
        {
          // A number outside the enum is cast as is; a number too large for Int32 throws and is
          // logged, giving None.
          metaDataType = (MetaDataTypes) Convert.ToInt32(match.Groups[1].Value);
        }
      }
      catch (Exception ex)
      {
        // Read errors are logged and None is returned, so callers cannot tell a damaged file from
        // an unsupported value.
        Context.Current.Logger.Error("Failed to read folder metadata file.", ex);
      }

      return metaDataType;
    }
  }
}
