using System;

namespace MellaLor.Utilities.ElvoLix.Contacts
{
    /// <summary>
    /// Deletes each of the contacts at the given resource paths.
    /// </summary>
    [Serializable]
    public class ContactDeleteRequest : MultiStepRequest<string>
    {
    }

    /// <summary>
    /// Delete result per contact path.
    /// </summary>
    [Serializable]
    public class ContactDeleteResponse : MultiStepResponse<string>
    {
    }
}
