/*
 * Supplies API tokens: sign-on data and transfer tokens arrive asynchronously as Deferred results,
 * while the user profile name is returned directly.
 */
using MellaLor.Utilities;
using MellaLor.Utilities.ElvoLix.Files;

namespace CyvaVio.Desktop.Agent.OnePass
{
    /// <summary>
    ///     Provides access to API tokens
    /// </summary>
    public interface IAccessTokenProvider
    {
        Deferred<MellaLor.JabberAgentService.ADC.SignonToken> GetSignonData();

        Deferred<TransferTokenResponse> GetTransferToken();

        string GetUserProfileName();
    }
}
