/*
 * Gets signon and transfer tokens by combining a cached LocalToken store, the remote calls of
 * IOnePassService and the login screens of IUIProvider. The constructor decrypts a fixed DSKADC
 * API key pair for the chosen environment. That pair drives the login, transfer and profile calls,
 * while the caller's keys are decrypted by encryption scheme version and used for product-specific
 * calls. Each flow reads the cached token first, then checks it or replaces it through a login
 * screen, and saves any new token back. It then builds a transfer token and derives a profile and
 * signon tokens from it. GetMultipleSignons runs this inside a loop that drops the cached token
 * and starts over when profile retrieval fails or the user closes the key selection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CyvaVio.DesktopCosi.Exceptions;
using CyvaVio.DesktopCosi.Helpers;
using CyvaVio.DesktopCosi.Models;
using CyvaVio.DesktopCosi.Services;
using CyvaVio.DesktopCosi.Properties;
using System.Net.NetworkInformation;
using System.Net;
using System.Threading;

namespace CyvaVio.DesktopCosi.Core
{
    internal class RequestProcessorV1 : IRequestProcessor
    {
        #region Private Member Variables

        /// <summary>
        /// Product name used for the intermediate login, access token and transfer token in
        /// GetProductAccessToken.
        /// </summary>
        private const string DSKADCProductName = "DSKADC";

        /// <summary>
        /// May be null. Every use is guarded, so without a store no token is read or saved and each
        /// call goes through the login screen.
        /// </summary>
        private readonly ILocalStoreProvider _localProvider;
        private readonly OnePassEnvironment _onePassEnvironment;
        private readonly IOnePassService _onePassService;
        private readonly IUIProvider _uiProvider;
        /// <summary>
        /// Optional. When it is null or empty, GetMultipleSignons skips the availability check.
        /// </summary>
        private readonly string _statusCheckUrl;

        /// <summary>
        /// Set once by SetKeys during construction. Used for login exchanges, for the calls in
        /// GetSignonToken, and as the fallback pair when a multiple-signon request carries no keys.
        /// </summary>
        private string _dskadcApiKey;
        private string _dskadcApiKeySecret;

        #endregion

        #region Constructors

        public RequestProcessorV1(ILocalStoreProvider localProvider, OnePassEnvironment onePassEnvironment, IOnePassService onePassService, IUIProvider uiProvider, string statusCheckUrl = null)
        {
            _localProvider = localProvider;
            _onePassEnvironment = onePassEnvironment;
            _onePassService = onePassService;
            _uiProvider = uiProvider;
            _statusCheckUrl = statusCheckUrl;

            // Set up the fascade overrded API keys
            SetKeys(onePassEnvironment);
        }
        #endregion
        /// <summary>
        /// Only PROD selects the PROD resources; Production and Live have the same value as PROD
        /// and pick them too, and every other value uses the QA pair. Both values are decrypted
        /// with the same SecurityKey resource.
        /// </summary>
        private void SetKeys(OnePassEnvironment onePassEnvironment)
        {
            string secretKey = CyvaVio.DesktopCosi.Properties.Resources.SecurityKey;
            string encryptedKeyValue;
            string encryptedKeySecretValue;

            if (onePassEnvironment == OnePassEnvironment.PROD)
            {
                encryptedKeyValue = CyvaVio.DesktopCosi.Properties.Resources.PRODEncryptedDSKADCApiKey;
                encryptedKeySecretValue = CyvaVio.DesktopCosi.Properties.Resources.PRODEncryptedDSKADCApiKeySecret;
            }
            else
            {
                encryptedKeyValue = CyvaVio.DesktopCosi.Properties.Resources.QAEncryptedDSKADCApiKey;
                encryptedKeySecretValue = CyvaVio.DesktopCosi.Properties.Resources.QAEncryptedDSKADCApiKeySecret;
            }

            // This runs inside the constructor with no catch, so a decryption failure escapes from
            // object construction.
            _dskadcApiKey = SecurityUtility.Decrypt(encryptedKeyValue, secretKey);
            _dskadcApiKeySecret = SecurityUtility.Decrypt(encryptedKeySecretValue, secretKey);
           
        }
        #region IRequestProcessor Members

        /// <summary>
        /// A no-op without a local store. The second argument is passed to the store as its product
        /// key, and GetMultipleSignons passes uniqueProductKey here.
        /// </summary>
        public void DeleteToken(string productName, string productKey)
        {
            if (_localProvider != null)
            {
                _localProvider.DeleteToken(productName, _onePassEnvironment, productKey);
            }
        }

        /// <summary>
        /// The caller's keys are used only to create and check the product access token; the
        /// transfer token, the profile and the signon token all use the DSKADC pair.
        /// </summary>
        public string GetSignonToken(string productName, string viewProduct, string productKey, string apiKey, string apiKeySecret, string encryptionSchemeVersion, string uniqueProductKey)
        {
            string productToken;

            LocalToken localToken = null;

            // Decrypt the API keys
            apiKey = SecurityUtility.DecryptTextByEncryptionSchemeVersion(apiKey, encryptionSchemeVersion);
            apiKeySecret = SecurityUtility.DecryptTextByEncryptionSchemeVersion(apiKeySecret, encryptionSchemeVersion);

            // Check if we have a local product token
            if (_localProvider != null)
            {
                localToken = _localProvider.GetToken(productName, _onePassEnvironment, uniqueProductKey);
            }

            // Check if we need to get a product specific token
            if (localToken == null)
            {
                // Nothing is cached, so this runs the full DSKADC login chain and saves the new
                // token without a registration key.
                productToken = GetProductAccessToken(productName, viewProduct, productKey, apiKey, apiKeySecret);
                SaveAccessToken(productToken, _onePassEnvironment, productName, null, uniqueProductKey);
            }
            else
            {
                productToken = localToken.AccessToken;
                // Verify that the local product token is still valid
                try
                {
                    // Only an invalid-token exception leads to a new login, and the replacement
                    // keeps the cached registration key; any other exception leaves the method.
                    _onePassService.AuthenticateAccessToken(apiKey, apiKeySecret, productToken, productName, productKey);
                }
                catch (OnePassInvalidAccessTokenException)
                {
                    productToken = GetProductAccessToken(productName, viewProduct, productKey, apiKey, apiKeySecret);
                    SaveAccessToken(productToken, _onePassEnvironment, productName, localToken.RegistrationKey, uniqueProductKey);
                }
            }

            // Create tokens to return
            string transferToken = _onePassService.CreateTransferToken(_dskadcApiKey, _dskadcApiKeySecret, productToken, productName, productKey);
            // The profile is read for productName with the DSKADC keys, and it only decides
            // whether a key choice is needed.
            Profile profile = _onePassService.RetrieveProfile(_dskadcApiKey, _dskadcApiKeySecret, transferToken, productName, productKey);

            string returnToken;
            // Checks only the first registered product. With two or more keys, the string returned
            // by the login UI becomes the result; otherwise a signon token is created with a null
            // registration key.
            if (ProfileHasMultipleRegistrationKeys(profile))
            {
                returnToken = _uiProvider.ShowCosiUI(productName, viewProduct, transferToken, AuthenticationStep.Login, null);
            }
            else
            {
                returnToken = _onePassService.CreateSignonToken(_dskadcApiKey, _dskadcApiKeySecret, productName, transferToken, null, productName, productKey);
            }

            return returnToken;
        }

        /// <summary>
        /// Returns an empty string when there is no store or no cached token, and never prompts.
        /// The cached token is not checked, and its stored registration key is forced into the
        /// transfer token.
        /// </summary>
        public string GetTransferToken(string genericProductCode, string viewProduct, string productKey, string apiKey, string apiKeySecret, string encryptionSchemeVersion, string uniqueProductKey)
        {
            List<ProductResponse> returnProducts = new List<ProductResponse>();

            LocalToken localToken = null;

            // Decrypt the API keys
            apiKey = SecurityUtility.DecryptTextByEncryptionSchemeVersion(apiKey, encryptionSchemeVersion);
            apiKeySecret = SecurityUtility.DecryptTextByEncryptionSchemeVersion(apiKeySecret, encryptionSchemeVersion);

            // Check if we have a local product token
            if (_localProvider != null)
            {
                localToken = _localProvider.GetToken(genericProductCode, _onePassEnvironment, uniqueProductKey);
            }

            return localToken != null
                ? _onePassService.CreateTransferToken(apiKey, apiKeySecret, localToken.AccessToken, genericProductCode, productKey, localToken.RegistrationKey)
                : string.Empty;
        }

        /// <summary>
        /// Example: if TRProducts returns a map that has viewProduct, its DisplayName is returned.
        /// A null map or a missing key gives an empty string.
        /// </summary>
        private string GetProductName(string viewProduct)
        {
            var products = TRProducts.GetProducts(viewProduct);
            if (products != null && products.ContainsKey(viewProduct))
            {
                return products[viewProduct].DisplayName;
            }
            else
                return string.Empty;
        }

        /// <summary>
        /// Builds one ProductResponse for each chosen registration key of each requested product
        /// code. Login, profile or key-selection problems restart the loop instead of returning
        /// partial results.
        /// </summary>
        public MultipleSignonResponse GetMultipleSignons(MultipleSignonRequest request)
        {
            List<ProductResponse> returnProducts = new List<ProductResponse>();

            string productToken;

            LocalToken localToken = null;
            string encryptionSchemeVersion = request.EncryptionSchemeVersion;
            string genericProductCode = request.GenericProduct.ProductCode;
            string productKey = request.ProductKey;
            string viewProduct = request.ViewProduct;
            IEnumerable<string> productSignonList = request.ProductSignonList;
            string returnURL = request.ReturnURL;
            bool displaySignOnPage = request.DisplaySignOnPage;
            string uniqueProductKey = request.UniqueProductKey;

            // Decrypt the API keys
            string productApiKey = !string.IsNullOrEmpty(request.GenericProduct.ApiKey)
                              ? SecurityUtility.DecryptTextByEncryptionSchemeVersion(request.GenericProduct.ApiKey, encryptionSchemeVersion)
                              : _dskadcApiKey;

            // Key and secret fall back to the DSKADC pair independently, so a request can combine
            // one supplied value with one fallback.
            string productApiKeySecret = !string.IsNullOrEmpty(request.GenericProduct.ApiKeySecret)
                                    ? SecurityUtility.DecryptTextByEncryptionSchemeVersion(request.GenericProduct.ApiKeySecret, encryptionSchemeVersion)
                                    : _dskadcApiKeySecret;

            // Check if we have a local product token
            if (_localProvider != null && !displaySignOnPage)
            {
                // When DisplaySignOnPage is set, the cache is skipped and localToken stays null,
                // so the first pass starts at the login screen.
                localToken = _localProvider.GetToken(genericProductCode, _onePassEnvironment, uniqueProductKey);
            }

            // Runs before any login or remote call. With the default arguments IsServerAvailable
            // makes up to five attempts one second apart before a PingException is thrown.
            if (!string.IsNullOrEmpty(_statusCheckUrl)
                && !WebRequestHelper.IsServerAvailable(_statusCheckUrl))
            {
                throw new PingException("Failed to check service availability: " + _statusCheckUrl);
            }

            // profile lives outside the loop, so the response gets the Identifier of the last
            // profile retrieved, or an empty string if none was.
            bool retry;
            Profile profile = null;
            do
            {
                retry = false;
                // Results from an abandoned pass are cleared so that only the final pass's
                // products are returned.
                returnProducts.Clear();
                AuthenticateResponse authenticateResponse = null;
                // Check if we need to get a product specific token
                int maxErrorCount, errorCount;
                // Fresh login: the token is saved without a registration key and then
                // authenticated. A failure here is not caught and leaves the method.
                if (localToken == null)
                {
                    productToken = DisplayCosiScreenAndGetAccessToken(genericProductCode, viewProduct, productKey);
                    SaveAccessToken(productToken, _onePassEnvironment, genericProductCode, null, uniqueProductKey);

                    // Authenticate the access token if we're able to authenticate to return products and services data
                    authenticateResponse = _onePassService.AuthenticateAccessToken(productApiKey, productApiKeySecret, productToken, genericProductCode, productKey);
                }
                else
                {
                    productToken = localToken.AccessToken;
                    // Verify that the local product token is still valid
                    maxErrorCount = 3;
                    // Allows up to three attempts. For example, a WebException on attempts 1 and 2
                    // waits 2 s each time. On attempt 3 it shows the login and saves the new
                    // token, and the continue then pushes errorCount to 4, which ends the loop. In
                    // the invalid-token and final-WebException cases, authenticateResponse stays
                    // null.
                    for (errorCount = 1; errorCount <= maxErrorCount; errorCount++)
                    {
                        try
                        {
                            authenticateResponse = _onePassService.AuthenticateAccessToken(productApiKey, productApiKeySecret, productToken, genericProductCode, productKey);
                        }
                        catch (OnePassInvalidAccessTokenException)
                        {
                            productToken = DisplayCosiScreenAndGetAccessToken(genericProductCode, viewProduct, productKey);
                            SaveAccessToken(productToken, _onePassEnvironment, genericProductCode, localToken.RegistrationKey, uniqueProductKey);
                        }
                        catch (WebException)
                        {
                            if (errorCount == maxErrorCount) //on last retry deem the local token to be no longer valid and display the cosi screen
                            {
                                productToken = DisplayCosiScreenAndGetAccessToken(genericProductCode, viewProduct, productKey);
                                SaveAccessToken(productToken, _onePassEnvironment, genericProductCode, localToken.RegistrationKey, uniqueProductKey);
                            }
                            else
                            {
                                //on previous retries use token as is when exceptions are thrown to re check with OnePass
                                Thread.Sleep(2000);
                            }
                            continue; // To retry onepass operation
                        }

                        // Reached after a successful authentication or after the invalid-token
                        // catch, which has already replaced the token.
                        break; // Break out of error retry loop when no exception is thrown
                    }
                }

                // Create tokens to return
                string transferToken = _onePassService.CreateTransferToken(productApiKey, productApiKeySecret, productToken, genericProductCode, productKey);
                // With an empty list nothing is added, and profile stays null for the response.
                foreach (string productSignon in productSignonList)
                {
                    // The registration check only runs when an authentication succeeded in this
                    // pass.
                    if (authenticateResponse != null)
                    {
                        // A failed registration check clears both cached tokens and ends the whole
                        // call with UserCancelledException.
                        if (!DetermineIfRegistered(authenticateResponse, returnURL, productSignon))
                        {
                            //Registered check failed, remove any project signon access token and generic signon token
                            DeleteToken(productSignon, uniqueProductKey);
                            DeleteToken(genericProductCode, uniqueProductKey);
                            throw new UserCancelledException("User canceled the registration.");
                        }
                    }
                    try
                    {
                        // Retrieve the profile from onepass to get the individual products registration keys.
                        profile = _onePassService.RetrieveProfile(productApiKey, productApiKeySecret, transferToken, productSignon, productKey);
                    }
                    catch (Exception)
                    {
                        //remove generic signon because there is a problem with the local token in onepass
                        DeleteToken(genericProductCode, uniqueProductKey);
                        localToken = null;
                        retry = true;
                        break; //exit foreach loop
                    }

                    string registrationKey = null;

                    // Ensure that FC logic for selecting the correct registration key goes ahead as before
                    bool productNameFC = GetProductName(viewProduct) == "CyvaVio Firm Central";
                    // Registration-key selection only applies when the view product's display name
                    // exactly matches this one value. Otherwise registrationKey stays null and the
                    // filter below is off.
                    if (productNameFC)
                    {
                        // *** RegKey is not passed from the Signon call so use the Generic SignonCosi's one
                        if (localToken == null || string.IsNullOrEmpty(localToken.RegistrationKey))
                        {
                            // Counts only the keys of the registered product whose code equals
                            // productSignon. SingleOrDefault throws if the profile lists that code
                            // more than once.
                            if (ProfileHasMultipleRegistrationKeys(profile, productSignon))
                            {
                                // Display the COSI UI for multiple RKs selection.
                                registrationKey = _uiProvider.ShowCosiUI(productSignon, viewProduct, transferToken, AuthenticationStep.SelectKey, profile);

                                // If the cosi window is closed and no RK is selected none selection then return empty product collection
                                if (registrationKey != null)
                                {
                                    // Created again from the same access token for the signon
                                    // tokens below.
                                    transferToken = _onePassService.CreateTransferToken(productApiKey, productApiKeySecret, productToken, genericProductCode, productKey);
                                }
                                else
                                {
                                    //remove access token so no product is returned 
                                    DeleteToken(genericProductCode, uniqueProductKey);
                                    localToken = null;
                                    retry = true;
                                    break; //exit foreach loop
                                }
                            }
                            else
                            {
                                // With one key or none, this takes the first key of the first
                                // registered product, which is not necessarily productSignon's
                                // product. It is null when there are no keys.
                                registrationKey = GetFirstRegistrationKeyOrNull(profile);
                            }

                            // Saving the chosen key means a later call finds it in the cache and
                            // takes the branch below without prompting.
                            SaveAccessToken(productToken, _onePassEnvironment, genericProductCode, registrationKey, uniqueProductKey);
                        }
                        else
                        {
                            // The registration key already stored with the cached token is reused,
                            // so no prompt appears.
                            registrationKey = localToken.RegistrationKey;
                        }
                    }

                    // Every registration key of every registered product yields a signon token,
                    // apart from the filtering below.
                    foreach (RegisteredProduct registeredProduct in profile.RegisteredProducts)
                    {
                        foreach (RegKey regKey in registeredProduct.RegistrationKeys)
                        {
                            // Example: in that mode, if product X has keys A and B and B was
                            // selected, only B is used. A product with the single key A is still
                            // used even though it differs from the selection.
                            if (productNameFC && registeredProduct.RegistrationKeys.Count > 1 && registrationKey != regKey.RegistrationKey)
                            {
                                // Ignore all other registration keys expect for the one selected
                            }
                            else
                            {
                                // Create a signon tokens for each registered product and registeration key.
                                string signonToken = _onePassService.CreateSignonToken(productApiKey, productApiKeySecret, genericProductCode, transferToken, regKey.RegistrationKey, productSignon, productKey);

                                string prismGuid = string.Empty;
                                string prismGuidKey = string.Empty;

                                // The first property whose key is exactly "PrismGuid"
                                // (case-sensitive) fills both fields; without one, both stay
                                // empty.
                                if (regKey.Properties != null)
                                {
                                    foreach (Services.Properties prop in regKey.Properties)
                                    {
                                        if (prop.Key.Equals("PrismGuid"))
                                        {
                                            prismGuid = prop.Value;
                                            prismGuidKey = prop.Key;
                                            break;
                                        }
                                    }
                                }

                                // ProductCode is the requested code, not the registered product's
                                // own code.
                                var product = new ProductResponse
                                                {
                                                    ProductCode = productSignon,
                                                    RegistrationKey = regKey.RegistrationKey,
                                                    SignonToken = signonToken,
                                                    PrismGuid = prismGuid,
                                                    PrismGuidKey = prismGuidKey
                                                };
                                returnProducts.Add(product);
                            }
                        }
                    }
                }

            } while (retry);

            // Put the products and user profile info in the response object before returning back to FC front-end.
            return new MultipleSignonResponse
            {
                ProfileIdentifier = profile != null ? profile.Identifier : string.Empty,
                Products = returnProducts
            };
        }

        //verify if we have registered product
        public bool DetermineIfRegistered(AuthenticateResponse response, string returnURL, string product)
        {
            // Matching ignores case by upper-casing both sides. When nothing matches, the
            // registration page is shown. Only UserCancelledException yields false, so any
            // returned DialogResult counts as registered.
            string productName = product.ToUpper();
            foreach (var item in response.Products)
            {
                if (item.Code.ToUpper().Equals(productName))
                    return true;
            }
            try
            {
                _uiProvider.RedirectToRegistrationPage(productName, response.Profile.EmailAddress, returnURL);
            }
            catch (UserCancelledException)
            {
                return false;
            }
            return true;
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Chain: the DSKADC login gives a signon token, which becomes a DSKADC access token and
        /// then a transfer token. That gives the profile for productName, its first registration
        /// key, and a signon token. Finally the caller's keys turn that signon token into the
        /// product access token.
        /// </summary>
        private string GetProductAccessToken(string productName, string viewProduct, string productKey, string apiKey, string apiKeySecret)
        {
            string dskadcAccessToken = DisplayCosiScreenAndGetAccessToken(DSKADCProductName, viewProduct, productKey);

            // Create a transfer token for DSKADC (to get the registration key)
            string dskadcTransferToken = _onePassService.CreateTransferToken(_dskadcApiKey, _dskadcApiKeySecret, dskadcAccessToken, DSKADCProductName, productKey);

            // Get the profile (with registration keys)
            Profile profile = _onePassService.RetrieveProfile(_dskadcApiKey, _dskadcApiKeySecret, dskadcTransferToken, productName, productKey);

            // Select the registration key and create the signon token
            string registrationKey = GetFirstRegistrationKeyOrNull(profile);
            string productSignonToken = _onePassService.CreateSignonToken(_dskadcApiKey, _dskadcApiKeySecret, productName, dskadcTransferToken, registrationKey, productName, productKey);

            // Create the product specific access token
            string productAccessToken = _onePassService.CreateAccessToken(apiKey, apiKeySecret, productSignonToken, productName, productKey);

            return productAccessToken;
        }

        /// <summary>
        /// Returns null when there are no registered products or the first one has no keys. profile
        /// itself must not be null.
        /// </summary>
        private string GetFirstRegistrationKeyOrNull(Profile profile)
        {
            string regKey = null;

            if (profile.RegisteredProducts != null && profile.RegisteredProducts.Any())
            {
                var regProduct = profile.RegisteredProducts.First();
                if (regProduct.RegistrationKeys != null && regProduct.RegistrationKeys.Any())
                {
                    regKey = profile.RegisteredProducts.First().RegistrationKeys.First().RegistrationKey;
                }
            }
            return regKey;
        }

        /// <summary>
        /// Example: a matching product with keys A and B gives true, and one key gives false. A
        /// missing profile, product list or product also gives false.
        /// </summary>
        private bool ProfileHasMultipleRegistrationKeys(Profile profile, string productCode = null)
        {
            if (profile != null && profile.RegisteredProducts != null)
            {
                RegisteredProduct registeredProduct = productCode != null
                                                          ? profile.RegisteredProducts.SingleOrDefault(x => x.ProductCode == productCode)
                                                          :profile.RegisteredProducts.FirstOrDefault();

                if (registeredProduct != null && registeredProduct.RegistrationKeys != null)
                {
                    return registeredProduct.RegistrationKeys.Count > 1;
                }
            }
            return false;
        }

        /// <summary>
        /// The login screen gets no transfer token. Its signon token is always exchanged with the
        /// DSKADC keys, whatever product name is passed.
        /// </summary>
        private string DisplayCosiScreenAndGetAccessToken(string productName, string viewProduct, string productKey)
        {
            // Display the cosi screen to get the user to login
            string dskadcSignonToken = _uiProvider.ShowCosiUI(productName, viewProduct, null);

            // Create the product access token
            string productAccessToken = _onePassService.CreateAccessToken(_dskadcApiKey, _dskadcApiKeySecret, dskadcSignonToken, productName, productKey);

            return productAccessToken;
        }

        /// <summary>
        /// Save the product token locally
        /// </summary>
        private void SaveAccessToken(string accessToken, OnePassEnvironment onePassEnvironment, string productName, string registrationKey, string uniqueProductKey)
        {
            // Without a store nothing is kept, so the next call has no cached token.
            if (_localProvider == null)
                return;

            // ProductKey holds uniqueProductKey, which is the key later GetToken and DeleteToken
            // calls use to find this entry.
            var token = new LocalToken
            {
                AccessToken = accessToken,
                OnePassEnvironment = onePassEnvironment,
                ProductName = productName,
                RegistrationKey = registrationKey,
                ProductKey = uniqueProductKey
            };
            _localProvider.SetToken(token);
        }

        #endregion
    }
}
