using System;
using System.Diagnostics;
using log4net;

namespace MellaLor.Utilities.Logger
{
    /// <summary>
    /// using (new LoggableTimer(logger[, label])) { ... } logs how long the block took when it is
    /// disposed. Without a label the calling method's name is used.
    /// </summary>
    public class LoggableTimer : IDisposable
    {
        private readonly ILog _logger;
        private readonly string _label;
        private readonly Stopwatch _stopwatch;
        private bool _disposed;

        public LoggableTimer(ILog logger, string label = null, bool logStart = true)
        {
            _logger = logger;
            _label = label ?? CallerName();
            if (logStart && _logger != null && _logger.IsDebugEnabled)
                _logger.DebugFormat("{0} started", _label);
            _stopwatch = Stopwatch.StartNew();
        }

        public void Dispose()
        {
            if (_disposed)
                return;
            _disposed = true;
            _stopwatch.Stop();
            if (_logger != null)
                _logger.DebugFormat("{0} took {1} ms", _label, _stopwatch.ElapsedMilliseconds);
        }

        private static string CallerName()
        {
            // Frame 0 is this method, 1 the constructor, 2 the code that created the timer.
            var method = new StackFrame(2, false).GetMethod();
            return method == null ? "LoggableTimer" : method.DeclaringType == null ? method.Name : method.DeclaringType.Name + "." + method.Name;
        }
    }
}
