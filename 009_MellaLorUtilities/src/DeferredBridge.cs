using System;

namespace MellaLor.Utilities
{
    /// <summary>
    /// Continues a Deferred&lt;TIn&gt; as a Deferred&lt;TOut&gt;: when the source finishes (with a
    /// result or an error), map turns its outcome into the outcome of the returned deferred. map
    /// may return a result, an error or another deferred to wait for.
    /// </summary>
    public static class DeferredBridge<TOut, TIn>
    {
        public static Deferred<TOut> Bridge(Deferred<TIn> source, Func<DeferredResult<TIn>, DeferredResult<TOut>> map)
        {
            var target = new Deferred<TOut>();
            source.AddBoth(result =>
            {
                DeferredResult<TOut> mapped;
                try
                {
                    mapped = map(result);
                }
                catch (Exception ex)
                {
                    mapped = new DeferredError<TOut>(ex);
                }
                Complete(target, mapped);
                return result;
            });
            return target;
        }

        private static void Complete(Deferred<TOut> target, DeferredResult<TOut> outcome)
        {
            var pending = outcome as Deferred<TOut>;
            if (pending != null)
            {
                pending.AddBoth(result =>
                {
                    Complete(target, result);
                    return result;
                });
                return;
            }

            var error = outcome as DeferredError<TOut>;
            if (error != null)
                target.DoErrbacks(error);
            else
                target.DoCallbacks(outcome);
        }
    }
}
