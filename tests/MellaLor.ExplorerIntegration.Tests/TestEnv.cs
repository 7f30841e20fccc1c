using System;
using System.IO;
using MellaLor.Tests.Shared;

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
        public static readonly int BusPort = LocalBus.FreePort();
        public static readonly int AdcPort = LocalBus.FreePort();
        private static LocalBus _bus;

        static TestEnv()
        {
            // The agent's database and upload queue (LocalApplicationData) stay in the tests' folder.
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", Path.Combine(Root, "data"));
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(Root, "config"));
            Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", LocalBus.CopyRegistrySeed(Root, BusPort, AdcPort));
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

        /// <summary>The tests' bus, started once, with the agent's, the authority's and the Explorer integration's accounts.</summary>
        public static void StartBus()
        {
            lock (Root)
            {
                if (_bus == null)
                    _bus = new LocalBus(Path.Combine(Root, "bus"), BusPort, ("AGENT_USER_PLACEHOLDER", "AGENT_PASSWORD_PLACEHOLDER"),
                                        ("READ_TOKEN_PLACEHOLDER", "WRITE_TOKEN_PLACEHOLDER"), ("EXPLORER_USER_PLACEHOLDER", "EXPLORER_PASSWORD_PLACEHOLDER"));
            }
        }
    }
}
