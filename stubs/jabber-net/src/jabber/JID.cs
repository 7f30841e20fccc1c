// Stand-in replacing the jabber-net library, which is not served. Written from the calls this
// repository makes: only the members it uses.
using System;

namespace jabber
{
    /// <summary>
    /// An XMPP address: user@server/resource. User and server are compared case-insensitively
    /// (they are kept in lower case), the resource as given.
    /// </summary>
    public class JID
    {
        private readonly string _user;
        private readonly string _server;
        private readonly string _resource;

        public JID(string user, string server, string resource)
        {
            if (string.IsNullOrEmpty(server))
                throw new JIDFormatException("A JID needs a server part.");

            _user = string.IsNullOrEmpty(user) ? null : user.ToLowerInvariant();
            _server = server.ToLowerInvariant();
            _resource = string.IsNullOrEmpty(resource) ? null : resource;
        }

        /// <summary>Parses "user@server/resource"; null or empty text gives null.</summary>
        internal static JID Parse(string text)
        {
            if (string.IsNullOrEmpty(text))
                return null;

            string bare = text;
            string resource = null;
            int slash = text.IndexOf('/');
            if (slash >= 0)
            {
                bare = text.Substring(0, slash);
                resource = text.Substring(slash + 1);
            }

            string user = null;
            string server = bare;
            int at = bare.IndexOf('@');
            if (at >= 0)
            {
                user = bare.Substring(0, at);
                server = bare.Substring(at + 1);
                if (user.Length == 0)
                    throw new JIDFormatException("Empty user part in JID: " + text);
            }

            return new JID(user, server, resource);
        }

        internal string User { get { return _user; } }

        internal string Server { get { return _server; } }

        internal string Resource { get { return _resource; } }

        /// <summary>user@server without the resource.</summary>
        internal JID Bare
        {
            get { return _resource == null ? this : new JID(_user, _server, null); }
        }

        public override string ToString()
        {
            string s = _user == null ? _server : _user + "@" + _server;
            return _resource == null ? s : s + "/" + _resource;
        }

        public override bool Equals(object obj)
        {
            var other = obj as JID;
            return other != null && string.Equals(ToString(), other.ToString(), StringComparison.Ordinal);
        }

        public override int GetHashCode()
        {
            return ToString().GetHashCode();
        }

        public static implicit operator string(JID jid)
        {
            return jid == null ? null : jid.ToString();
        }
    }

    public class JIDFormatException : Exception
    {
        public JIDFormatException(string message) : base(message)
        {
        }
    }
}
