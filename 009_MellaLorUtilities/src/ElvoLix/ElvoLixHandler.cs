using System;
using System.Threading;
using jabber.protocol.client;
using MellaLor.Utilities.Jabber;
using MellaLor.Utilities.Jabber.Messages;
using MellaLor.Utilities.Services;

namespace MellaLor.Utilities.ElvoLix
{
    /// <summary>
    /// Sends the queries of one namespace over the channel to the room member that advertises
    /// "&lt;namespace&gt;#authority", and follows whether such a member is present. Incoming get/set
    /// queries of the namespace go to IQRequestHandler when one is set.
    /// </summary>
    public abstract class ElvoLixHandler : IElvoLixHandler, IDisposable
    {
        /// <summary>
        /// Processes an incoming query of the handler's namespace; the handler answers it through
        /// channel.RespondToQuery.
        /// </summary>
        public delegate void IQRequest(ElvoLixChannel channel, IQ iq);

        /// <summary>
        /// How long a synchronous request waits for its answer, in milliseconds.
        /// </summary>
        public const int DefaultTimeout = 120000;

        /// <summary>
        /// How long a synchronous request waits for the authority to appear, in milliseconds.
        /// </summary>
        public const int DefaultAuthorityWait = 5000;

        private readonly ManualResetEvent _authorityPresent = new ManualResetEvent(false);
        private readonly ElvoLixChannel _channel;
        private bool _disposed;

        protected ElvoLixHandler(ElvoLixChannel channel, string nameSpace)
        {
            if (channel == null) throw new ArgumentNullException("channel");

            _channel = channel;
            NameSpace = nameSpace;
            Authority = nameSpace + "#authority";
            Timeout = DefaultTimeout;
            AuthorityWait = DefaultAuthorityWait;

            _channel.AuthorityFound += ChannelOnAuthorityFound;
            _channel.AuthorityLost += ChannelOnAuthorityLost;
            _channel.Disconnected += ChannelOnDisconnected;
            _channel.IQReceived += ChannelOnIQReceived;
        }

        public event Action OnHandlerAvailable;

        public event Action OnHandlerUnavailable;

        public bool AuthorityAvailable
        {
            get { return _authorityPresent.WaitOne(0); }
        }

        public IQRequest IQRequestHandler { get; set; }

        /// <summary>
        /// The namespace of the queries this handler sends and receives.
        /// </summary>
        public string NameSpace { get; private set; }

        /// <summary>
        /// The disco feature of the member that serves NameSpace.
        /// </summary>
        public string Authority { get; private set; }

        /// <summary>
        /// Milliseconds a synchronous request waits for its answer.
        /// </summary>
        public int Timeout { get; set; }

        /// <summary>
        /// Milliseconds a synchronous request waits for the authority to be present.
        /// </summary>
        public int AuthorityWait { get; set; }

        protected ElvoLixChannel Channel
        {
            get { return _channel; }
        }

        /// <summary>
        /// Waits up to the given time for the authority; true when it is present.
        /// </summary>
        public bool WaitForAuthority(int milliseconds)
        {
            return _authorityPresent.WaitOne(Math.Max(0, milliseconds));
        }

        protected IQ CreateQuery()
        {
            return _channel.CreateQuery(NameSpace);
        }

        protected IQ CreateQuery(bool set)
        {
            return _channel.CreateQuery(NameSpace, set);
        }

        /// <summary>
        /// Sends the query; the callback gets the answer, result or error.
        /// </summary>
        protected void Send(IQ iq, QueryCallback callback, object state)
        {
            Send(iq, callback, callback, state);
        }

        /// <summary>
        /// Sends the query; a result goes to callback, an error to errorCallback.
        /// </summary>
        protected void Send(IQ iq, QueryCallback callback, QueryCallback errorCallback, object state)
        {
            _channel.SendQuery(iq,
                response => { if (callback != null) callback(this, response as IQ, state); },
                response => { if (errorCallback != null) errorCallback(this, response as IQ, state); });
        }

        /// <summary>
        /// Sends the request as payload and returns the answer's payload. Throws TimeoutException when
        /// no authority is present or no answer comes in time, and ServiceRequestException when the
        /// authority answers with an error.
        /// </summary>
        protected TResp SendPayload<TReq, TResp>(TReq request)
        {
            return SendPayload<TReq, TResp>(request, Timeout);
        }

        protected TResp SendPayload<TReq, TResp>(TReq request, int timeout)
        {
            EnsureAuthority();
            IQ iq = CreateQuery();
            Payload.Set(request, iq);
            return Payload.Get<TResp>(Request(iq, timeout));
        }

        /// <summary>
        /// Sends the request as payload without waiting; the callback, when given, gets the answer.
        /// </summary>
        protected void SendPayload(object request, QueryCallback callback)
        {
            EnsureAuthority();
            IQ iq = CreateQuery();
            Payload.Set(request, iq);
            Send(iq, callback, null);
        }

        /// <summary>
        /// Waits up to AuthorityWait for the authority; TimeoutException when it does not come.
        /// </summary>
        protected void EnsureAuthority()
        {
            if (!WaitForAuthority(AuthorityWait))
            {
                throw new TimeoutException(string.Format("No {0} is available to answer the request.", Authority));
            }
        }

        /// <summary>
        /// Sends the query and waits for its answer; an error answer is thrown.
        /// </summary>
        protected IQ Request(IQ iq, int timeout)
        {
            IQ reply = null;
            // Not disposed: an answer that comes after the timeout may still set it.
            var answered = new ManualResetEvent(false);
            _channel.SendQuery(iq, response =>
            {
                reply = response as IQ;
                answered.Set();
            });

            if (!answered.WaitOne(timeout))
            {
                throw new TimeoutException(string.Format("No answer to {0} ({1}) within {2} ms.", iq.ID, NameSpace, timeout));
            }

            if (reply != null && reply.Type == IQType.error)
            {
                throw ErrorFromReply(reply);
            }

            return reply;
        }

        /// <summary>
        /// Turns an error answer into a ServiceRequestException. The code is the HTTP-like code of the
        /// ErrorInformation the authority sent, else one derived from the stanza error condition; the
        /// ErrorInformation itself is kept in Data["ErrorInformation"].
        /// </summary>
        public static Exception ErrorFromReply(IQ reply)
        {
            ErrorInformation info = null;
            try
            {
                info = Payload.Get<ErrorInformation>(reply);
            }
            catch (Exception ex)
            {
                Context.Current.Logger.Warn("Error answer without readable ErrorInformation.", ex);
            }

            string condition = reply.GetErrorCondition();
            int code = info != null ? (int)info.Code : 0;
            if (code < 400 || code > 599)
            {
                code = CodeOfCondition(condition);
            }

            string message = info != null && !string.IsNullOrEmpty(info.InternalMessage)
                                 ? info.InternalMessage
                                 : condition ?? "error";

            var exception = new ServiceRequestException(code, message);
            if (info != null)
            {
                exception.Data["ErrorInformation"] = info;
            }

            return exception;
        }

        private static int CodeOfCondition(string condition)
        {
            switch (condition)
            {
                case "item-not-found":
                    return 404;
                case "forbidden":
                    return 403;
                case "not-authorized":
                    return 401;
                case "service-unavailable":
                    return 503;
                default:
                    return 500;
            }
        }

        private void ChannelOnAuthorityFound(string feature)
        {
            if (feature != Authority) return;

            bool wasPresent = _authorityPresent.WaitOne(0);
            _authorityPresent.Set();

            var handler = OnHandlerAvailable;
            if (!wasPresent && handler != null)
            {
                handler();
            }
        }

        private void ChannelOnAuthorityLost(string feature)
        {
            if (feature != Authority) return;
            SetUnavailable();
        }

        private void ChannelOnDisconnected()
        {
            SetUnavailable();
        }

        private void SetUnavailable()
        {
            bool wasPresent = _authorityPresent.WaitOne(0);
            _authorityPresent.Reset();

            var handler = OnHandlerUnavailable;
            if (wasPresent && handler != null)
            {
                handler();
            }
        }

        private void ChannelOnIQReceived(ElvoLixChannel channel, IQ iq)
        {
            var handler = IQRequestHandler;
            if (handler == null || iq.Query == null || iq.Query.NamespaceURI != NameSpace) return;
            if (iq.Type != IQType.get && iq.Type != IQType.set) return;

            iq.Handled = true;
            try
            {
                handler(channel, iq);
            }
            catch (Exception ex)
            {
                Context.Current.Logger.Error(string.Format("Handling query {0} ({1}) failed.", iq.ID, NameSpace), ex);
                IQ error = iq.GetErrorResponse(iq.OwnerDocument, "internal-server-error");
                Payload.Set(new ErrorInformation(ex), error);
                channel.RespondToQuery(error);
            }
        }

        public virtual void Dispose()
        {
            if (_disposed) return;
            _disposed = true;

            _channel.AuthorityFound -= ChannelOnAuthorityFound;
            _channel.AuthorityLost -= ChannelOnAuthorityLost;
            _channel.Disconnected -= ChannelOnDisconnected;
            _channel.IQReceived -= ChannelOnIQReceived;
            IQRequestHandler = null;
            _authorityPresent.Reset();
        }
    }
}
