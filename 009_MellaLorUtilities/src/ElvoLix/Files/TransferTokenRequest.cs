using System;

namespace MellaLor.Utilities.ElvoLix.Files
{
    /// <summary>
    /// Asks the agent for a sign-on transfer token (used to open the service's web pages signed on).
    /// </summary>
    [Serializable]
    public class TransferTokenRequest
    {
    }

    [Serializable]
    public class TransferTokenResponse : BaseResponse
    {
        public TransferTokenResponse()
        {
        }

        public TransferTokenResponse(bool isSuccess) : base(isSuccess)
        {
        }

        public string TransferToken { get; set; }
    }
}
