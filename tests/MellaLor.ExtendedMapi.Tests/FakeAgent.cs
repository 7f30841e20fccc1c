using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Ical.Net;
using Ical.Net.DataTypes;
using Ical.Net.General;
using Ical.Net.Serialization.iCalendar.Serializers;
using jabber.protocol.client;
using MellaLor.Tests.Shared;
using MellaLor.Utilities.ElvoLix;
using MellaLor.Utilities.ElvoLix.Calendar;
using MellaLor.Utilities.ElvoLix.Notifications;
using MellaLor.Utilities.ElvoLix.ResourceMapping;
using MellaLor.Utilities.ElvoLix.Resources;
using MellaLor.Utilities.Jabber;
using MellaLor.Utilities.Jabber.Messages;
using MellaLor.Utilities.Services;

namespace MellaLor.ExtendedMapi.Tests
{
    /// <summary>
    /// Stand-in for the agent (011) with the web service behind it, as the store meets it on the
    /// bus: it joins the room with the agent's account, is the authority of the notification,
    /// caldav and syncinfo namespaces and answers the store's queries the way the agent does,
    /// from one calendar it keeps (one VCALENDAR per server item, named by its X-UID, the series
    /// and its exceptions together). A new item gets an X-UID and an ETag here, as the web service
    /// gives them; changes of the calendar are broadcast as the agent broadcasts them.
    /// </summary>
    public sealed class FakeAgent : IDisposable
    {
        public const string NotificationNamespace = "http://cyvavio.com/wsf/notification";
        public const string CalDavNamespace = "http://cyvavio.com/wsf/caldav";
        public const string SyncInfoNamespace = "http://cyvavio.com/wsf/syncinfo";
        public const string FolderId = "0b7e2f5c-41aa-4d7e-9c3b-5f1e8a2d6c90";
        public const string ClientName = "Test Firm";
        public const string CalendarResource = "calendars/test-firm";

        public static readonly Product Product = new Product
        {
            ID = "ORIONTEST",
            DisplayName = "Example Company Orion",
            ProductFamily = PaProductFamily.Orion,
            CalendarInstalled = true
        };

        private readonly object _lock = new object();
        private readonly List<string> _order = new List<string>();
        private readonly Dictionary<string, string> _items = new Dictionary<string, string>();
        private readonly List<string> _received = new List<string>();
        private readonly ElvoLixChannel _channel;

        public FakeAgent()
        {
            SignedOn = true;
            _channel = new ElvoLixChannel("AGENT_USER_PLACEHOLDER", "AGENT_PASSWORD_PLACEHOLDER", "AG_", "FakeAgent");
            _channel.Configured += channel =>
            {
                channel.AddFeature(NotificationNamespace + "#authority");
                channel.AddFeature(CalDavNamespace + "#authority");
                channel.AddFeature(SyncInfoNamespace + "#authority");
            };
            _channel.IQReceived += OnIQ;
            _channel.StartConnectingToChannel();
            LocalBus.WaitFor(() => _channel.IsConnected, 30, "the stand-in agent to join the room");
        }

        public bool SignedOn { get; private set; }

        /// <summary>When set, uploads are refused with this stanza error (e.g. "forbidden").</summary>
        public string RefuseUploadsWith { get; set; }

        /// <summary>The calendars the store sent (uploads), in order.</summary>
        public List<string> Received
        {
            get { lock (_lock) return _received.ToList(); }
        }

        public void Dispose()
        {
            _channel.Disconnect();
        }

        #region The calendar

        /// <summary>Puts a server item (a VCALENDAR text) into the calendar; returns its X-UID.</summary>
        public string Add(string vcalendar)
        {
            lock (_lock)
            {
                var xuid = Guid.NewGuid().ToString();
                _items[xuid] = Normalize(vcalendar, xuid);
                _order.Add(xuid);
                return xuid;
            }
        }

        /// <summary>Replaces the text of a server item (a change made on the web).</summary>
        public void Replace(string xuid, string vcalendar)
        {
            lock (_lock)
            {
                _items[xuid] = Normalize(vcalendar, xuid);
            }
        }

        public void Remove(string xuid)
        {
            lock (_lock)
            {
                _items.Remove(xuid);
                _order.Remove(xuid);
            }
        }

        public string Text(string xuid)
        {
            lock (_lock)
            {
                string text;
                return _items.TryGetValue(xuid, out text) ? text : null;
            }
        }

        public List<string> Identifiers
        {
            get { lock (_lock) return _order.ToList(); }
        }

        /// <summary>The server item whose events have this summary, or null.</summary>
        public string FindBySummary(string summary)
        {
            lock (_lock)
            {
                return _order.FirstOrDefault(x => Load(_items[x]).SelectMany(c => c.Events).Any(e => e.Summary == summary));
            }
        }

        /// <summary>Gives each event the item's X-UID and a LAST-MODIFIED of now, as the web service does.</summary>
        private static string Normalize(string vcalendar, string xuid)
        {
            var calendars = Load(vcalendar);
            foreach (var evt in calendars.SelectMany(c => c.Events))
            {
                evt.Properties.Set("X-UID", xuid);
                evt.LastModified = new CalDateTime(DateTime.UtcNow.AddTicks(-(DateTime.UtcNow.Ticks % TimeSpan.TicksPerSecond)));
            }
            var serializer = new CalendarSerializer();
            return string.Concat(calendars.Select(c => serializer.SerializeToString(c)));
        }

        public static List<Ical.Net.Interfaces.ICalendar> Load(string text)
        {
            using (var stream = new MemoryStream(Encoding.UTF8.GetBytes(text)))
            {
                return Calendar.LoadFromStream(stream).ToList();
            }
        }

        #endregion

        #region Notifications

        /// <summary>What the agent broadcasts when its calendar cache changed.</summary>
        public void BroadcastChange(CalendarDataAction action, params string[] xuids)
        {
            var message = _channel.CreateNewMessage();
            CalendarDataChangedMessage.Attach(message, NotificationNamespace, FolderId, xuids, action);
            _channel.BroadcastMessage(message);
        }

        /// <summary>What the agent broadcasts when its connection to the web service changes.</summary>
        public void SetSignedOn(bool signedOn)
        {
            SignedOn = signedOn;
            var message = _channel.CreateNewMessage();
            ConnectionMessage.Attach(message, signedOn ? ConnectionStatus.Connected : ConnectionStatus.NotConnected, "", NotificationNamespace);
            _channel.BroadcastMessage(message);
        }

        #endregion

        #region Queries

        private void OnIQ(ElvoLixChannel channel, IQ iq)
        {
            if (channel.IsCaps(iq) || iq.Type == IQType.result || iq.Type == IQType.error || iq.Query == null)
                return;

            try
            {
                var type = Payload.GetPayloadType(iq);
                object answer = null;
                string refusal = null;

                if (type == typeof(IsSignedOnRequest))
                    answer = new IsSignedOnResponse { IsSignedOn = SignedOn, UserProfile = "" };
                else if (type == typeof(ResourceMappingRequest))
                    answer = new ResourceMappingResponse
                    {
                        Mappers = new List<ResourceMapper>
                        {
                            new ResourceMapper { UID = CalendarResource, ProductFamily = Product.ProductFamily, Type = ResourceMapper.Types.CalDav, DisplayName = ClientName }
                        }
                    };
                else if (type == typeof(ProviderMetadataRequest))
                {
                    var metadata = new ProviderMetadata(Product);
                    metadata.Calendar.Folders.Add(new FolderProps { ID = FolderId, ClientName = ClientName, CurrentProduct = Product });
                    answer = new ProviderMetadataResponse(true) { ProviderMetadata = metadata };
                }
                else if (type == typeof(CategoriesDavRequest))
                    answer = new CategoriesDavResponse { Categories = new CategoriesDavList(), StatusCode = System.Net.HttpStatusCode.OK };
                else if (type == typeof(CalDavGetIdsRequest))
                    answer = new CalDavGetIdsResponse(Identifiers);
                else if (type == typeof(CalDavGetRequest))
                    answer = Get(iq.Get<CalDavGetRequest>());
                else if (type == typeof(CalDavSendRequest))
                {
                    refusal = RefuseUploadsWith;
                    if (refusal == null)
                        answer = Send(iq.Get<CalDavSendRequest>());
                }
                else if (type == typeof(CalDavDeleteRequest))
                    answer = Delete(iq.Get<CalDavDeleteRequest>());
                else
                    refusal = "feature-not-implemented";

                if (refusal != null)
                {
                    var error = iq.GetErrorResponse(iq.OwnerDocument, refusal);
                    Payload.Set(new ErrorInformation(refusal == "forbidden" ? ErrorInformation.ErrorTypes.Forbidden : ErrorInformation.ErrorTypes.Unknown, refusal), error);
                    channel.RespondToQuery(error);
                    return;
                }

                var response = iq.GetResponse(iq.OwnerDocument);
                Payload.Set(answer, response);
                channel.RespondToQuery(response);
            }
            catch (Exception ex)
            {
                var error = iq.GetErrorResponse(iq.OwnerDocument, "internal-server-error");
                Payload.Set(new ErrorInformation(ErrorInformation.ErrorTypes.InternalServerError, ex.ToString()), error);
                channel.RespondToQuery(error);
            }
        }

        private CalDavGetResponse Get(CalDavGetRequest request)
        {
            lock (_lock)
            {
                var ids = request.Identifiers.Count > 0 ? request.Identifiers : _order;
                var text = string.Concat(ids.Where(_items.ContainsKey).Select(x => _items[x]));
                return new CalDavGetResponse(text, 200, false);
            }
        }

        /// <summary>An item naming a known X-UID replaces it; any other is a new item.</summary>
        private CalDavSendResponse Send(CalDavSendRequest request)
        {
            lock (_lock)
            {
                _received.Add(request.CalendarContent);
                var first = Load(request.CalendarContent).SelectMany(c => c.Events).First();
                var named = first.Properties["X-UID"];
                var xuid = named != null ? Convert.ToString(named.Value) : null;
                var known = xuid != null && _items.ContainsKey(xuid);
                if (!known)
                {
                    xuid = Guid.NewGuid().ToString();
                    _order.Add(xuid);
                }
                _items[xuid] = Normalize(request.CalendarContent, xuid);
                return new CalDavSendResponse(Guid.NewGuid().ToString("N"), xuid, known ? 200 : 201) { LastModified = DateTime.UtcNow };
            }
        }

        /// <summary>The calendar each path carries names the item by its X-UID.</summary>
        private CalDavDeleteResponse Delete(CalDavDeleteRequest request)
        {
            var response = new CalDavDeleteResponse();
            lock (_lock)
            {
                foreach (var path in request.Requests)
                {
                    var named = Load(path.FileSystemPath).SelectMany(c => c.Events).Select(e => e.Properties["X-UID"]).FirstOrDefault(p => p != null);
                    var xuid = named != null ? Convert.ToString(named.Value) : null;
                    if (xuid != null && _items.Remove(xuid))
                    {
                        _order.Remove(xuid);
                        response.SuccessfulRequests.Add(path);
                    }
                    else
                    {
                        response.FailedRequests.Add(new MultiStepResponse<CalDavFilePaths>.FailedResponse
                        {
                            Request = path,
                            ErrorMessage = "not found",
                            StatusCode = System.Net.HttpStatusCode.NotFound
                        });
                    }
                }
            }
            return response;
        }

        #endregion
    }
}
