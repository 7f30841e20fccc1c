/*
 * Calls the sign-on services API: each public method builds a signed request, POSTs it through
 * IWebRequestHelper to a /onepass/v3 path under OnePassHost, checks the returned ServiceStatus and
 * returns a token, profile or full response. Every request carries the API key, a fresh nonce and
 * an HMAC-SHA256 hash of key, nonce and current UTC day, keyed by the secret, so each call sends a
 * new hash. A non-zero status code becomes a OnePassException; AuthenticateAccessToken first turns
 * code 9 into OnePassInvalidAccessTokenException.
 */
using System;
using System.Text;
using CyvaVio.DesktopCosi.Exceptions;
using CyvaVio.DesktopCosi.Helpers;
using System.Security.Cryptography;

namespace CyvaVio.DesktopCosi.Services
{
    internal class OnePassService : IOnePassService
    {
        protected internal readonly Uri OnePassHost;
        private readonly IWebRequestHelper _webRequestHelper;
        
        public OnePassService(OnePassEnvironment onePassEnvironment, IWebRequestHelper webRequestHelper)
        {
            OnePassHost = OnePassHosts.Get("ServicesURL", onePassEnvironment, onePassEnvironment == OnePassEnvironment.QA ? "https://signin-services-qa.example" : "https://signin-services.example");
            _webRequestHelper = webRequestHelper;
        }

        public string CreateAccessToken(string apiKey, string apiKeySecret, string signonToken, string productName, string productKey)
        {
            // Format "N" gives 32 hex digits with no hyphens; a new nonce is made for every
            // request.
            string nonce = Guid.NewGuid().ToString("N");
            // The hash is computed from this nonce, so both must be sent together in the same
            // request.
            string apiKeyHash = GetApiKeyHash(apiKey, nonce, apiKeySecret);

            CreateAccessTokenRequest request = new CreateAccessTokenRequest()
            {
                Header = new Header() { ProductIdentifier = productName },
                ProductKey = productKey,
                SignonToken = signonToken,
                APIKey = apiKey,
                APIKeyHash = apiKeyHash,
                Nonce = nonce
            };

            Uri requestUrl = new Uri(OnePassHost, "/onepass/v3/create/accesstoken");

            //Will throw error if failure
            var tokenResponse = _webRequestHelper.SendRequestWithBody<CreateAccessTokenRequest, CreateTokenResponse>(requestUrl, request, "POST");
            // Checked after the helper returns; a non-zero status throws before the token is read.
            HandleOnePassResponse(tokenResponse.ServiceStatus);

            return tokenResponse.Token;
        }

        public AuthenticateResponse AuthenticateAccessToken(string apiKey, string apiKeySecret, string accessToken, string productName, string productKey)
        {
            string nonce = Guid.NewGuid().ToString("N");
            string apiKeyHash = GetApiKeyHash(apiKey, nonce, apiKeySecret);

            AuthenticateAccessTokenRequest request = new AuthenticateAccessTokenRequest()
            {
                AccessToken = accessToken,
                Header = new Header() { ProductIdentifier = productName },
                ProductKey = productKey,
                APIKey = apiKey,
                APIKeyHash = apiKeyHash,
                Nonce = nonce,
                IncludeRegisteredProducts = true,
                IncludeProfile = true,
            };

            Uri requestUrl = new Uri(OnePassHost, "/onepass/v3/authenticate/accesstoken");

            //Will throw error if failure
            var authenticateAccessTokenResponse = _webRequestHelper.SendRequestWithBody<AuthenticateAccessTokenRequest, AuthenticateResponse>(requestUrl, request, "POST");

            // Code 9 is checked before the general handler so callers can catch an invalid access
            // token apart from other failures.
            if (authenticateAccessTokenResponse.ServiceStatus.StatusCode == 9)
                throw new OnePassInvalidAccessTokenException($"Error code {authenticateAccessTokenResponse.ServiceStatus.StatusCode} from OnePass - {authenticateAccessTokenResponse.ServiceStatus.StatusDescription}");

            HandleOnePassResponse(authenticateAccessTokenResponse.ServiceStatus);

            return authenticateAccessTokenResponse;
        }

        /// <summary>
        /// forcedRegKey is optional and sent as ForcedRegistrationKey, null when not given.
        /// </summary>
        public string CreateTransferToken(string apiKey, string apiKeySecret, string accessToken, string productName, string productKey, string forcedRegKey = null)
        {
            string nonce = Guid.NewGuid().ToString("N");
            string apiKeyHash = GetApiKeyHash(apiKey, nonce, apiKeySecret);

            CreateTransferTokenRequest request = new CreateTransferTokenRequest()
            {
                Credentials = new Credentials() { AccessToken = accessToken, ProductKey = productKey },
                Header = new Header() { ProductIdentifier = productName },
                ProductKey = productKey,
                APIKey = apiKey,
                APIKeyHash = apiKeyHash,
                Nonce = nonce,
                ForcedRegistrationKey = forcedRegKey
            };

            Uri requestUrl = new Uri(OnePassHost, "/onepass/v3/create/transfertoken");

            //Will through error if failure
            var tokenResponse = _webRequestHelper.SendRequestWithBody<CreateTransferTokenRequest, CreateTransferTokenResponse>(requestUrl, request, "POST");
            HandleOnePassResponse(tokenResponse.ServiceStatus);

            return tokenResponse.Token;
        }

        /// <summary>
        /// The header names originatingProduct while productName goes into TargetProductCode, so
        /// the transfer token from one product yields a sign-on token for another.
        /// </summary>
        public string CreateSignonToken(string apiKey, string apiKeySecret, string originatingProduct, string transferToken, string registrationKey, string productName, string productKey)
        {
            string nonce = Guid.NewGuid().ToString("N");
            string apiKeyHash = GetApiKeyHash(apiKey, nonce, apiKeySecret);

            CreateSignonTokenRequest request = new CreateSignonTokenRequest()
            {
                Credentials = new Credentials() { TransferToken = transferToken, ProductKey = productKey },
                Header = new Header() { ProductIdentifier = originatingProduct },
                ProductKey = productKey,
                APIKey = apiKey,
                APIKeyHash = apiKeyHash,
                Nonce = nonce,
                TargetProductCode = productName,
                RegistrationKey = registrationKey
            };

            Uri requestUrl = new Uri(OnePassHost, "/onepass/v3/create/signontoken");

            //Will throw error if failure
            var tokenResponse = _webRequestHelper.SendRequestWithBody<CreateSignonTokenRequest, CreateTokenResponse>(requestUrl, request, "POST");
            HandleOnePassResponse(tokenResponse.ServiceStatus);

            return tokenResponse.Token;
        }

        /// <summary>
        /// Authenticates with the transfer token, not an access token.
        /// </summary>
        public Profile RetrieveProfile(string apiKey, string apiKeySecret, string transferToken, string productName, string productKey)
        {
            string nonce = Guid.NewGuid().ToString("N");
            string apiKeyHash = GetApiKeyHash(apiKey, nonce, apiKeySecret);

            RetrieveProfileRequest request = new RetrieveProfileRequest()
            {
                Credentials = new Credentials() { TransferToken = transferToken, ProductKey = productKey },
                Header = new Header() { ProductIdentifier = productName },
                ProductKey = productKey,
                APIKey = apiKey,
                APIKeyHash = apiKeyHash,
                Nonce = nonce
            };

            Uri requestUrl = new Uri(OnePassHost, "/onepass/v3/profile");

            //Will throw error if failure
            var tokenResponse = _webRequestHelper.SendRequestWithBody<RetrieveProfileRequest, RetrieveProfileResponse>(requestUrl, request, "POST");
            HandleOnePassResponse(tokenResponse.ServiceStatus);

            return tokenResponse.Profile;
        }

        /// <summary>
        /// Zero means success; any other code throws with a message such as "Error 5: description".
        /// </summary>
        public void HandleOnePassResponse(ServiceStatus serviceStatus)
        {
            if (serviceStatus.StatusCode != 0)
            {
                string errorMessage = $"Error {serviceStatus.StatusCode}: {serviceStatus.StatusDescription}";

                throw new OnePassException(errorMessage);
            }
        }

        private string GetApiKeyHash(string apiKey, string nonce, string apiKeySecret)
        {
            // Uses the current time in UTC, so the date part of the hash changes at UTC midnight.
            return GetApiKeyHash(apiKey, nonce, apiKeySecret, DateTime.Now.ToUniversalTime());
        }

        private string GetApiKeyHash(string apiKey, string nonce, string apiKeySecret, DateTime dateTime)
        {
            // The salt is the API key, the nonce and the eight-digit yyyyMMdd day joined with no
            // separators.
            string salt = apiKey + nonce + dateTime.ToString("yyyyMMdd");
            // The secret's UTF-8 bytes are the HMAC key; the 32-byte digest comes out as 44 Base64
            // characters.
            HMACSHA256 algorithm = new HMACSHA256(Encoding.UTF8.GetBytes(apiKeySecret));
            string saltedHash = Convert.ToBase64String(algorithm.ComputeHash(Encoding.UTF8.GetBytes(salt)));
            return saltedHash;
        }
    }
}
