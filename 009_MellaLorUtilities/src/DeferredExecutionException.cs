/*
 * Exception wrapping an inner exception, with its message given directly or taken from a resource
 * translation.
 */
using System;
using MellaLor.Utilities.ElvoLix.Resources;

namespace MellaLor.Utilities
{
    public class DeferredExecutionException : Exception
    {
        /// <summary>
        /// The message is the resource manager's translation for a fixed key.
        /// </summary>
        public DeferredExecutionException(Exception inner) : base(ResourceMessagesManager.Instance().GetResourceTranslation("DAV.Utilities.Deferred.DeferredExecutionException.ExceptionBase"), inner) { }
        public DeferredExecutionException(string message, Exception inner) : base(message, inner) { }
        public DeferredExecutionException(string message) : base(message) { }
    }
}
