/*
 * Declares a contract that turns a list of folder tree requests into ResourceTree results held in
 * a string-keyed concurrent dictionary.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using MellaLor.Utilities.ElvoLix.Files;
using MellaLor.Utilities.Services;

namespace MellaLor.Outlook2007.BusinessLogic.Parallelism
{
    public interface IParallelismProvider
    {
        ConcurrentDictionary<string, ResourceTree> SwampThreads(Func<string, string, string, string, ResourceTree> action, IList<FolderTreeRequest> requests);
    }
}
