using System;
using jabber.protocol.client;
using MellaLor.Utilities.ElvoLix;
using MellaLor.Utilities.ElvoLix.Notifications;
using MellaLor.Utilities.Jabber.Messages;

namespace MellaLor.Utilities.Jabber.Handlers
{
    /// <summary>
    /// The agent's way to the user interface: every call is a set-query in the uidisplay namespace,
    /// sent to the member advertising "uidisplay#authority" (the tray), whose ContentManagerService
    /// raises the matching event and answers with what the user did.
    /// </summary>
    public class UIDisplayHandler : ElvoLixHandler
    {
        public const string UIDisplayNamespace = "http://cyvavio.com/wsf/uidisplay";

        public UIDisplayHandler(ElvoLixChannel channel) : base(channel, UIDisplayNamespace)
        {
        }

        /// <summary>
        /// Shows the page; onResult gets the page's result, or null when the tray answered with an
        /// error.
        /// </summary>
        public void DisplayWebPage(string url, int width, int height, Action<UIDisplayResponse> onResult)
        {
            Ask(new UIDisplayWebPageRequest { Url = url, Width = width, Height = height }, onResult);
        }

        /// <summary>
        /// Asks the tray for the sign-on tokens; onResult gets its answer, or null when it answered
        /// with an error.
        /// </summary>
        public void GetMultiSignonData(MultiSignonRequest request, Action<MultiSignonResponse> onResult)
        {
            Ask(request, onResult);
        }

        /// <summary>
        /// Asks the tray for transfer tokens; onResult gets them (Data), or null when it answered with
        /// an error.
        /// </summary>
        public void GetTransferTokens(string productId, string viewProduct, string productKey, Action<UIDisplayResponse> onResult)
        {
            Ask(new UIDisplayTransferTokensRequest { ProductId = productId, ViewProduct = viewProduct, ProductKey = productKey }, onResult);
        }

        /// <summary>
        /// Tells the tray about upload progress. Nothing is waited for; without a tray it is dropped.
        /// </summary>
        public void SendProgressInfo(ProgressInformation.ProgressType progressType, string fileName, string uid, string message)
        {
            Tell(new UIDisplayProgressInfo { ProgressType = progressType, FileName = fileName, Uid = uid, Message = message });
        }

        /// <summary>
        /// Tells the tray that a client found the service disconnected. Nothing is waited for.
        /// </summary>
        public void AnnounceDisconnectedState()
        {
            Tell(new DisconnectedStateNotification());
        }

        private void Ask<TResp>(object request, Action<TResp> onResult) where TResp : class
        {
            IQ iq = CreateQuery(true);
            Payload.Set(request, iq);

            Send(iq, (sender, response, state) =>
            {
                TResp result = null;
                if (response != null && response.Type == IQType.result)
                {
                    try
                    {
                        result = Payload.Get<TResp>(response);
                    }
                    catch (Exception ex)
                    {
                        Context.Current.Logger.Error("Unreadable answer from the UI display authority.", ex);
                    }
                }

                if (onResult != null)
                {
                    onResult(result);
                }
            }, null);
        }

        private void Tell(object notification)
        {
            if (!AuthorityAvailable)
            {
                return;
            }

            try
            {
                IQ iq = CreateQuery(true);
                Payload.Set(notification, iq);
                Send(iq, null, null);
            }
            catch (Exception ex)
            {
                Context.Current.Logger.Warn(string.Format("Could not send {0} to the UI display authority.", notification.GetType().Name), ex);
            }
        }
    }
}
