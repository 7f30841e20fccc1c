// Plain stand-in for a sign-in service (the sign-on service 012 CyvaVio.DesktopCosi calls): the HTTP
// side on http://127.0.0.1:<port>/ (HttpListener).
//   POST /onepass/v3/create/accesstoken, /authenticate/accesstoken, /create/transfertoken,
//        /create/signontoken, /profile   JSON calls, signed with an API key (status 0 = success,
//                                        9 = unknown or revoked access token)
//   GET  /status                         <status><result>OK</result></status>
//   GET/POST /signon?productid=...       the login page (user name and password; a transferToken
//                                        signs on without a prompt); the page hands
//                                        {'SignonToken':'...'} to its returnfunction
//   GET/POST /new?productid=&email=&returnto=   the registration page
//   POST /stub/seed (SeedData JSON), /stub/revoke ({"AccessToken":"..."})   setting up state
using System;
using System.Collections.Specialized;
using System.IO;
using System.Net;
using System.Runtime.Serialization.Json;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;

namespace OnePassServer
{
    public class SignOnService : IDisposable
    {
        private readonly HttpListener _listener = new HttpListener();
        private Thread _thread;

        public SignOnService(int port)
        {
            Port = port;
            BaseUrl = "http://127.0.0.1:" + port;
            _listener.Prefixes.Add(BaseUrl + "/");
        }

        public int Port { get; private set; }
        public string BaseUrl { get; private set; }
        public State State { get; } = new State();

        public void Start()
        {
            _listener.Start();
            _thread = new Thread(Listen) { IsBackground = true, Name = "OnePassServer" };
            _thread.Start();
        }

        public void Dispose()
        {
            try { _listener.Stop(); } catch (ObjectDisposedException) { }
            _listener.Close();
        }

        private void Listen()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = _listener.GetContext();
                }
                catch (Exception)
                {
                    return;
                }
                ThreadPool.QueueUserWorkItem(_ => Handle(context));
            }
        }

        private void Handle(HttpListenerContext context)
        {
            var response = context.Response;
            try
            {
                // The UI host may end in a slash, so ".../" + "/new" comes as "//new".
                var path = Regex.Replace(context.Request.Url.AbsolutePath, "/+", "/").TrimEnd('/').ToLowerInvariant();
                var post = context.Request.HttpMethod == "POST";
                switch (path)
                {
                    case "/onepass/v3/create/accesstoken":
                    case "/onepass/v3/authenticate/accesstoken":
                    case "/onepass/v3/create/transfertoken":
                    case "/onepass/v3/create/signontoken":
                    case "/onepass/v3/profile":
                        if (!post) { Text(response, 405, "text/plain", "POST only"); return; }
                        Json(response, Call(path, Read<OnePassRequest>(context.Request)));
                        return;
                    case "/status":
                        Text(response, 200, "text/xml", "<status><result>OK</result></status>");
                        return;
                    case "/signon":
                        Text(response, 200, "text/html", Pages.Login(State, context.Request.QueryString, post ? Form(context.Request) : null));
                        return;
                    case "/new":
                        Text(response, 200, "text/html", Pages.Registration(State, context.Request.QueryString, post));
                        return;
                    case "/stub/seed":
                        State.Seed(Read<SeedData>(context.Request));
                        Text(response, 200, "application/json", "{}");
                        return;
                    case "/stub/revoke":
                        var revoked = State.Revoke(Read<RevokeRequest>(context.Request).AccessToken);
                        Text(response, revoked ? 200 : 404, "application/json", "{\"Revoked\":" + (revoked ? "true" : "false") + "}");
                        return;
                    default:
                        Text(response, 404, "text/plain", "not found");
                        return;
                }
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine("OnePassServer: " + ex);
                try { Json(response, Status(State.BadRequest, ex.Message), 400); } catch (Exception) { }
            }
        }

        private OnePassResponse Call(string path, OnePassRequest request)
        {
            if (!State.ApiKeyValid(request))
                return Status(State.BadApiKey, "Unknown API key or wrong API key hash.");

            var product = request.Header != null ? request.Header.ProductIdentifier : null;
            var credentials = request.Credentials ?? new Credentials();
            string token;
            int code;
            switch (path)
            {
                case "/onepass/v3/create/accesstoken":
                    code = State.CreateAccessToken(request.SignonToken, product, out token);
                    return Token(code, token, "Unknown or used sign-on token.");
                case "/onepass/v3/authenticate/accesstoken":
                    User user;
                    code = State.Authenticate(request.AccessToken, out user);
                    if (code != State.Ok)
                        return Status(code, "Unknown or revoked access token.");
                    var answer = Status(State.Ok, "OK");
                    if (request.IncludeRegisteredProducts) answer.Products = State.ProductsOf(user);
                    if (request.IncludeProfile) answer.Profile = State.ProfileOf(user, null);
                    return answer;
                case "/onepass/v3/create/transfertoken":
                    code = State.CreateTransferToken(credentials.AccessToken, request.ForcedRegistrationKey, out token);
                    return Token(code, token, "Unknown or revoked access token.");
                case "/onepass/v3/create/signontoken":
                    code = State.CreateSignonToken(credentials.TransferToken, request.TargetProductCode, request.RegistrationKey, out token);
                    return Token(code, token, code == State.UnknownRegistrationKey ? "The registration key is not registered for the product." : "Unknown transfer token.");
                default:
                    Profile profile;
                    code = State.RetrieveProfile(credentials.TransferToken, product, out profile);
                    if (code != State.Ok)
                        return Status(code, "Unknown transfer token.");
                    var withProfile = Status(State.Ok, "OK");
                    withProfile.Profile = profile;
                    return withProfile;
            }
        }

        private static OnePassResponse Token(int code, string token, string error)
        {
            var answer = Status(code, code == State.Ok ? "OK" : error);
            answer.Token = token;
            return answer;
        }

        private static OnePassResponse Status(int code, string description)
        {
            return new OnePassResponse { ServiceStatus = new ServiceStatus { StatusCode = code, StatusDescription = description } };
        }

        private static T Read<T>(HttpListenerRequest request)
        {
            return (T)new DataContractJsonSerializer(typeof(T)).ReadObject(request.InputStream);
        }

        /// <summary>
        /// The fields of a posted form (application/x-www-form-urlencoded).
        /// </summary>
        private static NameValueCollection Form(HttpListenerRequest request)
        {
            var fields = new NameValueCollection();
            string body;
            using (var reader = new StreamReader(request.InputStream, Encoding.UTF8))
                body = reader.ReadToEnd();
            foreach (var pair in body.Split(new[] { '&' }, StringSplitOptions.RemoveEmptyEntries))
            {
                var parts = pair.Split(new[] { '=' }, 2);
                fields[Decode(parts[0])] = parts.Length > 1 ? Decode(parts[1]) : string.Empty;
            }
            return fields;
        }

        private static string Decode(string value)
        {
            return Uri.UnescapeDataString(value.Replace('+', ' '));
        }

        private static void Json(HttpListenerResponse response, OnePassResponse answer, int status = 200)
        {
            using (var body = new MemoryStream())
            {
                new DataContractJsonSerializer(typeof(OnePassResponse)).WriteObject(body, answer);
                Write(response, status, "application/json; charset=utf-8", body.ToArray());
            }
        }

        private static void Text(HttpListenerResponse response, int status, string contentType, string text)
        {
            Write(response, status, contentType + "; charset=utf-8", Encoding.UTF8.GetBytes(text));
        }

        private static void Write(HttpListenerResponse response, int status, string contentType, byte[] body)
        {
            response.StatusCode = status;
            response.ContentType = contentType;
            response.ContentLength64 = body.Length;
            response.OutputStream.Write(body, 0, body.Length);
            response.Close();
        }
    }
}
