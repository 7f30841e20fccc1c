using System;
using System.Collections.Generic;
using System.Threading;
using MellaLor.Utilities.UI;

namespace MellaLor.Utilities
{
    /// <summary> The result from a Deferred. </summary>
    /// <typeparam name="T">The type of the contained result.</typeparam>
    public class DeferredResult<T>
    {
        /// <summary>The actual result data.</summary>
        public T Data { get; private set; }

        /// <summary>Used to determine whether this is a deferred result.</summary>
        public virtual bool IsDeferred { get { return false; } }

        /// <summary>Used to determine whether this is an error result.</summary>
        public virtual bool IsError { get { return false; } }

        /// <summary>Implicitly cast this result to the data type.</summary>
        public static implicit operator T(DeferredResult<T> t)
        {
            // A null result throws on implicit conversion.
            return t.Data;
        }

        /// <summary>Default constructor.</summary>
        protected DeferredResult() { }

        /// <summary>Creates a new immediate <see cref="DeferredResult{T}"/>.</summary>
        /// <param name="data">the result data.</param>
        public DeferredResult(T data)
        {
            Data = data;
        }

        /// <summary>Cloning an immediate result returns a new immediate result with the same data.</summary>
        /// <returns></returns>
        public virtual DeferredResult<T> Clone()
        {
            // Immediate results are copied; a Deferred overrides this to return itself.
            return new DeferredResult<T>(Data);
        }
    }

    /// <summary>The implementation of a promise that is <seealso cref="DeferredResult{T}"/>.</summary>
    /// <typeparam name="T"></typeparam>
    public class Deferred<T> : DeferredResult<T>, IDeferredLinkSource<T>, IDeferredLinkTarget<T>
    {
        /// <summary> Chain "then" functions that handle the result and errors or transform them to new
        /// values. </summary>
        private readonly Queue<Callback<T>> _callbacks;
        /// <summary> If <see cref="_paused"/> is greater than zero, the deferred is waiting. </summary>
        private int _paused;
        /// <summary>This stores the current result of the callbacks. It cannot be null once started.</summary>
        private DeferredResult<T> _results;
        /// <summary>The deferred result this object is linked to, if any.</summary>
        private IDeferredLinkSource<T> _linkedTo;

        /// <summary>This guards the <see cref="RunCallbacks"/> method against concurrent runs.</summary>
        private readonly Tuple<int> _runGate = Tuple.Create(0);

        /// <summary>
        /// Creates a new <seealso cref="Deferred{T}"/> with the specified result type.
        /// </summary>
        public Deferred()
        {
            _callbacks = new Queue<Callback<T>>();
        }

        /// <summary>
        /// Returns true if this deferred is a deferred result.
        /// </summary>
        public override bool IsDeferred { get { return true; } }

        /// <summary>
        /// Returns true if this deferred is an error result.
        /// </summary>
        public override bool IsError { get { return false; } }

        /// <inheritdoc/>
        private bool Paused { get { return _paused > 0; } }

        /// <summary> This becomes true after a callback has been added with a result or an error. </summary>
        private bool Called { get; set; }

        /// <summary>
        /// Returns a new, already completed deferred success with the given result.
        /// </summary>
        /// <param name="result">The value of the result.</param>
        /// <returns></returns>
        public static Deferred<T> Success(DeferredResult<T> result)
        {
            // The chain starts already called, so callbacks added later run immediately on the
            // adding thread.
            Deferred<T> deferred = new Deferred<T>();
            deferred.DoCallbacks(result);
            return deferred;
        }

        /// <summary>
        /// Returns a new, already completed deferred success with the given result.
        /// </summary>
        /// <param name="result">The data value of the result.</param>
        /// <returns></returns>
        public static Deferred<T> Success(T result)
        {
            return Deferred<T>.Success(new DeferredResult<T>(result));
        }

        /// <summary>
        /// Returns a new, already failed deferred error with the given error.
        /// </summary>
        /// <param name="error">The value of the error.</param>
        /// <returns></returns>
        public static Deferred<T> Failure(DeferredError<T> error)
        {
            Deferred<T> deferred = new Deferred<T>();
            deferred.DoErrbacks(error);
            return deferred;
        }

        /// <summary>
        /// Returns a new, already failed deferred error with the given error.
        /// </summary>
        /// <param name="ex">The error exception.</param>
        /// <returns></returns>
        public static Deferred<T> Failure(Exception ex)
        {
            var deferred = new Deferred<T>();
            deferred.DoErrbacks(new DeferredError<T>(ex));
            return deferred;
        }

        /// <summary>Equivalent to Dojo's deferred.addBoth(...). Adds a callback that will handle a positive
        /// result, an error or a result unchanged.</summary>
        /// <param name="callback"></param>
        /// <returns></returns>
        public Deferred<T> AddBoth(Callback<T>.DeferredCallback callback)
        {
            // The same delegate handles both paths, since an error is also a DeferredResult.
            return AddCallback(callback, result => callback(result));
        }

        /// <summary>Equivalent to Dojo's deferred.addCallback(...) Adds a callback that will handle a
        /// successful result, and optionally along with an errback as the first optional parameter.</summary>
        /// <param name="callback">The callback to handle a successful result. This argument is required,
        /// if you don't need to handle the success, just use deferred.addErrback instead.</param>
        /// <param name="errback">The callback to handle an error. This argument is optional. If there is no
        /// errback then the error will be passed along unchanged.</param>
        /// <returns></returns>
        public virtual Deferred<T> AddCallback(Callback<T>.DeferredCallback callback, Callback<T>.DeferredErrorback errback = null)
        {
            bool callCallbacks;
            lock (_callbacks)
            {
                _callbacks.Enqueue(new Callback<T>(callback, errback));
                // Called is read under the lock with the enqueue, so a result arriving
                // concurrently cannot miss this callback.
                callCallbacks = Called;
            }
            if (callCallbacks)
                RunCallbacks();

            return this;
        }

        /// <summary>Equivalent to Dojo's deferred.addErrback(...) Adds an errback to the end of the
        /// callback chain. The errback will be called if an error was issued. If it succeeded, the returned
        /// value will be the result of the error unchaged.</summary>
        /// <param name="errback">Called if an error has been raised.</param>
        /// <returns></returns>
        public Deferred<T> AddErrorback(Callback<T>.DeferredErrorback errback)
        {
            return AddCallback(null, errback);
        }

        /// <summary>
        /// Equivalent to Dojo's deferred.callback(...) Resolves the deferred's callback chain with result
        /// and triggers execution.
        /// </summary>
        /// <param name="result"></param>
        public void DoCallbacks(DeferredResult<T> result)
        {
            // A null result becomes a success holding default(T).
            if (result == null)
                result = new DeferredResult<T>(default(T));

            StartRunningCallbacks(result);
        }

        /// <summary>
        /// Equivalent to Dojo's deferred.callback(...) Resolves the deferred's callback chain with result
        /// and triggers execution.
        /// </summary>
        /// <param name="result"></param>
        public void DoCallbacks(T result)
        {
            DoCallbacks(new DeferredResult<T>(result));
        }

        /// <summary>
        /// Equivalent to Dojo's deferred.errback(...) Resolves the deferred's callback chain with error
        /// and triggers execution.
        /// </summary>
        /// <param name="error"></param>
        public void DoErrbacks(DeferredError<T> error)
        {
            StartRunningCallbacks(error);
        }

        /// <summary>
        /// Equivalent to Dojo's deferred.errback(...) Resolves the deferred's callback chain with error
        /// and triggers execution.
        /// </summary>
        /// <param name="exception"></param>
        public void DoErrbacks(Exception exception)
        {
            DoErrbacks(new DeferredError<T>(exception));
        }

        /// <summary> Prevents consumption of the callback chain (equivalent to Dojo's deferred.pause()). </summary>
        public void Pause()
        {
            lock (_callbacks)
            {
                ++_paused;
            }
        }

        /// <summary> Allows consumption of the callback chain as it was prior to Pausing (equivalent to Dojo's
        /// deferred.unpause()). </summary>
        public void UnPause()
        {
            bool shouldCallbacksBeQueued;
            lock (_callbacks)
            {
                if (!Paused)
                    return;

                // Never goes below zero, so extra UnPause calls are harmless.
                _paused = _paused > 0 ? _paused - 1 : 0;
                shouldCallbacksBeQueued = Called;
            }

            // Read outside the lock; a Pause between the lock and here can race with this check.
            if (_paused == 0)
                if (shouldCallbacksBeQueued)
                    RunCallbacks();
        }

        /// <summary>Starts running the callbacks. This dequeues callbacks from the queue and feeds them
        /// the results of the prior callback or the initial results.</summary>
        private void StartRunningCallbacks(DeferredResult<T> result)
        {
            // Only the first DoCallbacks or DoErrbacks takes effect; later ones are ignored.
            var wasCalled = false;
            lock (_callbacks)
            {
                wasCalled = Called;
                if (!wasCalled)
                {
                    // The result is stored before Called, as RunCallbacks of a linking deferred reads both without the lock.
                    _results = result;
                    Called = true;
                }
            }
            if (!wasCalled)
                RunCallbacks();
        }

        /// <summary>Main routine to handle invoking callbacks.</summary>
        private void RunCallbacks()
        {
            bool gateTaken = false;
            // A callback on the same thread that adds callbacks returns here at once: the loop that
            // runs it takes them up after it, on its result.
            if (Monitor.IsEntered(_runGate))
                return;
            Monitor.Enter(_runGate, ref gateTaken);
            if (!gateTaken)
                return;

            for (;;)
            {
                Callback<T> callback;
                lock (_callbacks)
                {
                    // Paused stops the chain; the gate is released and the loop resumes on
                    // UnPause.
                    if (Paused)
                    {
                        Monitor.Exit(_runGate);
                        return;
                    }

                    if (_callbacks.Count > 0)
                        callback = _callbacks.Dequeue();
                    else
                    {
                        // When the queue drains while linked, the final result is handed back to
                        // the source deferred, which then unpauses itself.
                        if (_linkedTo != null)
                        {
                            var linkText = _linkedTo;
                            _linkedTo = null;
                            Monitor.Exit(_runGate);
                            linkText.Unlink(this, _results);
                            return;
                        }
                        Monitor.Exit(_runGate);
                        return;
                    }
                }
                try
                {
                    // Any exception from a callback becomes an error result, so the chain
                    // continues into errbacks.
                    _results = callback.Call(_results);
                }
                catch (Exception ex)
                {
                    _results = new DeferredError<T>(ex);
                }

                // A callback returning a deferred is flattened: a finished, unpaused one is copied
                // in; a pending one links to this and this pauses until it finishes.
                while (_results != null && _results.IsDeferred)
                {
                    var clonableResult = _results as Deferred<T>;
                    if (clonableResult != null && clonableResult.Called && !clonableResult.Paused)
                    {
                        // Clone of a Deferred returns itself, so a nested finished deferred is
                        // unwrapped again by the loop.
                        _results = clonableResult._results.Clone();
                        continue;
                    }
                    var stealable = _results as IDeferredLinkTarget<T>;
                    if (stealable != null)
                    {
                        // Paused before linking, so an Unlink from another thread cannot come first;
                        // the gate is let go first, as LinkTo may run the linked deferred's chain.
                        Pause();
                        Monitor.Exit(_runGate);
                        stealable.LinkTo(this);
                        return;
                    }
                    Monitor.Exit(_runGate);
                    return;
                }
            }
        }

        /// <summary>This is a delegate that is called to actually perform the implementation.</summary>
        /// <returns></returns>
        public delegate Deferred<T> Implementation();

        /// <summary>This is a delegate that is called to fix an error.</summary>
        /// <param name="result"></param>
        /// <returns></returns>
        public delegate Deferred<T> FixError(DeferredError<T> result);

        /// <summary>This method performs an implementation that returns a <see cref="Deferred{T}"/>, on
        /// a failure, it calls the fixer and if the result is successful, it calls the implementation again.
        /// </summary><param name="impl">The implementation is a delegate that is used to invoke the work.</param>
        /// <param name="fixer">On an error, the fixer is called to perform the fix.</param>
        public static Deferred<T> DoAndRetryAfterFixError(Implementation impl, FixError fixer)
        {
            // Only fixer is checked; a null impl throws inside the try and becomes a failure.
            if (fixer == null)
                throw new ArgumentException("retry cannot be null.");

            Callback<T>.DeferredErrorback thisBlock = null;
            // On failure the fixer runs, then impl is called again once the fix succeeds; the
            // retry's own errors are not retried a second time.
            thisBlock = fail =>
                {
                    var fixing = fixer(fail);
                    fixing.AddCallback(success => impl(), null);
                    return fixing;
                };

            try
            {
                var deferred = impl();
                return deferred.AddErrorback(thisBlock);
            }
            catch (Exception ex)
            {
                // A synchronous throw from impl goes through the same fixer path as an
                // asynchronous failure.
                return Failure(ex).AddErrorback(thisBlock);
            }
        }

        /// <summary>
        /// This method performs an implementation that returns a <see cref="Deferred{T}"/>, on
        /// a failure, it calls the fixer and then returns the fixer error's Deferred object
        /// </summary>
        /// <param name="impl">The implementation is a delegate that is used to invoke the work.</param>
        /// <param name="fixer">On an error, the fixer is called to perform the fix.</param>
        public static Deferred<T> FixErrorWithoutRetry(Implementation impl, FixError fixer)
        {
            if (fixer == null)
                throw new ArgumentException("retry cannot be null.");

            // The fixer's result replaces the error; impl is not retried.
            Callback<T>.DeferredErrorback thisBlock = fail => fixer(fail);
            try
            {
                var deferred = impl();
                return deferred.AddErrorback(thisBlock);
            }
            catch (Exception ex)
            {
                return Failure(ex).AddErrorback(thisBlock);
            }
        }

        /// <summary>
        /// This method is used so a deferred result may be used as a source for another deferred,
        /// after the result is 'pulled' from this result, it will pause itself until it is 're-used (unpaused)' 
        /// by the next deferred. Allows the user to chain Deferreds (by finishing the pause, the next deferred
        /// will then be run to completion with the result of the previous Deferred).
        /// </summary>
        /// <param name="source"></param>
        public void LinkTo(IDeferredLinkSource<T> source)
        {
            bool called;
            lock (_callbacks)
            {
                _linkedTo = source;
                called = Called;
            }
            // Finished meanwhile on another thread: run again so the result is handed back.
            if (called)
                RunCallbacks();
        }

        /// <summary>
        /// Sets the result passed back by the linked deferred and undoes the Pause taken when
        /// linking.
        /// </summary>
        public void Unlink(IDeferredLinkTarget<T> target, DeferredResult<T> result)
        {
            _results = result;
            UnPause();
        }

        public override DeferredResult<T> Clone()
        {
            // Returns the same instance so pending state stays shared rather than copied.
            return this;
        }
    }

    /// <summary>
    /// Auxiliary class used by the Deferred class to hold both callback and errback delegates together
    /// in the queue.
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public class Callback<T>
    {
        /// <summary>
        /// This is a callback for the 'Happy Path' results from a <see cref="Deferred{T}"/>.
        /// <see cref="DefaultCallback"/> acts as a simple pass-through callback if one is not provided to
        /// <see cref="Callback{T}"/>
        /// </summary>
        /// <returns>
        /// The <see cref="DeferredResult{T}"/> results that are acted upon by the callback.
        /// </returns>
        /// <param name="result">The previous result(holding the successful data).</param>
        public delegate DeferredResult<T> DeferredCallback(DeferredResult<T> result);

        /// <summary>
        /// This is an errback for Deferred Errors. This is called if the previous deferred callback
        /// ended with a DeferredError. The errback can attempt to 'repair' the error, or it can re-direct
        /// the results into a successful <see cref="Deferred{T}"/> so the chain can recover from the error.
        /// </summary>
        /// <returns>
        /// The <see cref="DeferredResult{T}"/> results that are acted upon by the errback.
        /// </returns>
        /// <param name="error">The DeferredError produced by the previous result.</param>
        /// <remarks>
        /// This can signal other errors, or re-direct the results into a nominal 'Success' path.
        /// </remarks>
        public delegate DeferredResult<T> DeferredErrorback(DeferredError<T> error);

        /// <summary> The callback. This is the 'Happy Path' implementation that uses the results from the
        ///previous step in the chain of callbacks. </summary>
        private readonly DeferredCallback _callback;
        /// <summary> The errback. This is the 'Fixer' implementation that uses the error from the previous
        ///step in the chain of callbacks. </summary>
        private readonly DeferredErrorback _errorback;

        /// <summary>Creates a new Callback object.</summary>
        /// <param name="callback">
        /// The callback. This is the 'Happy Path' implementation that uses the results from the
        /// previous step in the chain of callbacks
        /// </param>
        /// <param name="errorback">
        /// The errback. This is the 'Fixer' implementation that uses the error from the previous step
        /// in the chain of callbacks
        /// </param>
        public Callback(DeferredCallback callback, DeferredErrorback errorback)
        {
            // Missing delegates become pass-throughs, so a callback-only entry forwards errors and
            // an errback-only entry forwards successes.
            _callback = callback ?? DefaultCallback;
            _errorback = errorback ?? DefaultErrback;
        }

        /// <summary>Default callback returning its result for handling successful results.</summary>
        /// <param name="res"></param>
        /// <returns></returns>
        public DeferredResult<T> DefaultCallback(DeferredResult<T> res)
        {
            return res;
        }

        /// <summary>Default callback returning its result for handling error results.</summary>
        /// <param name="err"></param>
        /// <returns></returns>
        public DeferredResult<T> DefaultErrback(DeferredError<T> err)
        {
            return err;
        }

        /// <summary>Determines the result from the previous callback is an error or not, and
        /// invokes the appropriate one.</summary>
        /// <param name="result"></param>
        /// <returns></returns>
        public DeferredResult<T> Call(DeferredResult<T> result)
        {
            return result.IsError ? _errorback(result as DeferredError<T>) : _callback(result);
        }
    }

    /// <summary>
    /// Extends <see cref="DeferredResult{T}"/> Overrides <see cref="IsError"/> to return true, and
    /// holds the best available C# exception at the time of the failure.
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public class DeferredError<T> : DeferredResult<T>
    {
        /// <summary>Returns this error up-casted as an exception.</summary>
        public Exception Exception { get; private set; }

        /// <summary>Returns true, since this is an error result.</summary>
        public override bool IsError { get { return true; } }

        /// <summary>Constructs a new DeferredError holding the given Exception.</summary>
        /// <param name="ex">The underlying exception that occurred.</param>
        public DeferredError(Exception ex)
        {
            // Every error is held as a DeferredExecutionException; one already of that type is not
            // wrapped again.
            Exception = ex is DeferredExecutionException ? ex : new DeferredExecutionException(ex);
        }

        /// <summary>
        /// Clones this result to return a new result with the same error value.
        /// </summary>
        /// <returns></returns>
        public override DeferredResult<T> Clone()
        {
            return new DeferredError<T>(Exception);
        }
    }
}
