/*
 * Serializable response pairing one Features value with the success flag passed to BaseResponse.
 * Outside code must supply both through the public constructor.
 */
using System;
using MellaLor.Utilities.ElvoLix.FeaturesArea;

namespace MellaLor.Utilities.ElvoLix.Resources {
    [Serializable]
    public class FeatureResponse : BaseResponse {
        private FeatureResponse() {
        }

        public FeatureResponse(Features feature, bool isSuccess) : base(isSuccess) {
            FeatureInfo = feature;
        }

        public Features FeatureInfo { get; set; }
    }
}
