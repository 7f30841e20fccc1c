/*
 * Runs a caller-supplied folder-tree builder over the requests in parallel and collects the
 * results in a concurrent dictionary keyed by matter id. The constructor's token lets the loop be
 * cancelled. Cancellation and other failures are logged rather than rethrown, so callers get
 * whatever results were added before the stop.
 */
using MellaLor.Utilities;
using MellaLor.Utilities.ElvoLix.Files;
using MellaLor.Utilities.Services;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace MellaLor.Outlook2007.BusinessLogic.Parallelism
{
    public class DotnetParallelism : IParallelismProvider
    {
        private ParallelOptions _options;

        public DotnetParallelism(CancellationToken cancellationToken = default(CancellationToken))
        {
            _options = new ParallelOptions();
            // Without a token the options keep their default, so the loop cannot be cancelled.
            if (cancellationToken != CancellationToken.None)
            {
                _options.CancellationToken = cancellationToken;
            }
        }

        public ConcurrentDictionary<string, ResourceTree> SwampThreads(Func<string, string, string, string, ResourceTree> action, IList<FolderTreeRequest> requests)
        {
            var conDic = new ConcurrentDictionary<string, ResourceTree>();
            try
            {
                Parallel.ForEach(requests, _options, request =>
                {
                    ResourceTree res = action(request.Path, request.MatterId, request.MatterUrl, request.Client);
                    // TryAdd keeps only the first result stored for a duplicate matter id; later
                    // ones are dropped silently.
                    conDic.TryAdd(request.MatterId, res);

                    // The check comes after the add, so a result finished just before cancellation
                    // is still returned.
                    _options.CancellationToken.ThrowIfCancellationRequested();
                });
            }
            catch (OperationCanceledException ex)
            {
                Context.Current.Logger.InfoFormat("SwampThreads: {0}", ex.Message);
            }
            catch (AggregateException ex)
            {
                // Only the first inner exception decides whether the failure is logged as
                // cancellation or as an error.
                if (ex.InnerException is OperationCanceledException)
                {
                    Context.Current.Logger.InfoFormat("SwampThreads: {0}", ex.InnerException.Message);
                }
                else
                {
                    Context.Current.Logger.Error("SwampThreads", ex.InnerException);
                }
            }
            return conDic;
        }
    }
}
