/*
 * Turns the callback-based requests of UIDisplayHandler into Deferred results for showing a web
 * page, collecting multi-signon data and obtaining transfer tokens. Each request first checks
 * AuthorityAvailable and, if it is false, returns an already-failed Deferred with a
 * UIDisplayException. Otherwise it creates a Deferred and passes the handler a callback that
 * settles it. A null view becomes a UIDisplayAuthorizationException errback. A non-null view
 * becomes a response typed Closed when the view was canceled and Responded otherwise.
 */
using MellaLor.Utilities.Jabber.Handlers;
using MellaLor.Utilities.Jabber.Messages;
using MellaLor.Utilities.ElvoLix.Resources;
using MellaLor.Utilities;
using System;

namespace CyvaVio.Desktop.Agent.UIProvider
{
    /// <summary>
    /// Encapsulates the menuing logic for the Agent.
    /// </summary>
    public class DefaultIUIProvider : IUIProvider
    {
        private readonly UIDisplayHandler _handler;

        public DefaultIUIProvider(UIDisplayHandler handler)
        {
            _handler = handler;
        }

        /// <summary>
        /// Shows the webpage at the url passed in.
        /// </summary>
        /// <param name="url">The URL of the page to display.</param>
        /// <returns>An object allowing one to wait for the webpage to be canceled, completed, or error out.</returns>
        public Deferred<WebUIResponse> ShowWebUI(string url)
        {
            // Delegates to the three-argument overload with a width and height of 0.
            return ShowWebUI(url, 0, 0);
        }

        public Deferred<WebUIResponse> ShowWebUI(string url, int width, int height)
        {
            if (!_handler.AuthorityAvailable)
            {
                return Deferred<WebUIResponse>.Failure(new DeferredError<WebUIResponse>(new UIDisplayException(Context.ResourceManager.GetResourceTranslation("DAV.Agent.DefaultUIProvider.ShowWebUI.ExceptionHandlerNotAvailable"))));
            }

            var deferred = new Deferred<WebUIResponse>();
            // This call is not inside a try block, so an exception from DisplayWebPage reaches the
            // caller instead of the Deferred.
            _handler.DisplayWebPage(url, width, height, view =>
            {
                if (view == null)
                {
                    // A null view is treated as an authorization failure, and the callbacks are
                    // skipped.
                    deferred.DoErrbacks(new DeferredError<WebUIResponse>(new UIDisplayAuthorizationException(Context.ResourceManager.GetResourceTranslation("DAV.Agent.DefaultUIProvider.ShowWebUI.ExceptionInvalidToken"))));
                    return;
                }
                
                deferred.DoCallbacks(new DeferredResult<WebUIResponse>(new WebUIResponse
                {
                    Data = view.Data,
					Type = view.Canceled ? WebUIResponse.ResponseType.Closed : WebUIResponse.ResponseType.Responded
                }));
			});
            return deferred;
        }

        public Deferred<MultiSignonDataResponse> GetMultiSignonData(MultiSignonRequest request)
        {
            if (!_handler.AuthorityAvailable)
            {
                return Deferred<MultiSignonDataResponse>.Failure(new DeferredError<MultiSignonDataResponse>(new UIDisplayException(Context.ResourceManager.GetResourceTranslation("DAV.Agent.DefaultUIProvider.ShowWebUI.ExceptionHandlerNotAvailable"))));
            }

            var signonDataDeferred = new Deferred<MultiSignonDataResponse>();
            try
            {
                // Unlike the other two requests, an exception thrown by the handler call itself is
                // caught and passed to the errbacks.
                _handler.GetMultiSignonData(request, view =>
                {
                    if (view == null)
                    {
                        signonDataDeferred.DoErrbacks(new DeferredError<MultiSignonDataResponse>(new UIDisplayAuthorizationException(Context.ResourceManager.GetResourceTranslation("DAV.Agent.DefaultUIProvider.ShowWebUI.ExceptionInvalidToken"))));
                        return;
                    }

                    signonDataDeferred.DoCallbacks(new DeferredResult<MultiSignonDataResponse>(new MultiSignonDataResponse()
                    {
                        SignonList = view.Signons,
                        ProfileIdentifier = view.ProfileIdentifier,
                        Type = view.Canceled ? MultiSignonDataResponse.ResponseType.Closed : MultiSignonDataResponse.ResponseType.Responded
                    }));
                });
            }
            catch(Exception e)
            {
                signonDataDeferred.DoErrbacks(new DeferredError<MultiSignonDataResponse>(e));
            }
            return signonDataDeferred;
        }

        public Deferred<TransferTokenResponse> GetTransferTokens(string productId, string viewProduct, string productKey)
        {
            if (!_handler.AuthorityAvailable)
            {
                return Deferred<TransferTokenResponse>.Failure(new DeferredError<TransferTokenResponse>(new UIDisplayException(Context.ResourceManager.GetResourceTranslation("DAV.Agent.DefaultUIProvider.ShowWebUI.ExceptionHandlerNotAvailable"))));
            }

            var deferred = new Deferred<TransferTokenResponse>();
            // The three product arguments are forwarded unchanged. An exception thrown by the
            // handler call propagates to the caller.
            _handler.GetTransferTokens(productId, viewProduct, productKey, 
                view =>
                {
                    if(view == null)
                    {
                        deferred.DoErrbacks(new DeferredError<TransferTokenResponse>(new UIDisplayAuthorizationException(Context.ResourceManager.GetResourceTranslation("DAV.Agent.DefaultUIProvider.ShowWebUI.ExceptionInvalidToken"))));
                        return;
                    }

                    deferred.DoCallbacks(new DeferredResult<TransferTokenResponse>(new TransferTokenResponse()
                    {
                        Token = view.Data,
                        Type = view.Canceled ? TransferTokenResponse.ResponseType.Closed : TransferTokenResponse.ResponseType.Responded
                    }));
                }
            );
            
            return deferred;
        }
    }
}
