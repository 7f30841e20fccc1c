/*
 * Saves translated message items to the resx file at FolderLocations.ResourceFilePath and reads
 * them back as key/message items. Both operations take a static lock, so within the process a read
 * never overlaps a write, even across instances.
 */
using MellaLor.Utilities;
using MellaLor.Utilities.ElvoLix.Resources;
using System.Collections.Generic;
using System.IO;
using System.Resources;

namespace CyvaVio.Desktop.Agent.Providers
{
    /// <summary>
    /// The Default client resources provider stores the client resources (translation key/translated message)
    /// in the following file: ResourceFilePath.
    /// </summary>
    internal class ResourcesFileStorageProvider : IResourcesStorageProvider
    {
        private static object _lock = new object();

        public ResourcesFileStorageProvider() { }

        public void UpdateResourceStorage(IEnumerable<ResourceMessageItem> resources)
        {
            lock (_lock)
            {
                // The writer produces the whole file from the given items, so keys not in this
                // call are not carried over from the previous contents.
                using (ResXResourceWriter resW = new ResXResourceWriter(FolderLocations.ResourceFilePath))
                {
                    foreach (ResourceMessageItem item in resources)
                    {
                        resW.AddResource(item.Key, item.Message);
                    }

                    // Generate writes the collected resources out before the writer is disposed.
                    resW.Generate();
                }
            }
        }

        public IEnumerable<ResourceMessageItem> GetResourcesFromStorage()
        {
            lock (_lock)
            {
                // Each read parses the file again, and nothing is cached between calls.
                using (ResXResourceReader resReader = new ResXResourceReader(FolderLocations.ResourceFilePath))
                {
                    try
                    {

                        var resources = new List<ResourceMessageItem>();

                        // Iterate through the resources.
                        System.Collections.IDictionaryEnumerator d = resReader.GetEnumerator();
                        while (d.MoveNext())
                        {
                            resources.Add(new ResourceMessageItem()
                            {
                                Key = d.Key.ToString(),
                                Message = d.Value == null ? string.Empty : d.Value.ToString()
                            });
                        }
                        resReader.Close();
                        return resources;
                    }
                    catch(FileNotFoundException)
                    {
                        // A missing file is logged with its path, and the exception is then
                        // rethrown to the caller.
                        Agent.Logger.Error(string.Format("File Not Found: {0}", FolderLocations.ResourceFilePath));
                        resReader.Close();
                        throw;
                    }
                }
            }
        }
    }
}
