// Stand-in replacing the jabber-net library, which is not served. Written from the calls this
// repository makes: only the members it uses.
using System.Collections.Generic;
using jabber.protocol.client;

namespace jabber.client
{
    /// <summary>
    /// Keeps the last available presence of every full JID seen on the Stream; an unavailable
    /// presence (or the end of the connection) drops it.
    /// </summary>
    public class PresenceManager
    {
        private readonly Dictionary<string, Presence> _current = new Dictionary<string, Presence>();
        private JabberClient _stream;

        public JabberClient Stream
        {
            get { return _stream; }
            set
            {
                if (_stream != null)
                {
                    _stream.PresenceReceived -= OnPresence;
                    _stream.StreamClosed -= OnClosed;
                }
                _stream = value;
                if (_stream != null)
                {
                    _stream.PresenceReceived += OnPresence;
                    _stream.StreamClosed += OnClosed;
                }
            }
        }

        internal Presence this[JID jid]
        {
            get
            {
                lock (_current)
                {
                    Presence p;
                    return jid != null && _current.TryGetValue(jid.ToString(), out p) ? p : null;
                }
            }
        }

        private void OnPresence(Presence pres)
        {
            JID from = pres.From;
            if (from == null)
                return;

            string type = pres.TypeText;
            lock (_current)
            {
                if (type.Length == 0)
                    _current[from.ToString()] = pres;
                else if (type == "unavailable" || type == "error")
                    _current.Remove(from.ToString());
            }
        }

        private void OnClosed()
        {
            lock (_current)
            {
                _current.Clear();
            }
        }
    }
}
