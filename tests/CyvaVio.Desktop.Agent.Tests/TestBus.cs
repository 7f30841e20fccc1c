using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using Xunit;

namespace CyvaVio.Desktop.Agent.Tests
{
    /// <summary>
    /// The bus of this test process: prosody as run/start-bus.sh starts it (run/prosody/prosody.cfg.lua and the
    /// accounts the code uses) but on a free port with its own data folder, and the Mono machine registry
    /// (MONO_REGISTRY_PATH, read once per process) as a temp copy of the seed (run/registry) whose
    /// Jabber C2SPort is that port. Agents other processes run on the seed's port stay out of the tests' room.
    /// The per-user folders (XDG_DATA_HOME, XDG_CONFIG_HOME: the agent's database, caches and user config)
    /// are temp folders too.
    /// </summary>
    public static class TestBus
    {
        public static readonly string RunDirectory = FindRunDirectory();
        public static readonly string Root = Path.Combine(Path.GetTempPath(), "agent-tests-" + Guid.NewGuid().ToString("N"));
        public static readonly int Port = FreePort();

        private static readonly object Lock = new object();
        private static bool _registry;
        private static bool _started;

        /// <summary>Points this process at its own registry copy and per-user folders (once).</summary>
        public static void UseOwnRegistry()
        {
            lock (Lock)
            {
                if (_registry) return;
                _registry = true;
                Directory.CreateDirectory(Root);
                Environment.SetEnvironmentVariable("XDG_DATA_HOME", Path.Combine(Root, "data"));
                Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(Root, "config"));

                var seed = Path.Combine(RunDirectory, "registry");
                var registry = Path.Combine(Root, "registry");
                foreach (var file in Directory.GetFiles(seed, "*", SearchOption.AllDirectories))
                {
                    var target = Path.Combine(registry, file.Substring(seed.Length + 1));
                    Directory.CreateDirectory(Path.GetDirectoryName(target));
                    var text = File.ReadAllText(file);
                    if (file.Replace('\\', '/').EndsWith("pa/jabber/values.xml"))
                    {
                        text = Regex.Replace(text, "(name=\"C2SPort\" type=\"int\">)[0-9]+", "${1}" + Port);
                    }
                    File.WriteAllText(target, text);
                }
                Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", registry);

                AppDomain.CurrentDomain.DomainUnload += (sender, e) => Stop();
            }
        }

        /// <summary>Starts the tests' prosody (once per process) with the accounts the agent and the test clients use.</summary>
        public static void Start()
        {
            UseOwnRegistry();
            lock (Lock)
            {
                if (_started) return;
                Directory.CreateDirectory(Path.Combine(Root, "bus", "data"));
                Prosody("prosodyctl", "register AGENT_USER_PLACEHOLDER localhost AGENT_PASSWORD_PLACEHOLDER");
                Prosody("prosodyctl", "register READ_TOKEN_PLACEHOLDER localhost WRITE_TOKEN_PLACEHOLDER");
                Prosody("prosody", "-D");
                AgentFixture.WaitFor(PortOpen, 20);
                _started = true;
            }
        }

        private static void Stop()
        {
            var pidFile = Path.Combine(Root, "bus", "prosody.pid");
            try
            {
                if (File.Exists(pidFile)) Process.GetProcessById(int.Parse(File.ReadAllText(pidFile).Trim())).Kill();
            }
            catch (ArgumentException)
            {
            }
            try { Directory.Delete(Root, true); } catch (IOException) { } catch (UnauthorizedAccessException) { }
        }

        private static void Prosody(string program, string arguments)
        {
            var config = Path.Combine(RunDirectory, "prosody", "prosody.cfg.lua");
            var start = new ProcessStartInfo(program, "--config \"" + config + "\" " + arguments) { UseShellExecute = false };
            start.EnvironmentVariables["ELVOLIX_BUS_DIR"] = Path.Combine(Root, "bus");
            start.EnvironmentVariables["ELVOLIX_C2S_PORT"] = Port.ToString();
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
                    client.Connect(IPAddress.Loopback, Port);
                    return true;
                }
            }
            catch (SocketException)
            {
                return false;
            }
        }

        public static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        private static string FindRunDirectory([CallerFilePath] string sourceFile = "")
        {
            return Path.GetFullPath(Path.Combine(Path.GetDirectoryName(sourceFile), "..", "..", "run"));
        }
    }
}
