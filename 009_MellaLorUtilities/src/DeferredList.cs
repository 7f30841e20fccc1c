using System.Collections.Generic;

namespace MellaLor.Utilities
{
    /// <summary>
    /// Waits for a group of deferreds. Add them, then add callbacks: once every added deferred has
    /// finished, the list fires with their results in the order they were added. The list itself
    /// always succeeds; failed items are DeferredError entries in it. A list with nothing added
    /// fires with an empty list as soon as a callback is added.
    /// </summary>
    public class DeferredList<T> : Deferred<List<DeferredResult<T>>>
    {
        private readonly List<DeferredResult<T>> _results = new List<DeferredResult<T>>();
        private readonly object _lock = new object();
        private int _pending;
        private bool _closed;
        private bool _fired;

        public void Add(Deferred<T> deferred)
        {
            int index;
            lock (_lock)
            {
                index = _results.Count;
                _results.Add(null);
                _pending++;
            }

            deferred.AddBoth(result =>
            {
                lock (_lock)
                {
                    _results[index] = result;
                    _pending--;
                }
                TryFire();
                return result;
            });
        }

        /// <summary>Adding the first callback closes the list: later Adds are no longer waited for.</summary>
        public override Deferred<List<DeferredResult<T>>> AddCallback(Callback<List<DeferredResult<T>>>.DeferredCallback callback,
                                                                      Callback<List<DeferredResult<T>>>.DeferredErrorback errorback = null)
        {
            base.AddCallback(callback, errorback);
            lock (_lock)
            {
                _closed = true;
            }
            TryFire();
            return this;
        }

        private void TryFire()
        {
            List<DeferredResult<T>> results;
            lock (_lock)
            {
                if (!_closed || _pending > 0 || _fired)
                    return;
                _fired = true;
                results = new List<DeferredResult<T>>(_results);
            }
            DoCallbacks(results);
        }
    }
}
