/*
 * Connects one process to an XMPP server through a jabber-net client and joins a multi-user chat
 * room. It then routes IQ queries and messages to whichever room participant advertises an
 * "#authority" feature for their namespace. Connect runs Init, which builds the client and
 * presence, disco and conference managers that share it as their stream. Authentication then
 * starts a chain of handlers: ClientOnAuthenticate finds the MUC service, OnMuc lists its rooms,
 * OnRooms joins one, and ConferenceOnJoinRoom raises Configured and then Connected. SendQuery
 * stores the callbacks of each outgoing IQ under its ID until ClientOnIQRequest sees the matching
 * result or error. An XMPP error starts a one-minute timer that reports failure unless OnConnected
 * disposes it first.
 */
using bedrock.collections;
using bedrock.util;
using jabber;
using jabber.client;
using jabber.connection;
using jabber.protocol;
using jabber.protocol.client;
using jabber.protocol.iq;
using jabber.protocol.x;
using log4net;
using MellaLor.Utilities.Configuration;
using MellaLor.Utilities.Logger;
using MellaLor.Utilities.ElvoLix;
using MellaLor.Utilities.Services;
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Linq;
using System.Net.Sockets;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Xml;
using Process = System.Diagnostics.Process;
using Thread = System.Threading.Thread;
using Timer = System.Threading.Timer;

namespace MellaLor.Utilities.Jabber
{
	public class ElvoLixChannel
	{
		public delegate void QueryResponseHandler(Element response);

		public delegate void ConnectedHandler(ElvoLixChannel client);

		public delegate void ErrorHandler(ElvoLixChannel client, Exception ex);

		public delegate void ConfiguredHandler(ElvoLixChannel client);

		public delegate void MessagingHandler(Message message);

		public delegate void IQRequestHandler(ElvoLixChannel channel, IQ iq);

		public delegate void DisconnectedHandler();

		public delegate void AuthorityIdentityhandler(string nameSpace);

		/// <summary>
		/// Holds the success and error handlers of one pending IQ; a null handler becomes an empty
		/// delegate, so ClientOnQueryResult and ClientOnQueryError can call either one without a
		/// null check.
		/// </summary>
		internal class QueryCallbackPair
		{
			private readonly QueryResponseHandler _callback;

			private readonly QueryResponseHandler _errorback;

			internal QueryCallbackPair(QueryResponseHandler callback, QueryResponseHandler errorback)
			{
				_callback = callback ?? delegate
					{
					};
				_errorback = errorback ?? delegate
					{
					};
			}

			public QueryResponseHandler Callback
			{
				get
				{
					return _callback;
				}
			}

			public QueryResponseHandler Errorback
			{
				get
				{
					return _errorback;
				}
			}
		}

		/// <summary>
		/// CalculateVer appends this after every identity key, feature, form type, field name and
		/// value, so identity key K and features "x", "y" build the string "K&lt;x&lt;y&lt;".
		/// </summary>
		private const string _sep = "<";

		public const string DefaultHash = "sha-1";

		/// <summary>
		/// One-shot failure timer started by StartTimer after an XMPP error; it is disposed either
		/// by OnConnected when the room is joined or by its own callback after the failure is
		/// reported.
		/// </summary>
		private Timer _connectionTimer;

		private JabberClient _client;

		private PresenceManager _presence;

		private DiscoManager _disco;

		private ConferenceManager _conference;

		/// <summary>
		/// Disco node for this client's own JID, set only in ConferenceOnJoinRoom; Node, Ver,
		/// AddFeature, FillInInfo and ChannelOnConfigured dereference it, so they need the room to
		/// be joined first.
		/// </summary>
		private DiscoNode _thisNode;

		/// <summary>
		/// Pending queries keyed by IQ ID; SendQuery adds an entry and the first result or error
		/// with that ID removes it. The concurrent dictionary lets different threads send and
		/// complete queries without a lock.
		/// </summary>
		private readonly ConcurrentDictionary<string, QueryCallbackPair> _iqCallbacks = new ConcurrentDictionary<string, QueryCallbackPair>();

		/// <summary>
		/// Remembered by Connect and read later by OnRooms, which runs only after authentication
		/// and service discovery have finished.
		/// </summary>
		private string _channelName;

		/// <summary>
		/// Decides in OnRooms whether this channel joins (and so creates) the room or disconnects.
		/// </summary>
		private bool _canOwn;

		private Room _room;

		private readonly string _user;

		private readonly string _pwd;

		/// <summary>
		/// Has the form "resource:sessionId" and also serves as the room nickname; a nickname
		/// conflict replaces the first part with a random four-character string.
		/// </summary>
		private string _resource;

		/// <summary>
		/// True between Init and UnInit; Connect calls Init only while this is false, so a
		/// connection torn down by UnInit is rebuilt on the next Connect.
		/// </summary>
		private bool _init;

		/// <summary>
		/// Cache for Ver; UnInit does not clear it, so a value computed once stays through
		/// reconnects.
		/// </summary>
		private string _ver;

		private readonly string _hash;

		private readonly ILog _logger;

		private readonly Process _process = Process.GetCurrentProcess();

		private readonly string _packetIDPrefix;

		/// <summary>
		/// Counter behind GenerateJabberPacketID; with prefix "q" the IDs are "q1", "q2" and so on.
		/// </summary>
		private int _jabberPacketId;

		public event ConnectedHandler Connected;

		public event ErrorHandler ErrorRaised;

		public event ConfiguredHandler Configured;

		public event MessagingHandler Messaging;

		public event IQRequestHandler IQReceived;

		public event DisconnectedHandler Disconnected;

		public event AuthorityIdentityhandler AuthorityFound;

		public event AuthorityIdentityhandler AuthorityLost;

		/// <summary>
		/// Disposes the pending failure timer first, so a recovered connection is not later
		/// reported as failed. It then raises Connected and records the Connected state with the
		/// current time. Exceptions are logged, not rethrown, like the other raise helpers.
		/// </summary>
		protected void OnConnected(ElvoLixChannel client)
		{
			try
			{
				if (client._connectionTimer != null)
				{
					client._connectionTimer.Dispose();
					client._connectionTimer = null;
				}

				// Copying the event into a local before the null check keeps a concurrent
				// unsubscribe between the check and the call from invoking null; every raise
				// helper below does the same.
				var handler = Connected;
				if (handler != null)
				{
					handler(client);
				}

				var db = new Data.GlobalDb();
				db.CommunicationStates.Insert(Data.CommunicationState.JabberConnectionStatus.Connected,DateTime.Now);
			}
			catch (Exception ex)
			{
				Context.Current.Logger.Error("OnConnected Exception.", ex);
			}
		}

		private void OnErrorRaised(ElvoLixChannel client, Exception exemption)
		{
			try
			{
				var handler = ErrorRaised;
				if (handler != null)
				{
					handler(client, exemption);
				}
			}
			catch (Exception ex)
			{
				Context.Current.Logger.Error("OnErrorRaised Exception.", ex);
			}
		}

		private void OnAuthorityFound(string feature)
		{
			try
			{
				var handler = AuthorityFound;
				if (handler != null)
				{
					handler(feature);
				}
			}
			catch (Exception ex)
			{
				Context.Current.Logger.Error("OnAuthorityFound Exception.", ex);
			}
		}

		private void OnConfigured(ElvoLixChannel channel)
		{
			try
			{
				var handler = Configured;
				if (handler != null)
				{
					handler(channel);
				}
			}
			catch (Exception ex)
			{
				Context.Current.Logger.Error("OnConfigured Exception.", ex);
			}
		}

		private void OnMessageEvent(Message message)
		{
			try
			{
				var handler = Messaging;
				if (handler != null)
				{
					handler(message);
				}
			}
			catch (Exception ex)
			{
				Context.Current.Logger.Error("OnMessageEvent Exception.", ex);
			}
		}

		private void OnIQReceived(ElvoLixChannel channel, IQ iq)
		{
			try
			{
				var handler = IQReceived;
				if (handler != null)
				{
					handler(channel, iq);
				}
			}
			catch (Exception ex)
			{
				Context.Current.Logger.Error("OnIQReceived Exception.", ex);
			}
		}

		/// <summary>
		/// Nothing connects here; Connect or StartConnectingToChannel must be called afterwards.
		/// The user and password are decrypted only when non-empty and otherwise stay null.
		/// </summary>
		public ElvoLixChannel(string user, string pwd, string prefix, string resource)
		{
			_packetIDPrefix = prefix;

			if (!string.IsNullOrEmpty(user))
			{
				_user = ConfigurationSource.Decrypt(user,"");
			}

			if (!string.IsNullOrEmpty(pwd))
			{
				_pwd = ConfigurationSource.Decrypt(pwd,"");
			}

			_resource = string.Format("{0}:{1}", resource, _process.SessionId);

			// These are the first subscribers, so multicast order runs them before any handlers
			// that callers attach later.
			Configured += ChannelOnConfigured;
			Connected += ChannelOnConnected;

			_logger = LogManager.GetLogger("JabberPackets");
			Context.Current.Logger.InfoFormat("Create Channel for {0}/{1} <{2}>.", _user, _resource, _packetIDPrefix);
		}

		/// <summary>
		/// Tears down everything Init and the join built, so the next Connect starts fresh. Room
		/// leave failures are ignored, and the room is always cleared, which makes IsConnected
		/// false. It is called on disconnect, from Disconnect and on a nickname conflict.
		/// </summary>
		private void UnInit()
		{
			Context.Current.Logger.InfoFormat("Try to UnInit Channel for {0}.",_user);

			// Must run before _conference is nulled, because SetConferenceEventHandlers returns
			// early when there is no manager.
			SetConferenceEventHandlers(false);
			_conference = null;

			if (_client != null)
			{
				try
				{
					// Detaching handlers before Close means any disconnect event raised while
					// closing no longer reaches ClientOnDisconnect, which would call UnInit again.
					SetClientEventHandlers(false);
					Context.Current.Logger.InfoFormat("Try to close Jabber client: {0}",_user);
					_client.Close();
					_client = null;

					Context.Current.Logger.InfoFormat("Jabber client {0} is closed.",_user);
				}
				catch (Exception ex)
				{
					Context.Current.Logger.Error("Close client Error.", ex);
				}
			}

			_disco = null;
			_presence = null;

			try
			{
				if (_room != null)
				{
					_room.Leave("");
				}
			}
			catch
			{
			}
			finally
			{
				_room = null;
			}

			_thisNode = null;
			_init = false;

			Context.Current.Logger.InfoFormat("Channel UnInit for {0} Done.",_user);
		}

		/// <summary>
		/// Creates new presence, disco and conference managers on every call, but creates the
		/// client only when none exists. The client uses SASL with plaintext authentication, three
		/// automatic reconnects and the C2S port from the registry.
		/// </summary>
		private void Init()
		{
			Context.Current.Logger.InfoFormat("Try to Init Channel for {0}.",_user);

			int port = Registry.JabberPorts.C2SPort();

			_presence = new PresenceManager();
			_disco = new DiscoManager();
			_conference = new ConferenceManager();
			_thisNode = null;

			if (_client == null)
			{
				_client = new JabberClient
				          	{
				          		User = _user,
				          		Password = _pwd,
				          		Resource = _resource,
				          		NetworkHost = "127.0.0.1",
								Server = "localhost",
				          		AutoStartTLS = false,
				          		RequiresSASL = true,
				          		PlaintextAuth = true,
				          		AutoReconnect = 3,
				          		Port = port,
								KeepAlive = -1,
								Connection = ConnectionType.Socket

				          	};

				SetClientEventHandlers(true);
			}

			SetConferenceEventHandlers(true);

			// The chained assignment gives all three managers the same client as their stream, so
			// disco lookups and room events use one connection; handlers are attached before this
			// line.
			_conference.Stream = _presence.Stream = _disco.Stream = _client;

			_init = true;

			Context.Current.Logger.InfoFormat("Channel Init for {0} Done.",_user);
		}

		/// <summary>
		/// A presence without an error child is ignored and codes other than 409 are only logged.
		/// On 409 the nickname is already taken, so the channel tears down and reconnects as owner
		/// under a new random resource.
		/// </summary>
		private void ConferenceOnOnPresenceError(Room room, Presence pres)
		{
			Error error = pres["error"] as Error;
			if (error == null) return;

			if (error.Code == 409)
			{
				_logger.ErrorFormat("Error Joining Room. {0} JID already exists.", room.RoomAndNick);
				UnInit();

				// attempt to reconnect with a new resource
				_resource = string.Format("{0}:{1}", RandomStringGenerator.Generate(4), _process.SessionId);
				Connect(_channelName, true);
			}
			else
			{
				_logger.ErrorFormat("Presence Error Received. Code: {0}.", error.Code);
			}
		}

		/// <summary>
		/// Runs on Configured, which ConferenceOnJoinRoom raises right after setting _thisNode, so
		/// the node exists here. It adds a client/bot identity named after the resource.
		/// </summary>
		private void ChannelOnConfigured(ElvoLixChannel client)
		{
			try
			{
				_thisNode.AddIdentity(new Ident("client", "bot", "en", _resource));
			}
			catch (Exception ex)
			{
				Context.Current.Logger.Error("OnFeatureConfigure Exception.", ex);
			}
		}

		/// <summary>
		/// Runs each time the client starts a stream, so ElvoLixFactory is registered again after
		/// every reconnect.
		/// </summary>
		private void ClientOnStreamInit(object sender, ElementStream stream)
		{
			try
			{
				stream.AddFactory(new ElvoLixFactory());
			}
			catch (Exception ex)
			{
				Context.Current.Logger.Error("ClientOnStreamInit Exception.", ex);
			}
		}

		/// <summary>
		/// Logs every raw outgoing XML text at debug level to the packet logger, tagged with the
		/// JID ("Unknown" before one exists) and the process id.
		/// </summary>
		private void ClientOnWriteText(object sender, string txt)
		{
			try
			{
				string jid = ((_client != null) && (_client.JID != null)) ?  _client.JID.ToString() : "Unknown";
				_logger.DebugFormat("JID: {0}, PID: {1}, SEND: {2}", jid, _process.Id, txt);
			}
			catch (Exception ex)
			{
				Context.Current.Logger.Error("ClientOnWriteText Exception.", ex);
			}
		}

		/// <summary>
		/// Mirror of ClientOnWriteText for incoming text.
		/// </summary>
		private void ClientOnReadText(object sender, string txt)
		{
			try
			{
				string jid = ((_client != null) && (_client.JID != null)) ? _client.JID.ToString() : "Unknown";
				_logger.DebugFormat("JID: {0}, PID: {1}, RECV: {2}", jid, _process.Id, txt);
			}
			catch (Exception ex)
			{
				Context.Current.Logger.Error("ClientOnReadText Exception.", ex);
			}
		}

		/// <summary>
		/// Clears all state before raising Disconnected, so subscribers already see IsConnected as
		/// false.
		/// </summary>
		private void ClientOnDisconnect(object sender)
		{
			try
			{
				UnInit();
				var handler = Disconnected;
				if (handler != null)
				{
					handler();
				}
			}
			catch (Exception ex)
			{
				Context.Current.Logger.Error("ClientOnDisconnect Exception.", ex);
			}
		}

		/// <summary>
		/// First step of the join chain: it looks up the MUC service, and OnMuc continues with the
		/// node that is found.
		/// </summary>
		private void ClientOnAuthenticate(object sender)
		{
			try
			{
				_disco.BeginFindServiceWithFeature("http://jabber.org/protocol/muc", OnMuc, this);
			}
			catch (Exception ex)
			{
				Context.Current.Logger.Error("ClientOnAuthenticate Exception.", ex);
			}
		}

		/// <summary>
		/// Reports an authentication failure through ErrorRaised, with the server's reply text as
		/// the exception message.
		/// </summary>
		private void ClientOnAuthenticateError(object sender, XmlElement rp)
		{
			try
			{
				OnErrorRaised(this, new Exception(rp.ToString()));
			}
			catch (Exception ex)
			{
				Context.Current.Logger.Error("ClientOnAuthenticateError Exception.", ex);
			}
		}

		/// <summary>
		/// TryRemove makes each callback run at most once; a result whose ID was never registered,
		/// or was already completed, is dropped silently. The LoggableTimer times the callback.
		/// </summary>
		public void ClientOnQueryResult(IQ iq)
		{
			using (var stopWatch = new LoggableTimer(Context.Current.Logger))
			{
				QueryCallbackPair pair;
				if (_iqCallbacks.TryRemove(iq.ID, out pair))
				{
					pair.Callback(iq);
				}
			}
		}

		private void ClientOnQueryError(IQ iq)
		{
			QueryCallbackPair pair;
			if (_iqCallbacks.TryRemove(iq.ID, out pair))
			{
				pair.Errorback(iq);
			}
		}

		/// <summary>
		/// Results and errors go only to pending callbacks and never reach IQReceived. Caps
		/// disco#info requests get an automatic reply and are then still raised to IQReceived,
		/// along with all other requests.
		/// </summary>
		private void ClientOnIQRequest(object sender, IQ iq)
		{
			try
			{
				if (iq.Type == IQType.result)
				{
					ClientOnQueryResult(iq);
					return;
				}
				else if (iq.Type == IQType.error)
				{
					ClientOnQueryError(iq);
					return;
				}
				else if (IsCaps(iq))
				{
					var query = iq.Query as DiscoInfo;
					if (query == null) return;

					// Builds a reply to the request and fills the reply's own disco info query,
					// leaving the incoming query unchanged.
					IQ response = iq.GetResponse(iq.OwnerDocument);
					query = (DiscoInfo)response.Query;
					FillInInfo(query);
					RespondToQuery(response);
				}

				OnIQReceived(this, iq);
			}
			catch (Exception ex)
			{
				Context.Current.Logger.Error("ClientOnIQRequest Exception.", ex);
			}
		}

		/// <summary>
		/// Messages this client sent to the room are ignored.
		/// </summary>
		private void ConferenceOnSelfMessage(object sender, Message msg)
		{

		}

		/// <summary>
		/// Room messages and private messages both go to the one Messaging event.
		/// </summary>
		private void ConferenceOnRoomMessage(object sender, Message msg)
		{
			try
			{
				OnMessageEvent(msg);
			}
			catch (Exception ex)
			{
				Context.Current.Logger.Error("ConferenceOnRoomMessage Exception.", ex);
			}
		}

		private void ConferenceOnPrivateMessage(object sender, Message msg)
		{
			try
			{
				OnMessageEvent(msg);
			}
			catch (Exception ex)
			{
				Context.Current.Logger.Error("ConferenceOnPrivateMessage Exception.", ex);
			}
		}

		/// <summary>
		/// Uses the participant's disco node that is already known, without a new request, and
		/// raises AuthorityLost once for each authority namespace it advertised. It does nothing
		/// when no node is known.
		/// </summary>
		private void ConferenceOnParticipantLeaveRoom(Room room, RoomParticipant participant)
		{
			try
			{
				if (_disco == null || participant == null) return;
				DiscoNode discoNode = _disco.GetNode(participant.NickJID);
				if (discoNode == null) return;

				foreach (string feature in discoNode.Features)
				{
					if (ElvoLixFeatures.Authorities.Contains(feature))
					{
						var handler = AuthorityLost;
						if (handler != null)
						{
							handler(feature);
						}
					}
				}
			}
			catch (Exception ex)
			{
				Context.Current.Logger.Error("ConferenceOnParticipantLeaveRoom Exception.", ex);
			}
		}

		/// <summary>
		/// Features arrive asynchronously; the callback raises AuthorityFound once for each
		/// authority namespace the new participant advertises.
		/// </summary>
		private void ConferenceOnParticipantJoinRoom(Room room, RoomParticipant participant)
		{
			DiscoNodeHandler handler = null;
			try
			{
				DiscoNode node = _disco.GetNode(participant.NickJID);
				if (handler == null)
				{
					handler = delegate (DiscoManager sender, DiscoNode node1, object state)
					          	{
					          		try
					          		{
					          			foreach (var feature in node1.Features)
					          			{
					          				if (ElvoLixFeatures.Authorities.Contains(feature))
					          				{
					          					OnAuthorityFound(feature);
					          				}
					          			}
					          		}
					          		catch (Exception ex)
					          		{
					          			Context.Current.Logger.Error(ex);
					          		}
					          	};
				}

				_disco.BeginGetFeatures(node, handler, this);
			}
			catch (Exception ex)
			{
				Context.Current.Logger.Error("ConferenceOnParticipantJoinRoom Exception.", ex);
			}
		}

		/// <summary>
		/// Storing the room lets IsConnected become true. Configured must come before Connected
		/// because its handler fills the own disco node that was just fetched, while Connected
		/// disposes the failure timer and records the state.
		/// </summary>
		private void ConferenceOnJoinRoom(Room room)
		{
			try
			{
				_room = room;
				_logger.DebugFormat("In ConferenceOnJoinRoom: Room JID:{1}  My JID: {0}", _client.JID, room.RoomAndNick);

				_thisNode = _disco.GetNode(_client.JID); //get this node.
				OnConfigured(this);
				OnConnected(this);
			}
			catch (Exception ex)
			{
				Context.Current.Logger.Error("ConferenceOnJoinRoom Exception.", ex);
			}
		}

		/// <summary>
		/// Builds an entity-caps verification string from the sorted identity keys, the sorted
		/// features and the extension forms sorted by form type, each item followed by "&lt;". It
		/// encodes the string as UTF-8, hashes it and returns Base64, or returns null when no hash
		/// name is held. Within a form, fields are gathered in a Tree keyed by name, so a later
		/// field with the same name replaces an earlier one.
		/// </summary>
		private string CalculateVer(DiscoNode n)
		{
			if (_hash == null)
				return null;

			StringBuilder s = new StringBuilder();
			Ident[] ids = n.GetIdentities();
			Array.Sort(ids);

			foreach (Ident i in ids)
			{
				s.Append(i.Key);
				s.Append(_sep);
			}

			string[] features = n.FeatureNames;
			Array.Sort(features);

			foreach (string f in features)
			{
				s.Append(f);
				s.Append(_sep);
			}

			jabber.protocol.x.Data[] extensions = n.Extensions;

			if (extensions != null)
			{
				Array.Sort(extensions, new FormTypeComparer());

				foreach (jabber.protocol.x.Data x in extensions)
				{
					s.Append(x.FormType);
					s.Append(_sep);

					Tree fields = new Tree();

					foreach (Field f in x.GetFields())
						fields[f.Var] = f;

					foreach (DictionaryEntry de in fields)
					{
						Field f = (Field)de.Value;

						// per JEP 232
						if (f.Var == "FORM_TYPE")
							continue;

						s.Append(f.Var);
						s.Append(_sep);

						string[] vals = f.Vals;
						Array.Sort(vals);

						foreach (string v in vals)
						{
							s.Append(v);
							s.Append(_sep);
						}
					}
				}
			}

			byte[] bin = Encoding.UTF8.GetBytes(s.ToString());

			using (HashAlgorithm h = GetHasher(_hash))
			{
				byte[] hbin = h.ComputeHash(bin, 0, bin.Length);
				h.Clear();
				return Convert.ToBase64String(hbin);
			}
		}
		/// <summary>
		/// Maps a hash name to a new algorithm instance; null gives null, and any unlisted name
		/// throws ArgumentException.
		/// </summary>
		private static HashAlgorithm GetHasher(string name)
		{
			if (name == null)
				return null;

			switch (name)
			{
				case "sha-1":
					return SHA1.Create();
				case "sha-256":
					return SHA256.Create();
				case "sha-512":
					return SHA512.Create();
				case "sha-384":
					return SHA384.Create();
				case "md5":
					return MD5.Create();
				default:
					throw new ArgumentException("Invalid hash method: " + name, "Hash");
			}
		}

		/// <summary>
		/// Computed from _thisNode on first read; a null result is not cached, so later reads
		/// compute it again.
		/// </summary>
		public string Ver
		{
			get
			{
				return _ver ?? (_ver = CalculateVer(_thisNode));
			}
		}

		public string Node
		{
			get
			{
				return _thisNode.Node;
			}

			set
			{
				_thisNode.Node = value;
			}
		}

		/// <summary>
		/// Joins Node and Ver with "#"; for example, Node "n" and Ver "abc=" give "n#abc=". Replies
		/// use it as their node, and IsCaps uses it to recognise caps queries.
		/// </summary>
		public string NodeVer
		{
			get
			{
				return Node + "#" + Ver;
			}
		}

		/// <summary>
		/// Copies the own identities and features into a disco info reply and logs the features
		/// joined with commas; with no features, the reply carries identities only.
		/// </summary>
		private void FillInInfo(DiscoInfo info)
		{
			_logger.InfoFormat("Channel: DiscoInfo Response: {0}", 
				_thisNode.Features != null
					? _thisNode.Features.Aggregate((ag, item) => string.Format("{0}, {1}", ag, item))
					: "No Features");

			info.Node = NodeVer;

			foreach (Ident i in _thisNode.Identity == null
			                    	? new Ident[0] :
			                    	_thisNode.GetIdentities())
			{
				info.AddIdentity(i.Category, i.Type, i.Name, i.Lang);
			}

			if (_thisNode.Features == null) return;

			foreach (string f in _thisNode.Features)
			{
				info.AddFeature(f);
			}
		}

		/// <summary>
		/// True only for a get whose disco#info query has no node or the node equal to NodeVer; a
		/// query for node "n#other" returns false and gets no automatic reply.
		/// </summary>
		public bool IsCaps(IQ iq)
		{
			if (iq.Type != IQType.get)
				return false;

			DiscoInfo di = iq.Query as DiscoInfo;

			if (di == null)
				return false;

			string cn = di.Node;

			if (cn == null)
				return true;

			if (cn == NodeVer)
				return true;

			return false;
		}

		/// <summary>
		/// Needs a client, an authenticated session and a joined room; _room is set only in
		/// ConferenceOnJoinRoom and cleared in UnInit.
		/// </summary>
		public bool IsConnected
		{

			get
			{
				return _client != null &&
					   _client.IsAuthenticated &&
					   _room != null;

			}
		}

		/// <summary>
		/// Set by MakeChannelConnection and cleared when Connected is raised or an XMPP error
		/// arrives.
		/// </summary>
		public bool IsConnecting { get; private set; }

		/// <summary>
		/// Needs a joined room, since _thisNode is set only then.
		/// </summary>
		public void AddFeature(string feature)
		{
			_thisNode.AddFeature(feature);
		}

		/// <summary>
		/// Only starts the socket connection; the rest of the join continues through event handlers
		/// after this returns. Failures are logged, not rethrown, so callers learn the outcome from
		/// Connected or ErrorRaised.
		/// </summary>
		public void Connect(string channelName, bool owner = false)
		{
			try
			{
				if (!_init)
				{
					Init();
				}

				_channelName = channelName;
				_canOwn = owner;

				Context.Current.Logger.InfoFormat("Try to connect {0} to the XMPP server.",_user);
				_client.Connect();
				Context.Current.Logger.InfoFormat("Connection for {0} is performed.",_user);
			}
			catch (Exception ex)
			{
				Context.Current.Logger.Error("Connect Error.", ex);
			}
		}

		/// <summary>
		/// Only one timer runs at a time. It fires once after 60,000 ms, and the period of 0 stops
		/// it from repeating. The lambda passes the captured exception to the callback in place of
		/// the timer's state.
		/// </summary>
		private void StartTimer(Exception lastException)
		{
			if (_connectionTimer != null) return;

			_connectionTimer = new Timer(state => ConnectionTimerCallback(lastException));
			_connectionTimer.Change(1000*60, 0);
		}

		/// <summary>
		/// Reports the exception, or a generic failure when none was given, and records
		/// Disconnected. Disposing and clearing the timer lets a later error start a new one.
		/// </summary>
		private void ConnectionTimerCallback(object state)
		{
			try
			{
				var exception = state as Exception ?? new Exception("Connection Failed to Jabber Service");
				
				OnErrorRaised(this, exception);

				var db = new Data.GlobalDb();
				db.CommunicationStates.Insert(Data.CommunicationState.JabberConnectionStatus.Disconnected, DateTime.Now);
				_connectionTimer.Dispose();
				_connectionTimer = null;
			}
			catch (Exception ex)
			{
				_logger.Error("ConnectionTimerCallback Exception.", ex);
			}
		}

		/// <summary>
		/// Does nothing when no client exists; otherwise it closes the stream and then clears all
		/// state through UnInit.
		/// </summary>
		public void Disconnect()
		{
			if (_client != null)
			{
				try
				{
					Context.Current.Logger.InfoFormat("Try to close XmppStream for {0}",_user);
					_client.Close(true);
					Context.Current.Logger.InfoFormat("XmppStream for {0} is closed.",_user);

					UnInit();
				}
				catch (Exception ex)
				{
					Context.Current.Logger.Error("Disconnect Error.", ex);
				}
			}
		}

		/// <summary>
		/// Second step of the join chain: it requests the items (rooms) of the MUC service node and
		/// continues in OnRooms.
		/// </summary>
		public void OnMuc(DiscoManager sender, DiscoNode node, object state)
		{
			try
			{
				sender.BeginGetItems(node, OnRooms, this);
			}
			catch (Exception ex)
			{
				Context.Current.Logger.Error("OnMuc Exception.", ex);
			}
		}

		/// <summary>
		/// Logs each room that exists. An owner joins the room named by the channel name, with the
		/// resource as nickname, which also creates the room; completion then arrives in
		/// ConferenceOnJoinRoom. A non-owner disconnects and ErrorRaised is raised.
		/// </summary>
		public void OnRooms(DiscoManager sender, DiscoNode node, object state)
		{
			bool found = false;

			foreach (var child in node.Children)
			{
				_logger.InfoFormat("DiscoNode {0} found. Name is {1}", child.JID, child.Name);
			}

			if (!found)
			{
				if (_canOwn)
				{
					var jid = new JID(_channelName, node.JID, _resource);
					_logger.DebugFormat("In OnRooms: I'm {0}, Creating Room with {1}",_resource, jid);

					Room room = _conference.GetRoom(jid);
					room.Join();
					return;
				}
				else
					Disconnect();
			}

			OnErrorRaised(this, new Exception("Channel Cannot be connected."));
		}


		/// <summary>
		/// Interlocked.Increment gives concurrent callers distinct numbers, so two queries never
		/// share an ID under one prefix.
		/// </summary>
		private string GenerateJabberPacketID()
		{
			return string.Format("{0}{1}", _packetIDPrefix, Interlocked.Increment(ref _jabberPacketId));
		}

		/// <summary>
		/// Builds a get, or a set when set is true, with an empty query element in namespace ns and
		/// a fresh ID; it needs the client that Init creates. SendQuery later uses that namespace
		/// to choose the target.
		/// </summary>
		public IQ CreateQuery(string ns, bool set = false)
		{
			IQ iq = new IQ(_client.Document) { Type = set ? IQType.set : IQType.get };
			iq.Query = new Element("query", ns, iq.OwnerDocument);
			iq.ID = GenerateJabberPacketID();

			return iq;
		}

		public Message CreateNewMessage()
		{
			Message message = new Message(_client.Document);
			message.ID = GenerateJabberPacketID();

			return message;
		}

		/// <summary>
		/// Drops the response silently when there is no client.
		/// </summary>
		public void RespondToQuery(IQ response)
		{
			if (_client != null)
			{
				_client.Write(response);
			}
		}

		/// <summary>
		/// Sends the query to the first room participant whose disco node has the feature
		/// "&lt;namespace&gt;#authority", where namespace is the query element's default namespace;
		/// "urn:x" needs "urn:x#authority". The callbacks are registered before the write, so a
		/// fast reply finds them. A duplicate ID or a missing authority throws JIDFormatException.
		/// A joined room is required.
		/// </summary>
		public void SendQuery(IQ query, QueryResponseHandler successResponseHandler, QueryResponseHandler errorResponseHandler)
		{
			using (var stopWatch = new LoggableTimer(Context.Current.Logger))
			{
				RoomParticipant authority = null;
				foreach (RoomParticipant participant in _room.Participants)
				{
					DiscoNode node = _disco.GetNode(participant.NickJID);
					query.Query.GetNamespaceOfPrefix(string.Empty);
					if (node.HasFeature(query.Query.GetNamespaceOfPrefix(string.Empty) + "#authority"))
					{
						authority = participant;
						break;
					}
				}

				if (authority != null)
				{
					query.To = authority.NickJID;

					if (!_iqCallbacks.TryAdd(query.ID, new QueryCallbackPair(successResponseHandler, errorResponseHandler)))
					{
						throw new JIDFormatException(string.Format("Cannot add QueryCallbackPair because query with the same ID = {0} already exists.", query.ID));
					}


					_client.Write(query);
				}
				else
				{
					throw new JIDFormatException("No JID assigned.  No Target Authority available to honor request.");
				}
			}
		}

		/// <summary>
		/// One handler gets both results and errors, so it must check the IQ type itself.
		/// </summary>
		public void SendQuery(IQ query, QueryResponseHandler resp)
		{
			SendQuery(query, resp, resp);
		}

		/// <summary>
		/// Sends to the room's JID as groupchat, so every participant receives it; a joined room is
		/// required.
		/// </summary>
		public void BroadcastMessage(Message message)
		{
			message.To = _room.JID;
			message.Type = MessageType.groupchat;

			_client.Write(message);
		}

		/// <summary>
		/// Chooses the target like SendQuery, from the namespace of the message's first child; when
		/// no participant has the matching authority feature, the message is not sent and no error
		/// is raised.
		/// </summary>
		public void SendMessage(Message message)
		{
			RoomParticipant authority = null;
			message.Type = MessageType.chat;

			var nameSpace = message.FirstChild.GetNamespaceOfPrefix("");

			foreach (RoomParticipant participant in _room.Participants)
			{
				DiscoNode node = _disco.GetNode(participant.NickJID);
				if (node.HasFeature(nameSpace + "#authority"))
				{
					authority = participant;
					break;
				}
			}

			if (authority != null)
			{
				message.To = authority.NickJID;
				_client.Write(message);
			}
		}

		/// <summary>
		/// Clears IsConnecting and starts the failure timer, which does nothing if one is already
		/// running. On socket errors it waits 5 s on this thread and then reconnects.
		/// </summary>
		private void ClientOnXMPPError(object sender, Exception exception)
		{
			try
			{
				IsConnecting = false;
				Context.Current.Logger.Warn("ElvoLixChannel::ClientOnXMPPError.", exception);

				StartTimer(exception);

				if (exception is SocketException)
				{
					Context.Current.Logger.Warn("SocketException. Reconnecting after 5 seconds.");
					Thread.Sleep(5000);
					MakeChannelConnection();
				}
			}
			catch (Exception ex)
			{
				Context.Current.Logger.Error("ElvoLixChannel::ClientOnXMPPError Handler Error.", ex);
			}
		}

		/// <summary>
		/// Setting IsConnecting first makes concurrent StartConnectingToChannel calls return early.
		/// Session 2 gives channel "elvolix2", and owner is true so the room is created when
		/// missing.
		/// </summary>
		private void MakeChannelConnection()
		{
			IsConnecting = true;

			Connect("elvolix" + _process.SessionId, true);
		}

		/// <summary>
		/// Start connecting to jabber channel. If already connecting or connected does nothing.
		/// </summary>
		public void StartConnectingToChannel()
		{
			if (IsConnected || IsConnecting) return;

			MakeChannelConnection();
		}

		/// <summary>
		/// Subscribed in the constructor; it clears IsConnecting once the room is joined.
		/// </summary>
		private void ChannelOnConnected(ElvoLixChannel client)
		{
			IsConnecting = false;
			Context.Current.Logger.InfoFormat("ElvoLixChannel::OnChannelConnected isConnecting: {0}.", IsConnecting);
		}

		/// <summary>
		/// Make sure that jabber channel is connectected and wait if connection is already in progress until timeOutCount seconds.
		/// </summary>
		/// <param name="timeOutCount">Timeout in seconds</param>
		/// <returns>Returns true if jabber channel is connected after this call.</returns>
		public bool EnsureChannelConnected(int timeOutCount)
		{
			// Waits only while a connection is in progress, polling once per second up to
			// timeOutCount times; timeOutCount 5 waits at most about 5 s. When idle and
			// unconnected it returns false at once without starting a connection.
			int count = 0;
			if (IsConnecting)
			{
				while (!IsConnected && count++ < timeOutCount)
				{
					Thread.Sleep(1000);
				}
			}

			if (!IsConnected)
			{
				Context.Current.Logger.Warn("PAC::IsConnected::never got jabber channel connected.");
				return false;
			}

			return true;
		}

		/// <summary>
		/// Does nothing without a manager; adding and removing must happen on the same manager
		/// instance, which is why UnInit removes the handlers before dropping it.
		/// </summary>
		private void SetConferenceEventHandlers(bool set)
		{
			if (_conference == null)
			{
				return;
			}

			if (set)
			{
				_conference.OnJoin += ConferenceOnJoinRoom;
				_conference.OnParticipantJoin += ConferenceOnParticipantJoinRoom;
				_conference.OnParticipantLeave += ConferenceOnParticipantLeaveRoom;
				_conference.OnPrivateMessage += ConferenceOnPrivateMessage;
				_conference.OnRoomMessage += ConferenceOnRoomMessage;
				_conference.OnSelfMessage += ConferenceOnSelfMessage;
				_conference.OnPresenceError += ConferenceOnOnPresenceError;
			}
			else
			{
				_conference.OnJoin -= ConferenceOnJoinRoom;
				_conference.OnParticipantJoin -= ConferenceOnParticipantJoinRoom;
				_conference.OnParticipantLeave -= ConferenceOnParticipantLeaveRoom;
				_conference.OnPrivateMessage -= ConferenceOnPrivateMessage;
				_conference.OnRoomMessage -= ConferenceOnRoomMessage;
				_conference.OnSelfMessage -= ConferenceOnSelfMessage;
				_conference.OnPresenceError -= ConferenceOnOnPresenceError;
			}
		}

		/// <summary>
		/// Does nothing without a client; Init attaches the handlers only to a newly created
		/// client, so they are never added twice to the same instance.
		/// </summary>
		private void SetClientEventHandlers(bool set)
		{
			if (_client == null)
			{
				return;
			}

			if (set)
			{
				_client.OnAuthenticate += ClientOnAuthenticate;
				_client.OnAuthError += ClientOnAuthenticateError;
				_client.OnError += ClientOnXMPPError;
				_client.OnIQ += ClientOnIQRequest;
				_client.OnDisconnect += ClientOnDisconnect;
				_client.OnReadText += ClientOnReadText;
				_client.OnWriteText += ClientOnWriteText;
				_client.OnStreamInit += ClientOnStreamInit;
			}
			else
			{
				_client.OnAuthenticate -= ClientOnAuthenticate;
				_client.OnAuthError -= ClientOnAuthenticateError;
				_client.OnError -= ClientOnXMPPError;
				_client.OnIQ -= ClientOnIQRequest;
				_client.OnDisconnect -= ClientOnDisconnect;
				_client.OnReadText -= ClientOnReadText;
				_client.OnWriteText -= ClientOnWriteText;
				_client.OnStreamInit -= ClientOnStreamInit;
			}
		}
	}
}
