using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using System.Threading;
using Xunit;
using Xunit.Abstractions;

// The stand-in agent's tests first, then the real agent's (which, once started, stays in the room).
[assembly: TestCollectionOrderer("MellaLor.Outlook2007.BusinessLogic.Tests.RealAgentLast", "MellaLor.Outlook2007.BusinessLogic.Tests")]

namespace MellaLor.Outlook2007.BusinessLogic.Tests
{
    /// <summary>
    /// Orders the collections (RealAgent last) and, before any test runs, gives the whole process its
    /// own registry copy and bus (RealAgentEnv), so neither fixture meets agents of other processes.
    /// </summary>
    public class RealAgentLast : ITestCollectionOrderer
    {
        public IEnumerable<ITestCollection> OrderTestCollections(IEnumerable<ITestCollection> testCollections)
        {
            RealAgentEnv.StartBus();
            return testCollections.OrderBy(c => c.DisplayName == "RealAgent" ? 1 : 0).ThenBy(c => c.DisplayName);
        }
    }

    /// <summary>
    /// Points Mono's machine registry (MONO_REGISTRY_PATH, read once per process) at a copy of the
    /// seed in run/registry whose bus port (Jabber C2SPort) and web-service port (the installed
    /// product's ADCURL) are free ports of this process, and reads it once so that it stays the
    /// process's registry. The bus is prosody as run/start-bus.sh starts it, on that port.
    /// </summary>
    internal static class RealAgentEnv
    {
        public static readonly string Root = Path.Combine(Path.GetTempPath(), "outlook-e2e-" + Guid.NewGuid().ToString("N"));
        public static readonly string RunDirectory = FindRunDirectory();
        public static readonly int BusPort = FreePort();
        public static readonly int AdcPort = FreePort();
        private static Bus _bus;

        static RealAgentEnv()
        {
            var seed = Path.Combine(RunDirectory, "registry", "LocalMachine");
            var registry = Path.Combine(Root, "registry");
            foreach (var file in Directory.GetFiles(seed, "values.xml", SearchOption.AllDirectories))
            {
                var target = Path.Combine(registry, "LocalMachine", file.Substring(seed.Length + 1));
                Directory.CreateDirectory(Path.GetDirectoryName(target));
                var text = File.ReadAllText(file);
                text = Regex.Replace(text, "(name=\"C2SPort\" type=\"int\">)[0-9]+", "${1}" + BusPort);
                text = Regex.Replace(text, "(name=\"ADCURL\" type=\"string\">http://127\\.0\\.0\\.1:)[0-9]+", "${1}" + AdcPort);
                File.WriteAllText(target, text);
            }
            Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", registry);
            using (Microsoft.Win32.Registry.LocalMachine.OpenSubKey("Software"))
            {
            }

            AppDomain.CurrentDomain.DomainUnload += (sender, e) => Stop();
        }

        /// <summary>The process's bus, started once.</summary>
        public static void StartBus()
        {
            lock (Root)
            {
                if (_bus == null) _bus = new Bus();
            }
        }

        public static void Stop()
        {
            lock (Root)
            {
                if (_bus != null) _bus.Dispose();
                _bus = null;
            }
            try { Directory.Delete(Root, true); } catch (IOException) { } catch (UnauthorizedAccessException) { }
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

        /// <summary>
        /// prosody with run/prosody/prosody.cfg.lua and the accounts of the agent, the authority that
        /// answers its sign-on and the add-in, on the process's port and data folder.
        /// </summary>
        private sealed class Bus : IDisposable
        {
            private readonly string _directory = Path.Combine(Root, "bus");
            private readonly string _config = Path.Combine(RunDirectory, "prosody", "prosody.cfg.lua");

            public Bus()
            {
                Directory.CreateDirectory(Path.Combine(_directory, "data"));
                Run("prosodyctl", "register AGENT_USER_PLACEHOLDER localhost AGENT_PASSWORD_PLACEHOLDER");
                Run("prosodyctl", "register READ_TOKEN_PLACEHOLDER localhost WRITE_TOKEN_PLACEHOLDER");
                Run("prosodyctl", "register OUTLOOK_USER_PLACEHOLDER localhost OUTLOOK_PASSWORD_PLACEHOLDER");
                Run("prosody", "-D");
                WaitFor(PortOpen, 20, "prosody on 127.0.0.1:" + BusPort);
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
        }
    }
}
