using MellaLor.Utilities.ElvoLix.Files;

namespace CyvaVio.Desktop.Agent.ADC.Files
{
    /// <summary>
    /// This class provides an interface for determining if a user should be alerted
    /// to a file validation failure.
    /// <remarks>
    /// This class provides a mechanism for future logic determining failure scenarios.
    /// </remarks>
    /// </summary>
    internal class ValidationResult
    {
        /// <summary>
        /// A private parameterless constructor forces both values to be supplied.
        /// </summary>
        private ValidationResult() { }


        public ValidationResult(UploadValidationResponse response, bool alertUI)
        {
            Response = response;
            AlertUI = alertUI;
        }

        public UploadValidationResponse Response { get; private set; }
        /// <summary>
        /// Both properties are fixed at construction.
        /// </summary>
        public bool AlertUI { get; private set; }


    }
}
