/*
 * Exception type whose two constructors, parameterless and message-only, pass straight to
 * Exception.
 */
using System.Diagnostics.CodeAnalysis;
using System;

namespace MellaLor.ExplorerIntegration
{
    [ExcludeFromCodeCoverage]
    class ImplementLoggerException : Exception
    {
        public ImplementLoggerException() : base()
        {
        }

        public ImplementLoggerException(string message) : base(message)
        {
        }
    }
}
