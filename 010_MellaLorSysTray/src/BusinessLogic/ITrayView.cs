/*
 * Display contract the tray's business logic drives, covering connection state, file progress, web
 * pages, sign-on and token forms, update and speedbump dialogs, and shutdown. ShowWebPage,
 * MultiSignonData and TransferTokens also take a result delegate named formclose.
 */
using MellaLor.Utilities.Jabber.Messages;

namespace MellaLor.SysTray.BusinessLogic
{
    public interface ITrayView
    {
        void ShowConnectivity(Connectivity currentConnectivity);
        void ShowProgress(ProgressInformation.ProgressType progressType, string fileName, string uid, string message);
        void ShowWebPage(string url,int width, int height, OnWebPageResult formclose);
        void MultiSignonData(MultiSignonRequest request, OnMultiSignonDataResult formclose);
        void TransferTokens(string productId, string viewProduct, string productKey, OnTransferTokensResult formclose);
        void ShowDisconnectedDialog();
        void ShowUpdateDialog(string messageTitle, string statusDescription, string updateUrl);
        void ShowSpeedbumpDialog(string messageTitle, string statusDescription, string updateUrl);
        void Shutdown();
    }
}
