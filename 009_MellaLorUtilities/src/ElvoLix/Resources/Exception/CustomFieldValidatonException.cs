using System;

namespace MellaLor.Utilities.ElvoLix.Resources.Exception
{
    /// <summary>
    ///  Represents errors that occur when a custom field fails to validate.
    /// </summary>
    public class CustomFieldValidatonException : System.Exception
    {
        public static string CustomFieldValidationFailed = "Custom field validation failed.";

        /// <summary>
        /// The default message is read at construction, so reassigning it affects only later
        /// exceptions.
        /// </summary>
        public CustomFieldValidatonException() : base(CustomFieldValidationFailed) { }

        public CustomFieldValidatonException(string message) : base(message) { }

        /// <summary>
        /// Keeps the underlying error as InnerException.
        /// </summary>
        public CustomFieldValidatonException(string message, System.Exception inner) : base(message, inner) { }
    }
}
