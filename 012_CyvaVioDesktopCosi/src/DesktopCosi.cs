using CyvaVio.DesktopCosi.CosiCom;
using CyvaVio.DesktopCosi.Core;
using CyvaVio.DesktopCosi.Models;

namespace CyvaVio.DesktopCosi
{
    /// <summary>
    /// Public entry point. Each call builds a new V1 processor from the factory, so no processor
    /// state is kept between calls.
    /// </summary>
    public class DesktopCosi
    {
        private readonly ILocalStoreProvider _localStoreProvider;
        private readonly OnePassEnvironment _onePassEnvironment;
        private readonly IUserInterface _parentForm;
        private readonly string _statusCheckUrl;

        /// <summary>
        /// statusCheckUrl is optional and is passed to the processor unchanged, including when it
        /// is null.
        /// </summary>
        public DesktopCosi(OnePassEnvironment onePassEnvironment, IUserInterface parentForm, ILocalStoreProvider localStoreProvider, string statusCheckUrl = null)
        {
            _onePassEnvironment = onePassEnvironment;
            _parentForm = parentForm;
            _localStoreProvider = localStoreProvider;
            _statusCheckUrl = statusCheckUrl;
        }

        /// <summary>
        /// Create a signon token to be used by the target product. Calls the complete transfer
        /// token and signon token process.
        /// </summary>
        /// <param name="productName">The product name of the application.</param>
        /// <param name="viewProduct">The view product of the application.</param>
        /// <param name="productKey">The product key of the application.</param>
        /// <param name="apiKey">The base 64 encoded API key.  This key can be found in OnePass - API Key Management.</param>
        /// <param name="apiKeySecret">The raw API secret key before it is base 64 encoded. 
        /// This key can be found in OnePass - API Key Management.</param>
        /// <param name="encryptionSchemeVersion">Obfuscation type of the cached credentials</param>
        /// <param name="uniqueProductKey">A product specific unique identifier for the user session</param>
        /// <returns>Returns a signon token on success.</returns>        
        public string GetSignonToken(string productName, string viewProduct, string productKey, string apiKey, string apiKeySecret, string encryptionSchemeVersion, string uniqueProductKey)
        {
            // The processor is created for every call, so a failure in one call does not leave
            // state behind for the next.
            var processor = Factory.Instance.CreateV1Processor(_parentForm, _onePassEnvironment, _localStoreProvider, _statusCheckUrl);

            // All parameters are passed unchanged. Validation and the choice between cached and
            // interactive sign-on happen in the processor.
            string signonToken = processor.GetSignonToken(productName, viewProduct, productKey, apiKey, apiKeySecret, encryptionSchemeVersion, uniqueProductKey);

            return signonToken;
        }

        /// <summary>
        /// Create a transfer token to be used by another product to initiate the desktop application login.
        /// </summary>
        /// <param name="productName">The product name of the application.</param>
        /// <param name="viewProduct">The view product of the application.</param>
        /// <param name="productKey">The product key of the application.</param>
        /// <param name="apiKey">The base 64 encoded API key.  This key can be found in OnePass - API Key Management.</param>
        /// <param name="apiKeySecret">The raw API secret key before it is base 64 encoded. 
        /// This key can be found in OnePass - API Key Management.</param>
        /// <param name="encryptionSchemeVersion">Obfuscation type of the cached credentials</param>
        /// <param name="uniqueProductKey">A product specific unique identifier for the user session</param>
        /// <returns>Returns transfer token on success.</returns>
        public string GetTransferToken(string productName, string viewProduct, string productKey, string apiKey, string apiKeySecret,string encryptionSchemeVersion, string uniqueProductKey)
        {
            var processor = Factory.Instance.CreateV1Processor(_parentForm, _onePassEnvironment, _localStoreProvider, _statusCheckUrl);

            // Uses the same factory and parameters as GetSignonToken, but the processor returns a
            // transfer token instead of a sign-on token.
            string transferToken = processor.GetTransferToken(productName, viewProduct, productKey, apiKey, apiKeySecret,encryptionSchemeVersion, uniqueProductKey);

            return transferToken;
        }

        /// <summary>
        /// Attempts to find the user's MultipleSignOn registration.
        /// </summary>
        /// <param name="request">The request object</param>
        /// <returns></returns>
        public MultipleSignonResponse GetMultipleSignons(MultipleSignonRequest request)
        {
            var processor = Factory.Instance.CreateV1Processor(_parentForm, _onePassEnvironment, _localStoreProvider, _statusCheckUrl);

            // The request is passed through unchanged and the processor's response is returned
            // directly.
            var multipleSignonResponse = processor.GetMultipleSignons(request);

            return multipleSignonResponse;
        }

        ///<summary>
        /// Removes any locally stored session tokens
        ///</summary>
        ///<param name="productName">The product name of the desktop application</param>
        ///<param name="uniqueProductKey">A product specific unique identifier for the user session</param>
        public void DeleteToken(string productName, string uniqueProductKey)
        {
            var processor = Factory.Instance.CreateV1Processor(_parentForm, _onePassEnvironment, _localStoreProvider, _statusCheckUrl);

            // The stored session is identified by product name and unique product key together.
            processor.DeleteToken(productName, uniqueProductKey);
        }
    }
}
