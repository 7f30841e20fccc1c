using System;
using MellaLor.Utilities.Services;

namespace MellaLor.Utilities.ElvoLix.Resources
{
    /// <summary>
    /// Asks for the calendar provider settings of a product family.
    /// </summary>
    [Serializable]
    public class ProviderMetadataRequest
    {
        public PaProductFamily ProductFamily { get; set; }
    }

    [Serializable]
    public class ProviderMetadataResponse : BaseResponse
    {
        public ProviderMetadataResponse()
        {
        }

        public ProviderMetadataResponse(bool isSuccess) : base(isSuccess)
        {
        }

        public ProviderMetadata ProviderMetadata { get; set; }
    }
}
