using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Threading;

namespace MellaLor.Utilities.ComUtils
{
    /// <summary>
    /// Every helper catches all exceptions, so callers never see a failure from ExecuteSafe; the
    /// generic form returns default(T) instead.
    /// </summary>
    [ComVisible(false)]
    internal static class Executor
    {
        /// <summary>
        /// Pause between attempts, so 10 attempts wait at most 900 ms in total.
        /// </summary>
        private const int AttemptsDelayTime = 100; // [ms]

        /// <summary>
        /// Executes delegate withing try/catch block.
        /// </summary>
        /// <param name="action">Delegate to execute.</param>
        public static void ExecuteSafe(Action action)
        {
            try
            {
                action.Invoke();
            }
            catch
            {
            }
        }

        /// <summary>
        /// Executes delegate withing try/catch block.
        /// </summary>
        /// <param name="action">Delegate to execute.</param>
        /// <returns>Result of action.</returns>
        public static T ExecuteSafe<T>(Func<T> action)
        {
            try
            {
                return action.Invoke();
            }
            catch
            {
                return default(T);
            }
        }

        /// <summary>
        /// Tries to execute delegate <see cref="attempts"/> times.
        /// </summary>
        /// <param name="action">Delegate to execute.</param>
        /// <param name="attempts">Number of attempts to execute delegate.</param>
        /// <param name="ignoreInvalidCom">True if attempt to execute delegate should be interrupted when COM object was disconnected, false otherwise.</param>
        public static void ExecuteFailover(Action action, int attempts = 10, bool ignoreInvalidCom = true)
        {
            // With attempts of zero or less the action never runs and nothing is thrown.
            for (int i = 1; i <= attempts; i++)
            {
                try
                {
                    action.Invoke();
                    break;
                }
                catch (Exception ex)
                {
                    Context.Current.Logger.Debug(string.Format("Failed attempt #{0} to obtain COM object.", i), ex);
                    // When the COM object has been disconnected, retrying cannot help, so the loop
                    // stops and the exception is swallowed.
                    if (ignoreInvalidCom && ComHelper.IsInvalidComObjectException(ex))
                    {
                        break;
                    }

                    // Only the last failure is rethrown; earlier ones are logged at Debug level
                    // and retried.
                    if (i == attempts)
                    {
                        throw;
                    }

                    Thread.Sleep(AttemptsDelayTime);
                }
            }
        }

        /// <summary>
        /// Tries to execute delegate <see cref="attempts"/> times.
        /// </summary>
        /// <param name="action">Delegate to execute.</param>
        /// <param name="attempts">Number of attempts to execute delegate.</param>
        /// <param name="ignoreInvalidCom">True if attempt to execute delegate should be interrupted when COM object was disconnected, false otherwise.</param>
        /// <returns>Result of action.</returns>
        public static T ExecuteFailover<T>(Func<T> action, int attempts = 10, bool ignoreInvalidCom = true)
        {
            for (int i = 1; i <= attempts; i++)
            {
                try
                {
                    return action.Invoke();
                }
                catch (Exception ex)
                {
                    Context.Current.Logger.Debug(string.Format("Failed attempt #{0} to obtain COM object.", i), ex);
                    // Unlike the void form, a disconnected COM object here is rethrown at once
                    // instead of being swallowed.
                    if (i == attempts || (ignoreInvalidCom && ComHelper.IsInvalidComObjectException(ex)))
                    {
                        Context.Current.Logger.ErrorFormat("Unable to obtain COM object {0}", new StackTrace(1, true));
                        throw;
                    }

                    Thread.Sleep(AttemptsDelayTime);
                }
            }

            // Reached only when attempts is zero or less, since every run through the loop either
            // returns or throws.
            return default(T);
        }
    }
}
