/*
 * Declares the remote token calls. A signon token becomes an access token, which can be
 * authenticated or turned into a transfer token. A transfer token yields a profile or a signon
 * token for one registration key. Each token call takes an API key pair.
 */
namespace CyvaVio.DesktopCosi.Services
{
    internal interface IOnePassService
    {
        string CreateAccessToken(string apiKey, string apiKeySecret, string signonToken, string productName, string productKey);

        AuthenticateResponse AuthenticateAccessToken(string apiKey, string apiKeySecret, string accessToken, string productName, string productKey);

        /// <summary>
        /// RequestProcessorV1.GetTransferToken passes the cached registration key as forcedRegKey.
        /// </summary>
        string CreateTransferToken(string apiKey, string apiKeySecret, string accessToken, string productName, string productKey, string forcedRegKey = null);

        string CreateSignonToken(string apiKey, string apiKeySecret, string originatingProduct, string transferToken, string registrationKey, string productName, string productKey);

        Profile RetrieveProfile(string apiKey, string apiKeySecret, string transferToken, string productName, string productKey);

        void HandleOnePassResponse(ServiceStatus serviceStatus);
    }
}
