using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using System.Threading;
using Xunit;

namespace MellaLor.ExplorerIntegration.Tests
{
    /// <summary>
    /// One registry per process (Mono reads MONO_REGISTRY_PATH once): a temp copy of run/registry whose
    /// bus port and ADCURL are free ports of these tests, so neither meets another process's agent or
    /// web service. The bus (prosody) is started on that port by the real agent's fixture.
    /// </summary>
    internal static class TestEnv
    {
        public static readonly string Root = Path.Combine(Path.GetTempPath(), "ExplorerTests-" + Guid.NewGuid().ToString("N"));
        public static readonly string RunDirectory = FindRunDirectory();
        public static readonly int BusPort = FreePort();
        public static readonly int AdcPort = FreePort();
        private static Bus _bus;

        static TestEnv()
        {
            // The agent's database and upload queue (LocalApplicationData) stay in the tests' folder.
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", Path.Combine(Root, "data"));
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(Root, "config"));
            var seed = Path.Combine(RunDirectory, "registry");
            var registry = Path.Combine(Root, "registry");
            foreach (var file in Directory.GetFiles(seed, "*", SearchOption.AllDirectories))
            {
                var target = Path.Combine(registry, file.Substring(seed.Length + 1));
                Directory.CreateDirectory(Path.GetDirectoryName(target));
                var text = File.ReadAllText(file);
                text = Regex.Replace(text, "(name=\"C2SPort\" type=\"int\">)[0-9]+", "${1}" + BusPort);
                text = Regex.Replace(text, "(name=\"ADCURL\" type=\"string\">http://127\\.0\\.0\\.1:)[0-9]+", "${1}" + AdcPort);
                File.WriteAllText(target, text);
            }

            Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", registry);
            AppDomain.CurrentDomain.DomainUnload += (sender, e) =>
            {
                if (_bus != null) _bus.Dispose();
                try { Directory.Delete(Root, true); } catch (IOException) { } catch (UnauthorizedAccessException) { }
            };
        }

        public static string AdcUrl
        {
            get { return "http://127.0.0.1:" + AdcPort; }
        }

        public static void Init()
        {
        }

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
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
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
    /// agent's, the authority's and the Explorer integration's accounts), on the tests' port and folder.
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
            Run("prosodyctl", "register EXPLORER_USER_PLACEHOLDER localhost EXPLORER_PASSWORD_PLACEHOLDER");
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
