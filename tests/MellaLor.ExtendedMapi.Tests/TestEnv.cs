using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using System.Threading;
using Xunit;

// One store per process (ProductLoader keeps one connection): the tests run one after another.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace MellaLor.ExtendedMapi.Tests
{
    /// <summary>
    /// Points the per-user data folder (XDG_DATA_HOME: the store's Outlook data folder, which the
    /// store empties) and the Mono machine registry (MONO_REGISTRY_PATH, read once per process) at a
    /// temp folder before first use. The registry is the project's seed with a bus port of its own,
    /// so the tests' bus doesn't meet an agent another process runs on the seed's port.
    /// </summary>
    internal static class TestEnv
    {
        public static readonly string Root = Path.Combine(Path.GetTempPath(), "mapi-tests-" + Guid.NewGuid().ToString("N"));
        public static readonly string RunDirectory = FindRunDirectory();
        public static readonly int BusPort = FreePort();
        /// <summary>The port of the web-service stand-in: the ADCURL of the seed's installed product.</summary>
        public static readonly int AdcPort = FreePort();
        private static Bus _bus;

        static TestEnv()
        {
            Directory.CreateDirectory(Root);
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", Path.Combine(Root, "data"));
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(Root, "config"));

            var seed = Path.Combine(RunDirectory, "registry", "LocalMachine");
            var registry = Path.Combine(Root, "registry");
            foreach (var file in Directory.GetFiles(seed, "values.xml", SearchOption.AllDirectories))
            {
                var target = Path.Combine(registry, "LocalMachine", file.Substring(seed.Length + 1));
                Directory.CreateDirectory(Path.GetDirectoryName(target));
                var text = File.ReadAllText(file);
                if (file.Replace('\\', '/').EndsWith("pa/jabber/values.xml"))
                {
                    text = System.Text.RegularExpressions.Regex.Replace(text, "(name=\"C2SPort\" type=\"int\">)[0-9]+", "${1}" + BusPort);
                }
                // The store takes the product's name after the company prefix (CalendarEventFactory):
                // the installed product's display name carries it, as an installed product's does.
                text = text.Replace("name=\"DisplayName\" type=\"string\">Orion<", "name=\"DisplayName\" type=\"string\">Example Company Orion<");
                text = System.Text.RegularExpressions.Regex.Replace(text, "(name=\"ADCURL\" type=\"string\">http://127\\.0\\.0\\.1:)[0-9]+", "${1}" + AdcPort);
                File.WriteAllText(target, text);
            }
            Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", registry);

            AppDomain.CurrentDomain.DomainUnload += (sender, e) =>
            {
                if (_bus != null) _bus.Dispose();
                try { Directory.Delete(Root, true); } catch (IOException) { } catch (UnauthorizedAccessException) { }
            };
        }

        public static void Init()
        {
        }

        /// <summary>
        /// The tests' bus, started once: the store stays in the room for the whole run (one store
        /// per process), while the agent behind it (the stand-in or the real one) changes.
        /// </summary>
        public static void StartBus()
        {
            lock (Root)
            {
                if (_bus == null) _bus = new Bus();
            }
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

        private static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint) listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        private static string FindRunDirectory([CallerFilePath] string sourceFile = "")
        {
            return Path.GetFullPath(Path.Combine(Path.GetDirectoryName(sourceFile), "..", "..", "run"));
        }
    }

    /// <summary>
    /// The bus server as run/start-bus.sh starts it (prosody with run/prosody/prosody.cfg.lua, the
    /// agent's and the store's accounts), but on the tests' own port and data folder.
    /// </summary>
    internal sealed class Bus : IDisposable
    {
        private readonly string _directory = Path.Combine(TestEnv.Root, "bus");
        private readonly string _config = Path.Combine(TestEnv.RunDirectory, "prosody", "prosody.cfg.lua");

        public Bus()
        {
            Directory.CreateDirectory(Path.Combine(_directory, "data"));
            Run("prosodyctl", "register AGENT_USER_PLACEHOLDER localhost AGENT_PASSWORD_PLACEHOLDER");
            Run("prosodyctl", "register READ_TOKEN_PLACEHOLDER localhost WRITE_TOKEN_PLACEHOLDER");
            Run("prosody", "-D");
            TestEnv.WaitFor(PortOpen, 20, "prosody on 127.0.0.1:" + TestEnv.BusPort);
        }

        public void Dispose()
        {
            var pidFile = Path.Combine(_directory, "prosody.pid");
            if (!File.Exists(pidFile))
                return;
            try
            {
                Process.GetProcessById(int.Parse(File.ReadAllText(pidFile).Trim())).Kill();
            }
            catch (ArgumentException)
            {
            }
        }

        private void Run(string program, string arguments)
        {
            var start = new ProcessStartInfo(program, "--config \"" + _config + "\" " + arguments) { UseShellExecute = false };
            start.EnvironmentVariables["ELVOLIX_BUS_DIR"] = _directory;
            start.EnvironmentVariables["ELVOLIX_C2S_PORT"] = TestEnv.BusPort.ToString();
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
                    client.Connect(IPAddress.Loopback, TestEnv.BusPort);
                    return true;
                }
            }
            catch (SocketException)
            {
                return false;
            }
        }
    }
}
