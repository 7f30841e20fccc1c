// Stand-in replacing the jabber-net library, which is not served. Written from the calls this
// repository makes: only the members it uses.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using jabber.client;
using jabber.protocol;
using jabber.protocol.client;
using jabber.protocol.iq;
using jabber.protocol.x;

namespace jabber.connection
{
    public delegate void DiscoNodeHandler(DiscoManager sender, DiscoNode node, object state);

    /// <summary>
    /// Service discovery (XEP-0030) client: keeps one DiscoNode per JID (and node name) and fills
    /// it from disco#info / disco#items queries sent over the Stream.
    /// </summary>
    public class DiscoManager
    {
        private readonly ConcurrentDictionary<string, DiscoNode> _nodes = new ConcurrentDictionary<string, DiscoNode>();

        public JabberClient Stream { get; set; }

        /// <summary>The node of that JID (no node name), created empty on first use.</summary>
        public DiscoNode GetNode(JID jid)
        {
            return GetNode(jid, null);
        }

        internal DiscoNode GetNode(JID jid, string node)
        {
            if (jid == null)
                throw new ArgumentNullException("jid");
            string key = jid + "\u0001" + (node ?? string.Empty);
            return _nodes.GetOrAdd(key, k => new DiscoNode(jid, node));
        }

        /// <summary>
        /// Asks the node's JID for its identities, features and extension forms, stores them in the
        /// node and calls back (also when the answer is an error; the node then keeps what it had).
        /// </summary>
        public void BeginGetFeatures(DiscoNode node, DiscoNodeHandler handler, object state)
        {
            JabberClient stream = Stream;
            if (node == null)
                throw new ArgumentNullException("node");
            if (stream == null)
                throw new InvalidOperationException("DiscoManager has no Stream.");

            IQ iq = new IQ(stream.Document);
            iq.To = node.JID;
            var query = new DiscoInfo(iq.OwnerDocument) { Node = node.Node };
            iq.Query = query;

            stream.Track(iq, reply =>
            {
                var info = reply == null || reply.Type != IQType.result ? null : reply.Query as DiscoInfo;
                if (info != null)
                    node.SetInfo(info.ReadIdentities(), info.ReadFeatures(), info.ReadExtensions());
                if (handler != null)
                    handler(this, node, state);
            });
        }

        /// <summary>
        /// Asks the node's JID for its items, stores them as the node's children and calls back.
        /// </summary>
        public void BeginGetItems(DiscoNode node, DiscoNodeHandler handler, object state)
        {
            JabberClient stream = Stream;
            if (node == null)
                throw new ArgumentNullException("node");
            if (stream == null)
                throw new InvalidOperationException("DiscoManager has no Stream.");

            IQ iq = new IQ(stream.Document);
            iq.To = node.JID;
            XmlElement query = iq.OwnerDocument.CreateElement(string.Empty, "query", URI.DiscoItems);
            if (node.Node != null)
                query.SetAttribute("node", node.Node);
            iq.Query = query;

            stream.Track(iq, reply =>
            {
                if (reply != null && reply.Type == IQType.result && reply.Query != null)
                {
                    var children = new List<DiscoNode>();
                    foreach (XmlNode n in reply.Query.ChildNodes)
                    {
                        var item = n as XmlElement;
                        if (item == null || item.LocalName != "item" || item.NamespaceURI != URI.DiscoItems)
                            continue;
                        JID jid = JID.Parse(item.GetAttribute("jid"));
                        if (jid == null)
                            continue;
                        DiscoNode child = GetNode(jid, item.HasAttribute("node") ? item.GetAttribute("node") : null);
                        if (item.HasAttribute("name"))
                            child.Name = item.GetAttribute("name");
                        children.Add(child);
                    }
                    node.SetChildren(children);
                }
                if (handler != null)
                    handler(this, node, state);
            });
        }

        /// <summary>
        /// Looks through the items of the server for the first one that has the feature and calls
        /// back with it; with null when none has it.
        /// </summary>
        public void BeginFindServiceWithFeature(string feature, DiscoNodeHandler handler, object state)
        {
            JabberClient stream = Stream;
            if (stream == null)
                throw new InvalidOperationException("DiscoManager has no Stream.");

            DiscoNode server = GetNode(new JID(null, stream.Server, null));
            BeginGetItems(server, (sender, root, st) =>
            {
                var candidates = new Queue<DiscoNode>(new[] { root }.Concat(root.Children));
                CheckNext(candidates, feature, handler, state);
            }, state);
        }

        private void CheckNext(Queue<DiscoNode> candidates, string feature, DiscoNodeHandler handler, object state)
        {
            if (candidates.Count == 0)
            {
                if (handler != null)
                    handler(this, null, state);
                return;
            }

            DiscoNode candidate = candidates.Dequeue();
            BeginGetFeatures(candidate, (sender, node, st) =>
            {
                if (node.HasFeature(feature))
                {
                    if (handler != null)
                        handler(this, node, state);
                }
                else
                {
                    CheckNext(candidates, feature, handler, state);
                }
            }, state);
        }
    }

    /// <summary>
    /// What is known of one disco entity: identities, features, extension forms and items. The
    /// node of this client itself is filled locally (AddIdentity/AddFeature).
    /// </summary>
    public class DiscoNode
    {
        private readonly object _lock = new object();
        private readonly List<Ident> _identities = new List<Ident>();
        private readonly List<string> _features = new List<string>();
        private readonly List<Data> _extensions = new List<Data>();
        private readonly List<DiscoNode> _children = new List<DiscoNode>();
        private bool _answered;

        internal DiscoNode(JID jid, string node)
        {
            JID = jid;
            Node = node;
        }

        public JID JID { get; private set; }

        public string Node { get; set; }

        public string Name { get; internal set; }

        public IEnumerable<DiscoNode> Children
        {
            get { lock (_lock) return _children.ToArray(); }
        }

        /// <summary>
        /// The features; null while none is known (none added and no disco#info answer yet). After
        /// an answer it is the answer's list, even when empty.
        /// </summary>
        public IEnumerable<string> Features
        {
            get { lock (_lock) return _features.Count == 0 && !_answered ? null : _features.ToArray(); }
        }

        public string[] FeatureNames
        {
            get { lock (_lock) return _features.ToArray(); }
        }

        /// <summary>The identities; null while none is known.</summary>
        public Ident[] Identity
        {
            get { lock (_lock) return _identities.Count == 0 ? null : _identities.ToArray(); }
        }

        public Ident[] GetIdentities()
        {
            lock (_lock) return _identities.ToArray();
        }

        /// <summary>The extension forms of the last disco#info answer; null when there were none.</summary>
        public Data[] Extensions
        {
            get { lock (_lock) return _extensions.Count == 0 ? null : _extensions.ToArray(); }
        }

        public bool HasFeature(string feature)
        {
            lock (_lock) return _features.Contains(feature);
        }

        public void AddFeature(string feature)
        {
            lock (_lock)
            {
                if (!_features.Contains(feature))
                    _features.Add(feature);
            }
        }

        public void AddIdentity(Ident identity)
        {
            lock (_lock)
            {
                if (!_identities.Any(i => i.Key == identity.Key))
                    _identities.Add(identity);
            }
        }

        internal void SetInfo(IEnumerable<Ident> identities, IEnumerable<string> features, IEnumerable<Data> extensions)
        {
            lock (_lock)
            {
                _identities.Clear();
                _features.Clear();
                _extensions.Clear();
                foreach (Ident i in identities)
                    AddIdentity(i);
                foreach (string f in features)
                    AddFeature(f);
                _extensions.AddRange(extensions);
                _answered = true;
            }
        }

        internal void SetChildren(IEnumerable<DiscoNode> children)
        {
            lock (_lock)
            {
                _children.Clear();
                _children.AddRange(children);
            }
        }
    }

    /// <summary>
    /// A disco identity. Ordered by Key (category/type/lang/name), the order XEP-0115 sorts by.
    /// </summary>
    public class Ident : IComparable
    {
        public Ident(string category, string type, string lang, string name)
        {
            Category = category ?? string.Empty;
            Type = type ?? string.Empty;
            Lang = lang ?? string.Empty;
            Name = name ?? string.Empty;
        }

        public string Category { get; private set; }

        public string Type { get; private set; }

        public string Lang { get; private set; }

        public string Name { get; private set; }

        public string Key
        {
            get { return Category + "/" + Type + "/" + Lang + "/" + Name; }
        }

        public int CompareTo(object obj)
        {
            var other = obj as Ident;
            return other == null ? 1 : string.CompareOrdinal(Key, other.Key);
        }
    }
}
