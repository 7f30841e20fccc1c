/*
 * UI services with Deferred results: show a web UI at a URL, optionally sized, and fetch
 * multi-sign-on data or product transfer tokens.
 */
using MellaLor.Utilities;
using MellaLor.Utilities.Jabber.Messages;

namespace CyvaVio.Desktop.Agent.UIProvider
{
    public interface IUIProvider
    {
        Deferred<WebUIResponse> ShowWebUI(string url);

        Deferred<WebUIResponse> ShowWebUI(string url, int width, int height);

        Deferred<MultiSignonDataResponse> GetMultiSignonData(MultiSignonRequest request);

        Deferred<TransferTokenResponse> GetTransferTokens(string productId, string viewProduct, string productKey);
    }
}
