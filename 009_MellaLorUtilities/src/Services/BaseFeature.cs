using System;
using System.Collections.Generic;
using MellaLor.Utilities.ElvoLix.FeaturesArea;

namespace MellaLor.Utilities.Services
{
    /// <summary>
    /// A feature of a product: the user's and the firm's preferences and the user's feature access
    /// permissions, each a list of name/value items.
    /// </summary>
    [Serializable]
    public abstract class BaseFeature
    {
        protected BaseFeature()
        {
            UserPrefs = new List<FeatureItem>();
            FirmPrefs = new List<FeatureItem>();
            FeatureAccess = new List<FeatureItem>();
        }

        protected BaseFeature(List<FeatureItem> userPrefs, List<FeatureItem> firmPrefs, List<FeatureItem> featureAccess)
        {
            UserPrefs = userPrefs ?? new List<FeatureItem>();
            FirmPrefs = firmPrefs ?? new List<FeatureItem>();
            FeatureAccess = featureAccess ?? new List<FeatureItem>();
        }

        public List<FeatureItem> UserPrefs { get; set; }
        public List<FeatureItem> FirmPrefs { get; set; }
        public List<FeatureItem> FeatureAccess { get; set; }

        public abstract FeatureType Type();

        /// <summary>
        /// True when the feature access list holds the permission with the value "true" (any
        /// case); a missing permission is not granted.
        /// </summary>
        public bool IsPermissioned(string name)
        {
            var item = FeatureAccess.Find(x => x != null && string.Equals(x.Name, name, StringComparison.Ordinal));
            return item != null && string.Equals(item.Value, "true", StringComparison.OrdinalIgnoreCase);
        }
    }
}
