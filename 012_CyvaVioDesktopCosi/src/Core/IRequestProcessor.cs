/*
 * Lists the token operations callers use: deleting a cached token, getting one signon or transfer
 * token from encrypted API keys, and turning a batch request into signon tokens for each product.
 */
using CyvaVio.DesktopCosi.Models;

namespace CyvaVio.DesktopCosi.Core
{
    internal interface IRequestProcessor
    {
        void DeleteToken(string productName, string uniqueProductKey);
        string GetSignonToken(string productName, string viewProduct, string productKey, string apiKey, string apiKeySecret, string encryptionSchemeVersion, string uniqueProductKey);
        string GetTransferToken(string productName, string viewProduct, string productKey, string apiKey, string apiKeySecret, string encryptionSchemeVersion, string uniqueProductKey);
        MultipleSignonResponse GetMultipleSignons(MultipleSignonRequest request);
    }
}
