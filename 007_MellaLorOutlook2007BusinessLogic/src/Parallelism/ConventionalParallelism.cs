/*
 * Implements IParallelismProvider, but SwampThreads always throws NotSupportedException.
 * Folder-tree requests therefore need another provider, such as the DotnetParallelism used by
 * OutlookContentManagerService.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using MellaLor.Utilities.ElvoLix.Files;
using MellaLor.Utilities.Services;

namespace MellaLor.Outlook2007.BusinessLogic.Parallelism
{
    public class ConventionalParallelism : IParallelismProvider
    {
        public ConcurrentDictionary<string, ResourceTree> SwampThreads(Func<string, string, string, string, ResourceTree> action, IList<FolderTreeRequest> requests)
        {
            throw new NotSupportedException();
        }
    }
}
