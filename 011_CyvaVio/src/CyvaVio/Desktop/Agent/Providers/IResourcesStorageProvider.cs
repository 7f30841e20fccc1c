/*
 * Internal contract for writing resource message items to storage and reading them back.
 */
using System.Collections.Generic;

using MellaLor.Utilities;
using MellaLor.Utilities.ElvoLix.Resources;

namespace CyvaVio.Desktop.Agent.Providers
{
    internal interface IResourcesStorageProvider
    {
        void UpdateResourceStorage(IEnumerable<ResourceMessageItem> resources);

        IEnumerable<ResourceMessageItem> GetResourcesFromStorage();
    }
}
