using System;

namespace MellaLor.Utilities.Services
{
    /// <summary>One preference or permission of a feature: a name and its text value.</summary>
    [Serializable]
    public class FeatureItem
    {
        public string Name { get; set; }
        public string Value { get; set; }
    }
}
