// Stand-in replacing the jabber-net library, which is not served. Written from the calls this
// repository makes: only the members it uses.
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Net.Sockets;
using System.Security;
using System.Text;
using System.Threading;
using System.Xml;
using bedrock.util;
using jabber.connection;
using jabber.protocol;
using jabber.protocol.client;

namespace jabber.client
{
    /// <summary>
    /// An XMPP client connection over TCP (RFC 6120): stream, SASL PLAIN (no TLS), resource
    /// binding and session, then packets both ways. Connect() returns at once; the connection is
    /// made and read on a background thread, and every event is raised on that thread.
    /// </summary>
    public class JabberClient
    {
        private readonly object _lock = new object();
        private readonly ConcurrentDictionary<string, Action<IQ>> _tracked = new ConcurrentDictionary<string, Action<IQ>>();
        private readonly ConcurrentDictionary<string, bool> _openRequests = new ConcurrentDictionary<string, bool>();
        private Session _session;
        private ElementStream _elements = new ElementStream();
        private bool _closedByUser;
        private int _nextId;
        private Timer _reconnectTimer;

        public JabberClient()
        {
            Port = 5222;
            AutoReconnect = -1;
            KeepAlive = -1;
            RequiresSASL = true;
            Connection = ConnectionType.Socket;
        }

        /// <summary>Account name (the local part of the JID).</summary>
        public string User { get; set; }

        public string Password { get; set; }

        public string Resource { get; set; }

        /// <summary>Host to open the TCP connection to; the Server name when not set.</summary>
        public string NetworkHost { get; set; }

        /// <summary>The XMPP domain (the "to" of the stream).</summary>
        public string Server { get; set; }

        /// <summary>TLS is not supported by this client: must stay false.</summary>
        public bool AutoStartTLS { get; set; }

        public bool RequiresSASL { get; set; }

        /// <summary>Allows SASL PLAIN over the unencrypted connection.</summary>
        public bool PlaintextAuth { get; set; }

        /// <summary>
        /// Seconds to wait before connecting again after an established connection was lost
        /// (and not closed by Close()); negative: no reconnect.
        /// </summary>
        public float AutoReconnect { get; set; }

        public int Port { get; set; }

        /// <summary>Seconds between whitespace keep-alives; zero or negative: none.</summary>
        public float KeepAlive { get; set; }

        public ConnectionType Connection { get; set; }

        /// <summary>The full JID the server bound; null until then.</summary>
        public JID JID
        {
            get
            {
                Session s = _session;
                return s == null || s.Ended ? null : s.BoundJid;
            }
        }

        /// <summary>True once authenticated, bound and in session, until the connection ends.</summary>
        public bool IsAuthenticated
        {
            get
            {
                Session s = _session;
                return s != null && !s.Ended && s.Authenticated;
            }
        }

        /// <summary>
        /// A new document to build a packet in. Its elements are created through the element
        /// factories of the connection.
        /// </summary>
        public XmlDocument Document
        {
            get { return new PacketDocument(_elements); }
        }

        public event Action<object> OnAuthenticate;

        public event Action<object, XmlElement> OnAuthError;

        /// <summary>
        /// A connection failed or broke before it was established (a SocketException when the
        /// server can't be reached), or the server sent a stream error.
        /// </summary>
        public event Action<object, Exception> OnError;

        public event Action<object, IQ> OnIQ;

        /// <summary>An established (authenticated) connection ended.</summary>
        public event Action<object> OnDisconnect;

        public event Action<object, string> OnReadText;

        public event Action<object, string> OnWriteText;

        /// <summary>A new connection starts: the handler may add element factories.</summary>
        public event Action<object, ElementStream> OnStreamInit;

        internal event Action<Presence> PresenceReceived;

        internal event Action<Message> MessageReceived;

        internal event Action StreamClosed;

        /// <summary>Starts connecting (in the background) unless connected or connecting.</summary>
        public void Connect()
        {
            if (AutoStartTLS)
                throw new NotSupportedException("This client does not support TLS; AutoStartTLS must be false.");
            if (string.IsNullOrEmpty(Server))
                throw new InvalidOperationException("Server is not set.");

            lock (_lock)
            {
                if (_session != null && !_session.Ended)
                    return;

                _closedByUser = false;
                _session = new Session(this);
                var thread = new Thread(_session.Run) { IsBackground = true, Name = "jabber-net " + User };
                thread.Start();
            }
        }

        public void Close()
        {
            Close(true);
        }

        /// <summary>
        /// Ends the connection (clean: closes the stream first). Raises OnDisconnect if it was
        /// established.
        /// </summary>
        public void Close(bool clean)
        {
            Session s;
            lock (_lock)
            {
                _closedByUser = true;
                s = _session;
            }

            bool wasAuthenticated;
            if (s != null && s.End(clean, out wasAuthenticated) && wasAuthenticated)
                Raise(() => OnDisconnect?.Invoke(this));
        }

        /// <summary>Sends the element; dropped when there is no connection.</summary>
        public void Write(XmlElement element)
        {
            if (element == null)
                return;

            var iq = element as IQ;
            if (iq != null && iq.ID != null && (iq.Type == IQType.result || iq.Type == IQType.error))
            {
                bool ignored;
                _openRequests.TryRemove(RequestKey(iq.GetAttribute("to"), iq.ID), out ignored);
            }

            Session s = _session;
            if (s != null)
                s.Send(element.OuterXml);
        }

        /// <summary>
        /// Sends a get/set IQ (given an id if it has none) and calls back with its result or
        /// error. The reply is not raised as OnIQ.
        /// </summary>
        internal void Track(IQ iq, Action<IQ> callback)
        {
            if (iq.ID == null)
                iq.ID = "jn" + Interlocked.Increment(ref _nextId);

            _tracked[iq.ID] = callback;
            Session s = _session;
            if (s == null || !s.Send(iq.OuterXml))
            {
                Action<IQ> ignored;
                _tracked.TryRemove(iq.ID, out ignored);
            }
        }

        private static string RequestKey(string peer, string id)
        {
            return (peer ?? string.Empty) + "\u0001" + id;
        }

        private void OnSessionEnded(Session session)
        {
            _tracked.Clear();
            _openRequests.Clear();
            Raise(() => StreamClosed?.Invoke());
        }

        private void ScheduleReconnect(Session ended)
        {
            if (AutoReconnect < 0)
                return;

            lock (_lock)
            {
                if (_reconnectTimer != null)
                    _reconnectTimer.Dispose();
                _reconnectTimer = new Timer(state =>
                {
                    lock (_lock)
                    {
                        if (_closedByUser || _session != ended)
                            return;
                    }
                    try
                    {
                        Connect();
                    }
                    catch (Exception ex)
                    {
                        Raise(() => OnError?.Invoke(this, ex));
                    }
                }, null, (int)(AutoReconnect * 1000), Timeout.Infinite);
            }
        }

        private static void Raise(Action raise)
        {
            try
            {
                raise();
            }
            catch (Exception ex)
            {
                Trace.TraceError("jabber-net: an event handler failed: {0}", ex);
            }
        }

        /// <summary>One TCP connection and its XMPP stream(s).</summary>
        private sealed class Session
        {
            private readonly JabberClient _client;
            private readonly object _writeLock = new object();
            private TcpClient _tcp;
            private NetworkStream _net;
            private XmlReader _reader;
            private ElementStream _elements;
            private bool _saslDone;
            private Timer _keepAlive;
            private volatile bool _ended;
            private volatile bool _authenticated;

            internal Session(JabberClient client)
            {
                _client = client;
            }

            internal bool Ended { get { return _ended; } }

            internal bool Authenticated { get { return _authenticated; } }

            internal JID BoundJid { get; private set; }

            internal void Run()
            {
                try
                {
                    _tcp = new TcpClient { NoDelay = true };
                    _tcp.Connect(_client.NetworkHost ?? _client.Server, _client.Port);
                    _net = _tcp.GetStream();
                }
                catch (Exception ex)
                {
                    bool ignored;
                    if (End(false, out ignored))
                        Raise(() => _client.OnError?.Invoke(_client, ex));
                    return;
                }

                _elements = new ElementStream();
                _client._elements = _elements;
                Raise(() => _client.OnStreamInit?.Invoke(_client, _elements));

                Exception failure = null;
                try
                {
                    OpenStream();
                    while (!_ended)
                    {
                        XmlElement element = ReadElement();
                        if (element == null)
                            break;
                        Handle(element);
                    }
                }
                catch (Exception ex)
                {
                    failure = ex;
                }

                Lost(failure);
            }

            /// <summary>The connection ended without End(): raise and maybe reconnect.</summary>
            private void Lost(Exception failure)
            {
                bool wasAuthenticated;
                if (!End(false, out wasAuthenticated))
                    return;

                if (wasAuthenticated)
                {
                    Raise(() => _client.OnDisconnect?.Invoke(_client));
                    _client.ScheduleReconnect(this);
                }
                else
                {
                    Exception ex = failure ?? new IOException("The server closed the connection.");
                    if (ex is IOException && ex.InnerException is SocketException)
                        ex = ex.InnerException;
                    Raise(() => _client.OnError?.Invoke(_client, ex));
                }
            }

            /// <summary>
            /// Ends this connection; false when it had ended already. Tells whether it was
            /// authenticated.
            /// </summary>
            internal bool End(bool clean, out bool wasAuthenticated)
            {
                lock (_writeLock)
                {
                    wasAuthenticated = false;
                    if (_ended)
                        return false;

                    _ended = true;
                    wasAuthenticated = _authenticated;
                    _authenticated = false;

                    if (clean && _net != null)
                    {
                        try
                        {
                            byte[] bytes = Encoding.UTF8.GetBytes("</stream:stream>");
                            _net.Write(bytes, 0, bytes.Length);
                        }
                        catch (Exception)
                        {
                            // the connection is gone already
                        }
                    }
                }

                if (_keepAlive != null)
                    _keepAlive.Dispose();
                try
                {
                    if (_tcp != null)
                        _tcp.Close();
                }
                catch (Exception)
                {
                    // closing anyway
                }

                _client.OnSessionEnded(this);
                return true;
            }

            /// <summary>Writes the text; false when the connection is not open.</summary>
            internal bool Send(string text)
            {
                lock (_writeLock)
                {
                    if (_ended || _net == null)
                        return false;
                    try
                    {
                        byte[] bytes = Encoding.UTF8.GetBytes(text);
                        _net.Write(bytes, 0, bytes.Length);
                    }
                    catch (Exception)
                    {
                        return false; // the reader sees the broken connection and ends it
                    }
                }
                Raise(() => _client.OnWriteText?.Invoke(_client, text));
                return true;
            }

            private void OpenStream()
            {
                Send(string.Format(
                    "<?xml version='1.0'?><stream:stream to='{0}' xmlns='jabber:client' xmlns:stream='{1}' version='1.0'>",
                    SecurityElement.Escape(_client.Server), URI.Stream));

                var settings = new XmlReaderSettings
                {
                    DtdProcessing = DtdProcessing.Prohibit,
                    XmlResolver = null,
                    IgnoreWhitespace = true,
                    IgnoreComments = true,
                    IgnoreProcessingInstructions = true,
                    CloseInput = false
                };
                _reader = XmlReader.Create(new TextTapStream(_net, text => Raise(() => _client.OnReadText?.Invoke(_client, text))), settings);

                while (_reader.Read())
                {
                    if (_reader.NodeType == XmlNodeType.Element && _reader.Depth == 0)
                    {
                        if (_reader.LocalName != "stream" || _reader.NamespaceURI != URI.Stream)
                            throw new IOException("The server did not open an XMPP stream.");
                        if (_reader.IsEmptyElement)
                            throw new IOException("The server closed the stream.");
                        return;
                    }
                }
                throw new IOException("The server closed the connection.");
            }

            /// <summary>The next top-level element of the stream; null at its end.</summary>
            private XmlElement ReadElement()
            {
                while (_reader.Read())
                {
                    if (_reader.NodeType == XmlNodeType.Element && _reader.Depth == 1)
                        return Build(new PacketDocument(_elements));
                    if (_reader.NodeType == XmlNodeType.EndElement && _reader.Depth == 0)
                        return null;
                }
                return null;
            }

            private XmlElement Build(XmlDocument doc)
            {
                XmlReader r = _reader;
                XmlElement element = doc.CreateElement(r.Prefix, r.LocalName, r.NamespaceURI);
                bool empty = r.IsEmptyElement;

                if (r.MoveToFirstAttribute())
                {
                    do
                    {
                        if (r.NamespaceURI == "http://www.w3.org/2000/xmlns/")
                            continue;
                        XmlAttribute a = doc.CreateAttribute(r.Prefix, r.LocalName, r.NamespaceURI);
                        a.Value = r.Value;
                        element.SetAttributeNode(a);
                    }
                    while (r.MoveToNextAttribute());
                    r.MoveToElement();
                }

                if (empty)
                    return element;

                while (r.Read())
                {
                    switch (r.NodeType)
                    {
                        case XmlNodeType.Element:
                            element.AppendChild(Build(doc));
                            break;
                        case XmlNodeType.Text:
                        case XmlNodeType.CDATA:
                        case XmlNodeType.Whitespace:
                        case XmlNodeType.SignificantWhitespace:
                            element.AppendChild(doc.CreateTextNode(r.Value));
                            break;
                        case XmlNodeType.EndElement:
                            return element;
                    }
                }
                throw new EndOfStreamException("The stream ended inside an element.");
            }

            private void Handle(XmlElement element)
            {
                if (element.NamespaceURI == URI.Stream)
                {
                    if (element.LocalName == "features")
                        OnFeatures(element);
                    else if (element.LocalName == "error")
                        Fail(new IOException("Stream error from the server: " + element.OuterXml));
                    return;
                }

                if (element.NamespaceURI == URI.Sasl)
                {
                    if (element.LocalName == "success")
                    {
                        _saslDone = true;
                        OpenStream();
                    }
                    else if (element.LocalName == "failure")
                    {
                        Raise(() => _client.OnAuthError?.Invoke(_client, element));
                        bool ignored;
                        End(true, out ignored);
                    }
                    return;
                }

                var iq = element as IQ;
                if (iq != null)
                {
                    HandleIQ(iq);
                    return;
                }

                var message = element as Message;
                if (message != null)
                {
                    Raise(() => _client.MessageReceived?.Invoke(message));
                    return;
                }

                var presence = element as Presence;
                if (presence != null)
                    Raise(() => _client.PresenceReceived?.Invoke(presence));
            }

            private void HandleIQ(IQ iq)
            {
                IQType type = iq.Type;
                if (type == IQType.result || type == IQType.error)
                {
                    Action<IQ> callback;
                    if (iq.ID != null && _client._tracked.TryRemove(iq.ID, out callback))
                        Raise(() => callback(iq));
                    else
                        Raise(() => _client.OnIQ?.Invoke(_client, iq));
                    return;
                }

                string key = RequestKey(iq.GetAttribute("from"), iq.ID ?? string.Empty);
                _client._openRequests[key] = true;
                Raise(() => _client.OnIQ?.Invoke(_client, iq));

                bool ignored;
                if (_client._openRequests.TryRemove(key, out ignored) && !iq.Handled)
                {
                    IQ refusal = iq.GetResponse(iq.OwnerDocument);
                    refusal.Type = IQType.error;
                    XmlDocument doc = refusal.OwnerDocument;
                    XmlElement error = doc.CreateElement(string.Empty, "error", URI.Client);
                    error.SetAttribute("type", "cancel");
                    error.AppendChild(doc.CreateElement(string.Empty, "service-unavailable", URI.Stanzas));
                    refusal.AppendChild(error);
                    _client.Write(refusal);
                }
            }

            private void OnFeatures(XmlElement features)
            {
                if (!_saslDone)
                {
                    XmlElement tls = Child(features, "starttls", URI.StartTls);
                    if (tls != null && Child(tls, "required", URI.StartTls) != null)
                    {
                        Fail(new NotSupportedException("The server requires TLS, which this client does not support."));
                        return;
                    }

                    XmlElement mechanisms = Child(features, "mechanisms", URI.Sasl);
                    if (mechanisms == null)
                    {
                        Fail(new InvalidOperationException(_client.RequiresSASL
                            ? "The server offers no SASL authentication."
                            : "The server offers no authentication this client supports."));
                        return;
                    }

                    bool plain = false;
                    foreach (XmlNode n in mechanisms.ChildNodes)
                        plain |= n is XmlElement && n.LocalName == "mechanism" && n.InnerText.Trim() == "PLAIN";
                    if (!plain)
                    {
                        Fail(new InvalidOperationException("The server does not offer SASL PLAIN."));
                        return;
                    }
                    if (!_client.PlaintextAuth)
                    {
                        Fail(new InvalidOperationException("PLAIN over an unencrypted connection needs PlaintextAuth."));
                        return;
                    }

                    string credentials = Convert.ToBase64String(
                        Encoding.UTF8.GetBytes("\0" + _client.User + "\0" + _client.Password));
                    Send("<auth xmlns='" + URI.Sasl + "' mechanism='PLAIN'>" + credentials + "</auth>");
                    return;
                }

                if (Child(features, "bind", URI.Bind) == null)
                {
                    Fail(new InvalidOperationException("The server offers no resource binding."));
                    return;
                }

                bool sessionOffered = Child(features, "session", URI.Session) != null;
                IQ bind = new IQ(_client.Document) { Type = IQType.set };
                XmlElement query = bind.OwnerDocument.CreateElement(string.Empty, "bind", URI.Bind);
                if (!string.IsNullOrEmpty(_client.Resource))
                {
                    XmlElement resource = bind.OwnerDocument.CreateElement(string.Empty, "resource", URI.Bind);
                    resource.InnerText = _client.Resource;
                    query.AppendChild(resource);
                }
                bind.Query = query;
                _client.Track(bind, reply => OnBound(reply, sessionOffered));
            }

            private void OnBound(IQ reply, bool sessionOffered)
            {
                XmlElement jid = reply != null && reply.Type == IQType.result && reply.Query != null
                    ? Child(reply.Query, "jid", URI.Bind)
                    : null;
                if (jid == null)
                {
                    Fail(new InvalidOperationException("Resource binding failed: " + (reply == null ? "no answer" : reply.OuterXml)));
                    return;
                }
                BoundJid = JID.Parse(jid.InnerText.Trim());

                if (!sessionOffered)
                {
                    OnEstablished();
                    return;
                }

                IQ session = new IQ(_client.Document) { Type = IQType.set };
                session.Query = session.OwnerDocument.CreateElement(string.Empty, "session", URI.Session);
                _client.Track(session, answer =>
                {
                    if (answer != null && answer.Type == IQType.result)
                        OnEstablished();
                    else
                        Fail(new InvalidOperationException("Session start failed: " + (answer == null ? "no answer" : answer.OuterXml)));
                });
            }

            private void OnEstablished()
            {
                _authenticated = true;
                if (_client.KeepAlive > 0)
                {
                    int period = (int)(_client.KeepAlive * 1000);
                    _keepAlive = new Timer(state => Send(" "), null, period, period);
                }
                Raise(() => _client.OnAuthenticate?.Invoke(_client));
            }

            /// <summary>Ends the connection and raises the error (and OnDisconnect if established).</summary>
            private void Fail(Exception ex)
            {
                bool wasAuthenticated;
                if (!End(false, out wasAuthenticated))
                    return;
                Raise(() => _client.OnError?.Invoke(_client, ex));
                if (wasAuthenticated)
                {
                    Raise(() => _client.OnDisconnect?.Invoke(_client));
                    _client.ScheduleReconnect(this);
                }
            }

            private static XmlElement Child(XmlElement parent, string localName, string ns)
            {
                foreach (XmlNode n in parent.ChildNodes)
                {
                    var e = n as XmlElement;
                    if (e != null && e.LocalName == localName && e.NamespaceURI == ns)
                        return e;
                }
                return null;
            }
        }
    }
}
