using System;

namespace MellaLor.Utilities.ElvoLix.Calendar
{
    /// <summary>
    /// Deletes each of the given calendar items.
    /// </summary>
    [Serializable]
    public class CalDavDeleteRequest : MultiStepRequest<CalDavFilePaths>
    {
    }
}
