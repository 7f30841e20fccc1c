/*
 * Converts the data of a drop on a namespace extension into local file paths. GetFileDropList
 * first tries an internal-drop dictionary, then the standard FileDrop list. If both yield nothing,
 * it falls back to TryGetFromStream, which writes virtual file contents to disk and returns the
 * new paths. GetDroppedFileInfo pairs each path with the entry at the same index in the
 * FileNameMap format. IsInsideFolder stops descriptor names from writing outside the target
 * folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using LogicNP.EZNamespaceExtensions;
using MellaLor.Utilities;

namespace MellaLor.ExplorerIntegration.Presenters
{
    public class DragDropHelper
    {
        public static List<DroppedFile> GetDroppedFileInfo(NSEDragEventArgs args)
        {
            // Passing true makes any stream fallback write into a fresh subfolder for this drop.
            var dropFilePaths = GetFileDropList(args, true);
            var fileNameMap = GetfileNameMapList(args);

            // Pairing is by position: path i gets fileNameMap[i] when the map has any entries,
            // otherwise null.
            return dropFilePaths.Select((t, i) => new DroppedFile(t, fileNameMap.Any() ? fileNameMap[i] : null)).ToList();
        }

        public static List<string> GetfileNameMapList(NSEDragEventArgs args)
        {
            // The wide-character format is preferred; the result is cast to MemoryStream and
            // disposed after reading.
            using (var stream = (MemoryStream)(args.Data.GetData("FileNameMapW") ?? args.Data.GetData("FileNameMap")))
            {
                if (stream != null && stream.Length > 0)
                {
                    var reader = new StreamReader(stream);
                    // Entries are separated by a double NUL. After splitting, any single NULs left
                    // inside an entry are stripped out. For example, "a.txt\0\0b.txt\0\0\0\0"
                    // splits into "a.txt", "b.txt", "", "".
                    var data = reader.ReadToEnd().Split(new[] { "\0\0" }, StringSplitOptions.None);
                    var names = data.Select(s => s.Replace("\0", "")).ToList();
                    // Reversing, removing leading blanks and reversing back trims only trailing
                    // empty entries. Blank entries in the middle stay, so indices still line up
                    // with the drop paths.
                    names.Reverse();

                    while (names.Count > 0 && string.IsNullOrWhiteSpace(names[0]))
                    {
                        names.RemoveAt(0);
                    }
                    names.Reverse();
                    return names;
                }
            }
            // Returned when neither format is present or the stream is empty; GetDroppedFileInfo
            // then uses null names.
            return new List<string>();
        }

        public static List<string> GetFileDropList(NSEDragEventArgs args, bool useUniqueDirectory = false)
        {
            var dropFilePaths = new List<string>();

            // An internal drop takes precedence. Only the dictionary keys are used as paths; the
            // long values are ignored.
            if (args.Data.GetDataPresent("NSEInternalDrop"))
            {
                var internalFiles = args.Data.GetData("NSEInternalDrop") as Dictionary<string, long>;

                if (internalFiles != null)
                {
                    dropFilePaths = new List<string>(internalFiles.Keys);
                }
            }
            else if (args.Data.GetDataPresent(DataFormats.FileDrop))
            {
                try
                {
                    // On failure the error is logged and the list stays empty, so the stream
                    // fallback below is tried.
                    dropFilePaths = new List<string>((string[])args.Data.GetData(DataFormats.FileDrop));
                }
                catch (Exception ex)
                {
                    Context.Current.Logger.Error("Can't get data for dropped file items.", ex);
                }
            }

            // Also reached when the internal dictionary was null or empty.
            if (dropFilePaths.Count == 0)
            {
                return TryGetFromStream(args, useUniqueDirectory);
            }

            return dropFilePaths;
        }

        public static List<string> TryGetFromStream(NSEDragEventArgs args, bool useUniqueDirectory)
        {
            var tempFiles = new List<string>();
            var tempFileDescriptors = args.Data.GetFileDescriptors();
            if (tempFileDescriptors == null)
                return tempFiles;

            // A new GUID subfolder per call keeps same-named files from separate drops apart.
            // Otherwise the shared folder is reused.
            var outlookDataFolderSubPath = useUniqueDirectory ? Path.Combine(FolderLocations.OutlookDataFolder(), Guid.NewGuid().ToString()) : FolderLocations.OutlookDataFolder();

            if (!Directory.Exists(outlookDataFolderSubPath))
            {
                Directory.CreateDirectory(outlookDataFolderSubPath);
            }

            for (int i = 0; i < tempFileDescriptors.Length; i++)
            {
                Stream stream = null;
                // Content index i matches descriptor i. A null result adds no path for that
                // descriptor.
                var data = args.Data.GetFileContent(i);
                if (data != null)
                {
                    // Three content shapes are converted into a Stream; any other type leaves
                    // stream null.
                    if (data is IntPtr)
                        stream = Utils.GetStreamFromStorage((IntPtr)data);
                    else if (data is Stream)
                        stream = data as Stream;
                    else if (data is HandleRef)
                        stream = Utils.GetStreamFromHGLOBAL((HandleRef)data);

                    var fileName = Path.Combine(outlookDataFolderSubPath, tempFileDescriptors[i].FileName);

                    // A descriptor name containing ".." or a rooted path could resolve outside the
                    // folder. Such entries are skipped, and their stream is closed.
                    if (!IsInsideFolder(outlookDataFolderSubPath, fileName))
                    {
                        if (stream != null)
                            stream.Close();
                        continue;
                    }

                    // In the shared folder, an existing file of the same name is returned as-is
                    // without being rewritten.
                    if (!useUniqueDirectory && File.Exists(fileName))
                    {
                        tempFiles.Add(fileName);
                        continue;
                    }

                    using (var fileStream = File.Create(fileName))
                    {
                        // Copies in 1024-byte chunks until Read returns 0.
                        var buffer = new byte[1024];
                        int count;
                        while ((count = stream.Read(buffer, 0, buffer.Length)) != 0)
                        {
                            fileStream.Write(buffer, 0, count);
                        }
                    }
                    stream.Close();

                    tempFiles.Add(fileName);
                }
            }
            return tempFiles;
        }

        private static bool IsInsideFolder(string folder, string path)
        {
            // Appending a separator stops "C:\data" from matching "C:\data2\x". The comparison
            // ignores case.
            var root = Path.GetFullPath(folder).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            return Path.GetFullPath(path).StartsWith(root, StringComparison.OrdinalIgnoreCase);
        }
    }
}
