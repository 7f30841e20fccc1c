// Stand-in replacing the jabber-net library, which is not served. Written from the calls this
// repository makes: only the members it uses.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Xml;
using jabber.client;
using jabber.protocol;
using jabber.protocol.client;

namespace jabber.connection
{
    /// <summary>
    /// Multi-user chat (XEP-0045) client: the rooms of this connection, their participants
    /// (tracked from the occupants' presence) and the room and private messages.
    /// </summary>
    public class ConferenceManager
    {
        private readonly Dictionary<string, Room> _rooms = new Dictionary<string, Room>();
        private JabberClient _stream;

        /// <summary>This client's presence in a room was accepted (the room is joined).</summary>
        public event Action<Room> OnJoin;

        /// <summary>Another occupant is in the room (on joining, once per occupant already there).</summary>
        public event Action<Room, RoomParticipant> OnParticipantJoin;

        /// <summary>Another occupant left the room.</summary>
        public event Action<Room, RoomParticipant> OnParticipantLeave;

        /// <summary>A message sent by an occupant to this client only.</summary>
        public event Action<object, Message> OnPrivateMessage;

        /// <summary>A message sent by another occupant to the room.</summary>
        public event Action<object, Message> OnRoomMessage;

        /// <summary>A message this client sent to the room, as the room echoes it.</summary>
        public event Action<object, Message> OnSelfMessage;

        /// <summary>The room refused this client's presence (e.g. 409: the nick is taken).</summary>
        public event Action<Room, Presence> OnPresenceError;

        public JabberClient Stream
        {
            get { return _stream; }
            set
            {
                if (_stream != null)
                {
                    _stream.PresenceReceived -= OnPresence;
                    _stream.MessageReceived -= OnMessage;
                    _stream.StreamClosed -= OnStreamClosed;
                }
                _stream = value;
                if (_stream != null)
                {
                    _stream.PresenceReceived += OnPresence;
                    _stream.MessageReceived += OnMessage;
                    _stream.StreamClosed += OnStreamClosed;
                }
            }
        }

        /// <summary>
        /// The room of room@service/nick, created (not joined) on first use.
        /// </summary>
        public Room GetRoom(JID roomAndNick)
        {
            if (roomAndNick == null || roomAndNick.User == null || roomAndNick.Resource == null)
                throw new JIDFormatException("A room JID needs room@service/nick.");

            lock (_rooms)
            {
                Room room;
                string key = roomAndNick.Bare.ToString();
                if (!_rooms.TryGetValue(key, out room) || !room.RoomAndNick.Equals(roomAndNick))
                {
                    room = new Room(this, roomAndNick);
                    _rooms[key] = room;
                }
                return room;
            }
        }

        private Room FindRoom(JID from)
        {
            if (from == null)
                return null;
            lock (_rooms)
            {
                Room room;
                return _rooms.TryGetValue(from.Bare.ToString(), out room) ? room : null;
            }
        }

        private void OnPresence(Presence pres)
        {
            JID from = pres.From;
            Room room = FindRoom(from);
            if (room == null || from.Resource == null)
                return;

            string type = pres.TypeText;
            if (type == "error")
            {
                Raise(() => OnPresenceError?.Invoke(room, pres));
                return;
            }

            bool self = from.Resource == room.Nick || HasStatus(pres, "110");
            if (type == "unavailable")
            {
                if (self)
                {
                    room.Clear();
                    return;
                }
                RoomParticipant gone = room.Remove(from.Resource);
                if (gone != null)
                    Raise(() => OnParticipantLeave?.Invoke(room, gone));
                return;
            }

            if (type.Length != 0)
                return; // subscription types are not room presence

            bool added;
            RoomParticipant participant = room.AddOrUpdate(from, out added);
            if (self)
            {
                if (room.MarkJoined())
                {
                    if (HasStatus(pres, "201"))
                        room.AcceptDefaultConfiguration();
                    Raise(() => OnJoin?.Invoke(room));
                }
            }
            else if (added)
            {
                Raise(() => OnParticipantJoin?.Invoke(room, participant));
            }
        }

        private void OnMessage(Message msg)
        {
            JID from = msg.From;
            Room room = FindRoom(from);
            if (room == null)
                return;

            string type = msg.TypeText;
            if (type == "error")
                return;

            if (type == "groupchat")
            {
                if (msg.GetChild("subject", URI.Client) != null)
                    return; // the room's subject, not a message
                if (from.Resource != null && from.Resource == room.Nick)
                    Raise(() => OnSelfMessage?.Invoke(this, msg));
                else
                    Raise(() => OnRoomMessage?.Invoke(this, msg));
                return;
            }

            if (from.Resource != null)
                Raise(() => OnPrivateMessage?.Invoke(this, msg));
        }

        private void OnStreamClosed()
        {
            lock (_rooms)
            {
                foreach (Room room in _rooms.Values)
                    room.Clear();
            }
        }

        private static bool HasStatus(Presence pres, string code)
        {
            foreach (XmlNode n in pres.ChildNodes)
            {
                var x = n as XmlElement;
                if (x == null || x.LocalName != "x" || x.NamespaceURI != URI.MucUser)
                    continue;
                foreach (XmlNode s in x.ChildNodes)
                {
                    var status = s as XmlElement;
                    if (status != null && status.LocalName == "status" && status.GetAttribute("code") == code)
                        return true;
                }
            }
            return false;
        }

        private static void Raise(Action raise)
        {
            try
            {
                raise();
            }
            catch (Exception ex)
            {
                Trace.TraceError("jabber-net: a conference event handler failed: {0}", ex);
            }
        }
    }

    /// <summary>A multi-user chat room, entered with the nick of RoomAndNick.</summary>
    public class Room
    {
        private readonly ConferenceManager _manager;
        private readonly Dictionary<string, RoomParticipant> _participants = new Dictionary<string, RoomParticipant>();
        private bool _joined;

        internal Room(ConferenceManager manager, JID roomAndNick)
        {
            _manager = manager;
            RoomAndNick = roomAndNick;
            JID = roomAndNick.Bare;
        }

        /// <summary>room@service</summary>
        public JID JID { get; private set; }

        /// <summary>room@service/nick</summary>
        public JID RoomAndNick { get; private set; }

        internal string Nick
        {
            get { return RoomAndNick.Resource; }
        }

        /// <summary>The occupants (this client included once joined).</summary>
        public IEnumerable<RoomParticipant> Participants
        {
            get { lock (_participants) return _participants.Values.ToArray(); }
        }

        /// <summary>Enters (or creates) the room, asking for no discussion history.</summary>
        public void Join()
        {
            JabberClient stream = _manager.Stream;
            var pres = new Presence(stream.Document) { To = RoomAndNick };
            XmlElement x = pres.OwnerDocument.CreateElement(string.Empty, "x", URI.Muc);
            XmlElement history = pres.OwnerDocument.CreateElement(string.Empty, "history", URI.Muc);
            history.SetAttribute("maxstanzas", "0");
            x.AppendChild(history);
            pres.AppendChild(x);
            stream.Write(pres);
        }

        public void Leave(string reason)
        {
            JabberClient stream = _manager.Stream;
            var pres = new Presence(stream.Document) { To = RoomAndNick, TypeText = "unavailable" };
            if (!string.IsNullOrEmpty(reason))
            {
                XmlElement status = pres.OwnerDocument.CreateElement(string.Empty, "status", URI.Client);
                status.InnerText = reason;
                pres.AppendChild(status);
            }
            stream.Write(pres);
        }

        /// <summary>A room this client has just created: accept the default configuration
        /// (instant room), so others can enter it.</summary>
        internal void AcceptDefaultConfiguration()
        {
            JabberClient stream = _manager.Stream;
            IQ iq = new IQ(stream.Document) { Type = IQType.set, To = JID };
            XmlElement query = iq.OwnerDocument.CreateElement(string.Empty, "query", URI.MucOwner);
            XmlElement form = iq.OwnerDocument.CreateElement(string.Empty, "x", URI.XData);
            form.SetAttribute("type", "submit");
            query.AppendChild(form);
            iq.Query = query;
            stream.Track(iq, reply => { });
        }

        internal RoomParticipant AddOrUpdate(JID nickJid, out bool added)
        {
            lock (_participants)
            {
                RoomParticipant p;
                added = !_participants.TryGetValue(nickJid.Resource, out p);
                if (added)
                {
                    p = new RoomParticipant(nickJid);
                    _participants[nickJid.Resource] = p;
                }
                return p;
            }
        }

        internal RoomParticipant Remove(string nick)
        {
            lock (_participants)
            {
                RoomParticipant p;
                if (_participants.TryGetValue(nick, out p))
                    _participants.Remove(nick);
                return p;
            }
        }

        /// <summary>True the first time after (re)joining.</summary>
        internal bool MarkJoined()
        {
            lock (_participants)
            {
                if (_joined)
                    return false;
                _joined = true;
                return true;
            }
        }

        internal void Clear()
        {
            lock (_participants)
            {
                _participants.Clear();
                _joined = false;
            }
        }
    }

    /// <summary>An occupant of a room.</summary>
    public class RoomParticipant
    {
        internal RoomParticipant(JID nickJid)
        {
            NickJID = nickJid;
        }

        /// <summary>room@service/nick</summary>
        public JID NickJID { get; private set; }
    }
}
