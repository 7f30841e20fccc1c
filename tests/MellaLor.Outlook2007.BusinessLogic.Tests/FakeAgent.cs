using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using jabber.protocol.client;
using MellaLor.Utilities.ElvoLix.Contacts;
using MellaLor.Utilities.ElvoLix.Files;
using MellaLor.Utilities.ElvoLix.Notifications;
using MellaLor.Utilities.ElvoLix.ResourceMapping;
using MellaLor.Utilities.Jabber;
using MellaLor.Utilities.Jabber.Messages;
using MellaLor.Utilities.Services;

namespace MellaLor.Outlook2007.BusinessLogic.Tests
{
    /// <summary>
    /// The agent as the add-in meets it on the bus, while the real agent cannot be signed on to a
    /// service here: a member of the room with the agent's account that is the authority of the files,
    /// contacts and notification namespaces and answers their queries over a folder on disk, whose
    /// first level is the product, then clients, matters and their files. It is signed on; uploads are
    /// stored and announced to the room with an upload message, as the agent does; contacts are vCards
    /// kept by name, public or private (CLASS:PRIVATE). It records the requests it got.
    /// </summary>
    public class FakeAgent : IDisposable
    {
        private const string Files = "http://cyvavio.com/wsf/files";
        private const string ContactsNs = "http://cyvavio.com/wsf/contacts";
        private const string Notification = "http://cyvavio.com/wsf/notification";

        private readonly ElvoLixChannel _channel;

        public FakeAgent(string serverRoot, string product, PaProductFamily family)
        {
            ServerRoot = serverRoot;
            Product = product;
            Family = family;
            _channel = new ElvoLixChannel("AGENT_USER_PLACEHOLDER", "AGENT_PASSWORD_PLACEHOLDER", "AG_", "fakeagent" + Guid.NewGuid().ToString("N").Substring(0, 6));
            _channel.Configured += channel =>
            {
                channel.AddFeature(Files + "#authority");
                channel.AddFeature(ContactsNs + "#authority");
                channel.AddFeature(Notification + "#authority");
            };
            _channel.IQReceived += OnQuery;
            _channel.StartConnectingToChannel();
        }

        public string ServerRoot { get; private set; }
        public string Product { get; private set; }
        public PaProductFamily Family { get; private set; }

        /// <summary>The contacts of the service: name -> vCard.</summary>
        public readonly ConcurrentDictionary<string, string> Contacts = new ConcurrentDictionary<string, string>();

        public readonly ConcurrentQueue<object> Requests = new ConcurrentQueue<object>();

        public bool IsConnected
        {
            get { return _channel.IsConnected; }
        }

        /// <summary>The collection UID of the fake's folders mapper (the agent's form: "\\ORION-folders").</summary>
        public string Uid(ResourceMapper.Types type)
        {
            return "\\" + Family.ToString().ToUpperInvariant() + "-" + type.ToString().ToLowerInvariant();
        }

        /// <summary>A display path ("Product\\Client\\file") as the add-in sends it to the agent: the collection UID first.</summary>
        public string ResourcePath(string displayPath)
        {
            return Uid(ResourceMapper.Types.Folders) + displayPath.Substring(Product.Length);
        }

        /// <summary>The file on disk of a resource path (or of a display path, whose first level is the product).</summary>
        public string ServerPath(string path)
        {
            var uid = Uid(ResourceMapper.Types.Folders);
            if (path.StartsWith(uid, StringComparison.OrdinalIgnoreCase))
                path = Product + path.Substring(uid.Length);
            return Path.Combine(ServerRoot, path.Replace('\\', '/').Trim('/'));
        }

        private void OnQuery(ElvoLixChannel channel, IQ iq)
        {
            if (channel.IsCaps(iq) || iq.Type == IQType.result || iq.Type == IQType.error || iq.Query == null)
                return;
            try
            {
                var response = iq.GetResponse(iq.OwnerDocument);
                var contactsQuery = iq.Query.ChildNodes.OfType<MellaLor.Utilities.Jabber.Messages.Contacts>().FirstOrDefault();
                var upload = iq.Query.ChildNodes.OfType<ContactUpload>().FirstOrDefault();
                if (contactsQuery != null)
                    AnswerContacts(contactsQuery, response);
                else if (upload != null)
                    AnswerContactUpload(upload, response);
                else
                    Answer(iq, response);
                channel.RespondToQuery(response);
            }
            catch (Exception ex)
            {
                channel.RespondToQuery(iq.GetErrorResponse(iq.OwnerDocument, "internal-server-error"));
                Console.Error.WriteLine("FakeAgent: " + ex);
            }
        }

        private void Answer(IQ iq, IQ response)
        {
            var type = Payload.GetPayloadType(iq);
            if (type == typeof(IsSignedOnRequest))
            {
                Payload.Set(new IsSignedOnResponse { IsSignedOn = true, UserProfile = "tester" }, response);
            }
            else if (type == typeof(ResourceMappingRequest))
            {
                var request = Payload.Get<ResourceMappingRequest>(iq);
                Payload.Set(new ResourceMappingResponse
                {
                    Mappers = new List<ResourceMapper> { new ResourceMapper { DisplayName = Product, LocalDisplayName = Product, ProductFamily = Family, Type = request.Type, UID = request.Type == ResourceMapper.Types.Folders ? Uid(request.Type) : "/" + request.Type.ToString().ToLowerInvariant() + "/" } }
                }, response);
            }
            else if (type == typeof(FolderMetaDataRequest))
            {
                var request = Payload.Get<FolderMetaDataRequest>(iq);
                Requests.Enqueue(request);
                Payload.Set(new FolderMetaDataResponse { MetaData = new List<FolderContentMetaData> { Listing(request.Path) } }, response);
            }
            else if (type == typeof(FileOrFolderUploadRequest))
            {
                var request = Payload.Get<FileOrFolderUploadRequest>(iq);
                Requests.Enqueue(request);
                foreach (var move in request.MoveRequests)
                {
                    var target = ServerPath(move.Destination);
                    Directory.CreateDirectory(Path.GetDirectoryName(target));
                    File.Copy(move.Source, target, true);
                    var message = _channel.CreateNewMessage();
                    UploadMessage.Attach(message, move.Source, move.Destination, ProgressInformation.ProgressType.Success, move.Action, move.EmailMoveSource, move.EmailDestination, Notification);
                    _channel.BroadcastMessage(message);
                }
                Payload.Set(new FileOrFolderUploadResponse(), response);
            }
            else if (type == typeof(FileDownloadRequest))
            {
                var request = Payload.Get<FileDownloadRequest>(iq);
                Requests.Enqueue(request);
                var source = ServerPath(request.Source);
                File.Copy(source, request.Destination, true);
                Payload.Set(new FileDownloadResponse(true, File.GetLastWriteTime(source)), response);
            }
            else if (type == typeof(FolderTreeRequest))
            {
                var request = Payload.Get<FolderTreeRequest>(iq);
                Requests.Enqueue(request);
                Payload.Set(Tree(request.Path), response);
            }
            else
            {
                throw new NotSupportedException(type == null ? iq.Query.OuterXml : type.Name);
            }
        }

        /// <summary>"" lists the product; below it the first level are clients, the second matters, deeper sub folders.</summary>
        private FolderContentMetaData Listing(string displayPath)
        {
            var contents = new FolderContentMetaData { ResourcePath = displayPath };
            var folder = ServerPath(displayPath ?? string.Empty);
            int depth = string.IsNullOrEmpty(displayPath) ? 0 : displayPath.Trim('\\', '/').Split('\\', '/').Length;
            foreach (var directory in Directory.GetDirectories(folder).OrderBy(d => d))
            {
                var name = Path.GetFileName(directory);
                var type = name == "Backup" ? MetaDataTypes.Backup : depth == 1 ? MetaDataTypes.Client : depth == 2 ? MetaDataTypes.Matter : depth == 0 ? MetaDataTypes.Folder : MetaDataTypes.Subfolder;
                contents.Folders.Add(new AdcFolder { Name = name, Type = type, ResourceURI = "/dav/" + Uri.EscapeDataString(name) });
            }
            foreach (var file in Directory.GetFiles(folder).OrderBy(f => f))
            {
                var name = Path.GetFileName(file);
                if (name.EndsWith(".msg"))
                    contents.Emails.Add(new AdcEmail { Name = name, Type = MetaDataTypes.Email, Subject = Path.GetFileNameWithoutExtension(name), ResourceURI = "/dav/" + Uri.EscapeDataString(name), Size = new FileInfo(file).Length });
                else
                    contents.Files.Add(new AdcFile { Name = name, Type = MetaDataTypes.StdFile, ResourceURI = "/dav/" + Uri.EscapeDataString(name), Size = new FileInfo(file).Length });
            }
            return contents;
        }

        /// <summary>Every folder below the path, with a Backup folder the Outlook client is to leave out.</summary>
        private ResourceTree Tree(string displayPath)
        {
            var folder = ServerPath(displayPath);
            var resources = Directory.GetDirectories(folder, "*", SearchOption.AllDirectories).OrderBy(d => d).Select(d =>
            {
                var relative = displayPath.TrimEnd('\\') + "\\" + d.Substring(folder.Length + 1).Replace('/', '\\');
                return new Resource
                {
                    DisplayName = Path.GetFileName(d),
                    Path = relative,
                    ParentPath = relative.Substring(0, relative.LastIndexOf('\\')),
                    Uri = "/dav/" + relative.Replace('\\', '/'),
                    IsCollection = true,
                    Type = Path.GetFileName(d) == "Backup" ? "Backup" : "Subfolder"
                };
            });
            return new ResourceTree { Resources = resources.ToArray() };
        }

        private void AnswerContacts(MellaLor.Utilities.Jabber.Messages.Contacts query, IQ response)
        {
            var request = new ContactsGetRequest { Path = query.Path, ContactType = query.IsPrivate, LastSyncedDateTime = query.LastSyncedDate ?? default(DateTime) };
            Requests.Enqueue(request);
            var cards = Contacts.Values.Where(v => request.ContactType == ContactTypes.Both || IsPrivate(v) == (request.ContactType == ContactTypes.Private)).ToList();
            var answer = MellaLor.Utilities.Jabber.Messages.Contacts.Attach(response, request, cards);
            answer.LastSyncedDate = DateTime.UtcNow;
        }

        private void AnswerContactUpload(ContactUpload upload, IQ response)
        {
            var requests = upload.SendRequests;
            foreach (var request in requests)
            {
                Requests.Enqueue(request);
                var name = request.Destination.Replace('/', '\\').Split('\\').Last();
                var card = File.ReadAllText(request.Source);
                var uid = Regex.Match(card, @"^X-UID:(?<uid>.*?)\r?$", RegexOptions.Multiline);
                var id = uid.Success ? uid.Groups["uid"].Value : Guid.NewGuid().ToString();
                // The service's copy carries the id it gave the contact.
                Contacts[name] = uid.Success ? card : card.Replace("END:VCARD", "X-UID:" + id + "\r\nEND:VCARD");
                request.ResponseData = "{\"Id\":\"" + id + "\",\"Href\":\"/contacts/" + Uri.EscapeDataString(name) + "\"}";
            }
            ContactUpload.Attach(response, requests);
        }

        private static bool IsPrivate(string vCard)
        {
            return Regex.IsMatch(vCard, @"^CLASS:\s*PRIVATE\s*$", RegexOptions.Multiline | RegexOptions.IgnoreCase);
        }

        /// <summary>Tells the room the agent's connection to the service changed, as the agent does.</summary>
        public void Announce(ConnectionStatus status)
        {
            var message = _channel.CreateNewMessage();
            ConnectionMessage.Attach(message, status, "tester", Notification);
            _channel.BroadcastMessage(message);
        }

        /// <summary>The requests of a kind, in order.</summary>
        public List<T> Got<T>()
        {
            return Requests.OfType<T>().ToList();
        }

        public void Dispose()
        {
            _channel.Disconnect();
        }
    }
}
