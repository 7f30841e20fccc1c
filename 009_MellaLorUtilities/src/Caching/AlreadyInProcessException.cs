/*
 * Exception type with parameterless, message and message-plus-inner constructors, each passing
 * straight to the base Exception.
 */
using System;
using System.Diagnostics.CodeAnalysis;

namespace MellaLor.Utilities.Caching
{
    /// <summary>
    /// Keeps this class out of code coverage measurement.
    /// </summary>
    [ExcludeFromCodeCoverage]
    public class AlreadyInProcessException : Exception
    {
        public AlreadyInProcessException()
        {
        }

        public AlreadyInProcessException(string message)
            : base(message)
        {
        }

        public AlreadyInProcessException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
