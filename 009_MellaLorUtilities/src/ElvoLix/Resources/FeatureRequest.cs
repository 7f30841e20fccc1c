using System;
using MellaLor.Utilities.Services;

namespace MellaLor.Utilities.ElvoLix.Resources
{
    /// <summary>
    /// Asks for the features the service reported for a product family; answered with a
    /// FeatureResponse.
    /// </summary>
    [Serializable]
    public class FeatureRequest
    {
        public PaProductFamily ProductFamily { get; set; }
    }
}
