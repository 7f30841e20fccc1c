using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using Xunit;

namespace MellaLor.SysTray.Tests
{
    /// <summary>
    /// The tests' own bus: prosody with the project's configuration (run/prosody/prosody.cfg.lua)
    /// on a free port with its own data folder, and a temp copy of the registry seed (run/registry)
    /// whose Jabber C2SPort is that port and whose installed product's web-service URL (ADCURL) is the port the
    /// in-process web-service stand-in takes. Other processes running the agent on the seed's port
    /// don't meet this one. MONO_REGISTRY_PATH is set here, before anything reads the registry.
    /// </summary>
    public static class TestBus
    {
        private static readonly object _lock = new object();
        private static bool _started;

        public static readonly string Root = Path.Combine(Path.GetTempPath(), "systray-tests-" + Guid.NewGuid().ToString("N"));
        public static readonly int BusPort = FreePort();
        public static readonly int AdcPort = FreePort();
        public static string AdcUrl => "http://127.0.0.1:" + AdcPort;

        private static string BusDirectory => Path.Combine(Root, "bus");
        private static string Config => Path.Combine(Tray.RunDirectory(), "prosody", "prosody.cfg.lua");

        public static void Start()
        {
            lock (_lock)
            {
                if (_started)
                    return;
                var seed = Path.Combine(Tray.RunDirectory(), "registry", "LocalMachine");
                var registry = Path.Combine(Root, "registry");
                foreach (var file in Directory.GetFiles(seed, "values.xml", SearchOption.AllDirectories))
                {
                    // The installed product is a single-registration one (SLWB) in place of the
                    // seed's ORION, whose agent side (an aggregator) reports no features: the
                    // tray's timer menu needs the time-and-billing feature. Its view product is
                    // Firm Central's (FC), a view product 012's sign-on knows.
                    var target = Path.Combine(registry, "LocalMachine", file.Substring(seed.Length + 1).Replace("installedproducts/orion", "installedproducts/slwb"));
                    Directory.CreateDirectory(Path.GetDirectoryName(target));
                    var text = File.ReadAllText(file);
                    if (target.Contains("installedproducts/slwb"))
                    {
                        text = Regex.Replace(text, "(name=\"(ProductFamily|ShortName)\" type=\"string\">)[^<]*", "${1}SLWB");
                        text = Regex.Replace(text, "(name=\"ViewProduct\" type=\"string\">)[^<]*", "${1}FC");
                    }
                    text = Regex.Replace(text, "(name=\"C2SPort\" type=\"int\">)[0-9]+", "${1}" + BusPort);
                    text = Regex.Replace(text, "(name=\"ADCURL\" type=\"string\">)[^<]*", "${1}" + AdcUrl);
                    File.WriteAllText(target, text);
                }
                Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", registry);
                // The agent's per-user data (its database) apart from other test processes.
                Environment.SetEnvironmentVariable("XDG_DATA_HOME", Path.Combine(Root, "data"));

                Directory.CreateDirectory(Path.Combine(BusDirectory, "data"));
                // The accounts the code passes to its channels (as run/start-bus.sh registers them).
                Register("AGENT_USER_PLACEHOLDER", "AGENT_PASSWORD_PLACEHOLDER");
                Register("READ_TOKEN_PLACEHOLDER", "WRITE_TOKEN_PLACEHOLDER");
                Run("prosody", "-D");
                var until = DateTime.Now.AddSeconds(20);
                while (!PortOpen())
                {
                    Assert.True(DateTime.Now < until, "prosody did not open 127.0.0.1:" + BusPort);
                    System.Threading.Thread.Sleep(100);
                }
                AppDomain.CurrentDomain.ProcessExit += (sender, e) => Stop();
                AppDomain.CurrentDomain.DomainUnload += (sender, e) => Stop();
                _started = true;
            }
        }

        /// <summary>An account of the tests on this bus (prosodyctl register).</summary>
        public static void Register(string user, string password)
        {
            Run("prosodyctl", "register " + user + " localhost " + password);
        }

        private static void Stop()
        {
            var pidFile = Path.Combine(BusDirectory, "prosody.pid");
            try
            {
                if (File.Exists(pidFile))
                    Process.GetProcessById(int.Parse(File.ReadAllText(pidFile).Trim())).Kill();
            }
            catch (ArgumentException)
            {
            }
            catch (InvalidOperationException)
            {
            }
        }

        private static void Run(string program, string arguments)
        {
            var start = new ProcessStartInfo(program, "--config \"" + Config + "\" " + arguments) { UseShellExecute = false };
            start.EnvironmentVariables["ELVOLIX_BUS_DIR"] = BusDirectory;
            start.EnvironmentVariables["ELVOLIX_C2S_PORT"] = BusPort.ToString();
            using (var process = Process.Start(start))
            {
                process.WaitForExit();
                Assert.True(process.ExitCode == 0, program + " " + arguments + " failed");
            }
        }

        private static bool PortOpen()
        {
            try
            {
                using (var client = new TcpClient())
                {
                    client.Connect(IPAddress.Loopback, BusPort);
                    return true;
                }
            }
            catch (SocketException)
            {
                return false;
            }
        }

        private static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }
    }
}
