using MellaLor.Utilities;

namespace CyvaVio.Desktop.Agent.ADC.Files
{
    /// <summary>
    /// Why creating a folder on the service failed.
    /// </summary>
    public class FolderCreateFailure
    {
        public enum FolderCreateFailureType
        {
            Unknown
        }
    }

    /// <summary>
    /// A failed folder creation; Item identifies what the caller asked to create.
    /// </summary>
    public class FolderCreateFailureException<T> : DeferredExecutionException
    {
        public FolderCreateFailureException(FolderCreateFailure.FolderCreateFailureType failureType, string message, T item)
            : base(message)
        {
            FailureType = failureType;
            Item = item;
        }

        public FolderCreateFailure.FolderCreateFailureType FailureType { get; private set; }

        public T Item { get; private set; }
    }
}
