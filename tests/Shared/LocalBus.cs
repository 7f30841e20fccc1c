using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using MellaLor.Utilities.ElvoLix.Signon;
using MellaLor.Utilities.Jabber.Messages;
using MellaLor.Utilities.Services;
using Xunit;

// Compiled into each test project that runs its own bus (a link in its csproj): the infrastructure they share.
namespace MellaLor.Tests.Shared
{
    /// <summary>
    /// The bus server as run/start-bus.sh starts it (prosody with run/prosody/prosody.cfg.lua and the
    /// accounts given), but on a test process's own port and data folder; and what a test process needs
    /// to get its own bus apart from other processes' agents: free ports, a copy of the registry seed
    /// (run/registry) on those ports, waiting for a condition.
    /// </summary>
    internal sealed class LocalBus : IDisposable
    {
        /// <summary>run/ of the work tree this file was compiled from (the build output may be elsewhere).</summary>
        public static readonly string RunDirectory = FindRunDirectory();

        private readonly string _directory;
        private readonly string _config = Path.Combine(RunDirectory, "prosody", "prosody.cfg.lua");
        private readonly int _port;

        /// <summary>Registers the accounts (prosodyctl register) and starts prosody on the port, with its data in the folder.</summary>
        public LocalBus(string directory, int port, params (string User, string Password)[] accounts)
        {
            _directory = directory;
            _port = port;
            Directory.CreateDirectory(Path.Combine(_directory, "data"));
            foreach (var (user, password) in accounts)
                Register(user, password);
            Run("prosody", "-D");
            WaitFor(() => PortOpen(_port), 20, "prosody on 127.0.0.1:" + _port);
        }

        /// <summary>An account of the tests on this bus (prosodyctl register).</summary>
        public void Register(string user, string password)
        {
            Run("prosodyctl", "register " + user + " localhost " + password);
        }

        public void Dispose()
        {
            Stop(_directory);
        }

        /// <summary>Stops the prosody whose data folder this is (the process its pid file names).</summary>
        public static void Stop(string directory)
        {
            var pidFile = Path.Combine(directory, "prosody.pid");
            if (!File.Exists(pidFile))
                return;
            try
            {
                Process.GetProcessById(int.Parse(File.ReadAllText(pidFile).Trim())).Kill();
            }
            catch (ArgumentException)
            {
            }
            catch (InvalidOperationException)
            {
            }
        }

        /// <summary>
        /// A copy of the registry seed's machine part (run/registry/LocalMachine) in root/registry, whose Jabber
        /// C2SPort is the bus port and whose installed products' ADCURL is http://127.0.0.1:adcPort (kept as the
        /// seed has it when adcPort is 0). The edit, when given, changes each file's text further (its arguments:
        /// the file's path below LocalMachine, the text); the move, when given, puts a file elsewhere (the path
        /// below LocalMachine it gets: a key of another name). Returns the folder for MONO_REGISTRY_PATH.
        /// </summary>
        public static string CopyRegistrySeed(string root, int busPort, int adcPort, Func<string, string, string> edit = null, Func<string, string> move = null)
        {
            var seed = Path.Combine(RunDirectory, "registry", "LocalMachine");
            var registry = Path.Combine(root, "registry");
            foreach (var file in Directory.GetFiles(seed, "values.xml", SearchOption.AllDirectories))
            {
                var relative = file.Substring(seed.Length + 1).Replace('\\', '/');
                if (move != null)
                    relative = move(relative);
                var target = Path.Combine(registry, "LocalMachine", relative);
                Directory.CreateDirectory(Path.GetDirectoryName(target));
                var text = File.ReadAllText(file);
                text = Regex.Replace(text, "(name=\"C2SPort\" type=\"int\">)[0-9]+", "${1}" + busPort);
                if (adcPort != 0)
                    text = Regex.Replace(text, "(name=\"ADCURL\" type=\"string\">)[^<]*", "${1}http://127.0.0.1:" + adcPort);
                if (edit != null)
                    text = edit(relative, text);
                File.WriteAllText(target, text);
            }
            return registry;
        }

        public static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        public static void WaitFor(Func<bool> condition, int seconds, string what)
        {
            var until = DateTime.UtcNow.AddSeconds(seconds);
            while (!condition())
            {
                Assert.True(DateTime.UtcNow < until, "timed out waiting for " + what);
                Thread.Sleep(100);
            }
        }

        public static bool PortOpen(int port)
        {
            try
            {
                using (var client = new TcpClient())
                {
                    client.Connect(IPAddress.Loopback, port);
                    return true;
                }
            }
            catch (SocketException)
            {
                return false;
            }
        }

        private void Run(string program, string arguments)
        {
            var start = new ProcessStartInfo(program, "--config \"" + _config + "\" " + arguments) { UseShellExecute = false };
            start.EnvironmentVariables["ELVOLIX_BUS_DIR"] = _directory;
            start.EnvironmentVariables["ELVOLIX_C2S_PORT"] = _port.ToString();
            using (var process = Process.Start(start))
            {
                process.WaitForExit();
                Assert.True(process.ExitCode == 0, program + " " + arguments + " failed");
            }
        }

        private static string FindRunDirectory([CallerFilePath] string sourceFile = "")
        {
            return Path.GetFullPath(Path.Combine(Path.GetDirectoryName(sourceFile), "..", "..", "run"));
        }
    }

    /// <summary>
    /// The real chain's pieces the end-to-end fixtures share: the agent (011) started in the process, the
    /// uidisplay authority that answers its sign-on as the tray does, and HTTP calls to the web-service stand-in.
    /// </summary>
    internal static class RealAgent
    {
        /// <summary>Agent.AgentStart/AgentStop (the agent's class is internal to its exe).</summary>
        public static void Call(string method)
        {
            System.Reflection.Assembly.Load("CyvaVio.Desktop.Agent").GetType("CyvaVio.Desktop.Agent.Agent", true).GetMethod(method).Invoke(null, null);
        }

        /// <summary>A uidisplay authority on the bus (the code's client account) answering each sign-on of the agent with the signons made then.</summary>
        public static ContentManagerService SignOnAuthority(Func<IEnumerable<Signon>> signons)
        {
            var authority = new ContentManagerService("READ_TOKEN_PLACEHOLDER", "WRITE_TOKEN_PLACEHOLDER", "UI_",
                                                      () => new[] { "http://cyvavio.com/wsf/uidisplay#authority" });
            authority.OnMultiSignonData += (request, answer) =>
            {
                var list = new SignonList();
                list.AddRange(signons());
                answer(new MultiSignonResponse { ProfileIdentifier = "e2e-profile", Signons = list }, false);
            };
            return authority;
        }

        /// <summary>An HTTP request to the stand-in (with the caller's cookies: its session); returns the status code.</summary>
        public static int Send(string url, CookieContainer cookies, string method, string body, string contentType, out string answer, out WebHeaderCollection headers)
        {
            return Send(url, cookies, method, body == null ? null : Encoding.UTF8.GetBytes(body), contentType, null, out answer, out headers);
        }

        /// <summary>As above, with a body of bytes and the request headers given (or none).</summary>
        public static int Send(string url, CookieContainer cookies, string method, byte[] body, string contentType, IDictionary<string, string> requestHeaders, out string answer, out WebHeaderCollection headers)
        {
            var request = (HttpWebRequest)WebRequest.Create(url);
            request.Method = method;
            request.CookieContainer = cookies;
            if (requestHeaders != null)
            {
                foreach (var header in requestHeaders) request.Headers[header.Key] = header.Value;
            }
            if (body != null)
            {
                request.ContentType = contentType;
                request.ContentLength = body.Length;
                using (var stream = request.GetRequestStream()) stream.Write(body, 0, body.Length);
            }
            else if (method != "GET")
            {
                request.ContentLength = 0;
            }

            HttpWebResponse response;
            try
            {
                response = (HttpWebResponse)request.GetResponse();
            }
            catch (WebException e)
            {
                response = (HttpWebResponse)e.Response;
            }
            headers = response.Headers;
            using (response)
            using (var reader = new StreamReader(response.GetResponseStream()))
            {
                answer = reader.ReadToEnd();
                return (int)response.StatusCode;
            }
        }
    }
}
