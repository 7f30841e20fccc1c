using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Xunit;

namespace MellaLor.Utilities.Tests
{
    public class DeferredTests
    {
        [Fact]
        public void Chain_RunsOnTheFirstResult_AndAnErrorSkipsCallbacksUntilAnErrbackRecovers()
        {
            var seen = new List<string>();
            var d = new Deferred<int>();
            d.AddCallback(r => new DeferredResult<int>(r.Data + 1))
             .AddCallback(r => { throw new InvalidOperationException("boom"); })
             .AddCallback(r => { seen.Add("skipped"); return r; })
             .AddErrorback(e =>
             {
                 // A thrown exception arrives wrapped once, with the translated text as message.
                 Assert.IsType<DeferredExecutionException>(e.Exception);
                 Assert.Equal("An operation that was running in the background failed.", e.Exception.Message);
                 seen.Add(e.Exception.InnerException.Message);
                 return new DeferredResult<int>(-1);
             })
             .AddBoth(r => { seen.Add("both " + r.Data); return new DeferredResult<int>(r.Data * 10); });
            Assert.Empty(seen);

            d.DoCallbacks(1);
            d.DoErrbacks(new Exception("ignored: only the first result counts"));

            Assert.Equal(new[] { "boom", "both -1" }, seen);
            // A callback added after the chain finished runs at once on the last result.
            int late = 0;
            d.AddCallback(r => { late = r; return r; });
            Assert.Equal(-10, late);

            // A callback added by a running callback runs after it, on its result.
            var nested = new Deferred<int>();
            nested.AddCallback(r => { nested.AddCallback(n => { late = n; return n; }); return new DeferredResult<int>(r.Data + 1); });
            nested.DoCallbacks(1);
            Assert.Equal(2, late);
        }

        [Fact]
        public void Pause_HoldsTheChain_AndAReturnedPendingDeferredIsWaitedFor()
        {
            var results = new List<int>();
            var d = new Deferred<int>();
            d.Pause();
            d.DoCallbacks(1);
            d.AddCallback(r => { results.Add(r); return r; });
            Assert.Empty(results);
            d.UnPause();
            Assert.Equal(new[] { 1 }, results);

            var inner = new Deferred<int>();
            var outer = new Deferred<int>();
            outer.AddCallback(r => inner)
                 .AddCallback(r => { results.Add(r); return r; });
            outer.DoCallbacks(2);
            Assert.Equal(new[] { 1 }, results);
            inner.DoCallbacks(20);
            Assert.Equal(new[] { 1, 20 }, results);

            // An already finished deferred returned by a callback is taken over at once.
            Deferred<int>.Success(3).AddCallback(r => Deferred<int>.Failure(new Exception("x")))
                                  .AddErrorback(e => { results.Add(30); return e; });
            Assert.Equal(new[] { 1, 20, 30 }, results);
        }

        /// <summary>A callback's deferred that finishes on another thread (a web service reply) must not stall the chain.</summary>
        [Fact]
        public async Task LinkedDeferred_FinishingOnAnotherThread_ResumesTheChain()
        {
            const int runs = 20000;
            var finished = new CountdownEvent(runs);
            for (int i = 0; i < runs; i++)
            {
                var inner = new Deferred<int>();
                var start = new Barrier(2);
                var reply = Task.Run(() => { start.SignalAndWait(); inner.DoCallbacks(1); });
                var outer = new Deferred<int>();
                outer.AddCallback(r => inner).AddCallback(r => { finished.Signal(); return r; });
                start.SignalAndWait();
                outer.DoCallbacks(0);
                await reply;
            }
            Assert.True(finished.Wait(TimeSpan.FromSeconds(5)), finished.CurrentCount + " chains never resumed");
        }

        /// <summary>
        /// The job's pattern (ADCProductConnection): a 401 makes the fixer reconnect (bridged from a
        /// Deferred&lt;bool&gt;), then the request is sent once more.
        /// </summary>
        [Fact]
        public void DoAndRetryAfterFixError_FixesThenRetriesOnce()
        {
            var pending = new List<Deferred<string>>();
            var connects = new List<Deferred<bool>>();
            Deferred<string>.Implementation impl = () => { var p = new Deferred<string>(); pending.Add(p); return p; };
            Deferred<string>.FixError fixer = error =>
            {
                var connect = new Deferred<bool>();
                connects.Add(connect);
                return DeferredBridge<string, bool>.Bridge(connect, ok => ok.IsError || !ok
                    ? (DeferredResult<string>)new DeferredError<string>(new UnauthorizedAccessException("relogin failed"))
                    : new DeferredResult<string>(null));
            };

            string outcome = null;
            Deferred<string>.DoAndRetryAfterFixError(impl, fixer).AddBoth(r => { outcome = r.IsError ? "error" : r.Data; return r; });
            pending[0].DoErrbacks(new Exception("401"));
            Assert.Single(connects);
            Assert.Single(pending);
            connects[0].DoCallbacks(true);
            Assert.Equal(2, pending.Count);
            Assert.Null(outcome);
            pending[1].DoCallbacks("matters");
            Assert.Equal("matters", outcome);

            // The retry's own failure is not fixed again.
            pending.Clear(); connects.Clear();
            DeferredError<string> failure = null;
            Deferred<string>.DoAndRetryAfterFixError(impl, fixer).AddErrorback(e => failure = e);
            pending[0].DoErrbacks(new Exception("401"));
            connects[0].DoCallbacks(true);
            pending[1].DoErrbacks(new Exception("401 again"));
            Assert.Equal("401 again", failure.Exception.InnerException.Message);
            Assert.Single(connects);

            // A failed fix ends the chain without a retry, and a synchronous throw goes the same way.
            pending.Clear(); connects.Clear();
            Deferred<string>.DoAndRetryAfterFixError(() => { throw new Exception("sync"); }, fixer).AddErrorback(e => failure = e);
            connects[0].DoCallbacks(false);
            Assert.IsType<UnauthorizedAccessException>(failure.Exception.InnerException);
            Assert.Empty(pending);

            Assert.Throws<ArgumentException>(() => Deferred<string>.DoAndRetryAfterFixError(impl, null));
        }

        [Fact]
        public void FixErrorWithoutRetry_ReturnsTheFixersResult()
        {
            int calls = 0;
            string outcome = null;
            Deferred<string>.FixErrorWithoutRetry(() => { calls++; return Deferred<string>.Failure(new Exception("404")); },
                                                 error => Deferred<string>.Success("from cache"))
                            .AddCallback(r => { outcome = r; return r; });
            Assert.Equal("from cache", outcome);
            Assert.Equal(1, calls);
        }

        [Fact]
        public void DeferredList_FiresOnceAllItemsFinished_InTheOrderAdded()
        {
            var slow = new Deferred<int>();
            var list = new DeferredList<int>();
            list.Add(slow);
            list.Add(Deferred<int>.Failure(new Exception("down")));
            list.Add(Deferred<int>.Success(3));

            List<DeferredResult<int>> results = null;
            list.AddCallback(r => { results = r; return r; });
            Assert.Null(results);

            slow.DoCallbacks(1);
            Assert.Equal(new[] { false, true, false }, results.Select(r => r.IsError));
            Assert.Equal(1, results[0].Data);
            Assert.Equal(3, results[2].Data);
        }
    }
}
