using System;

namespace MellaLor.Utilities.ElvoLix.Resources
{
    /// <summary>
    /// Asks the agent for the translated texts it keeps.
    /// </summary>
    [Serializable]
    public class ResourcesRequest
    {
    }
}
