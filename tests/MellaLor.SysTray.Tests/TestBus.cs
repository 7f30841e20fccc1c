using System;
using System.IO;
using System.Text.RegularExpressions;
using MellaLor.Tests.Shared;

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
        private static LocalBus _bus;

        public static readonly string Root = Path.Combine(Path.GetTempPath(), "systray-tests-" + Guid.NewGuid().ToString("N"));
        public static readonly int BusPort = LocalBus.FreePort();
        public static readonly int AdcPort = LocalBus.FreePort();
        public static string AdcUrl => "http://127.0.0.1:" + AdcPort;

        public static void Start()
        {
            lock (_lock)
            {
                if (_bus != null)
                    return;
                // The installed product is a single-registration one (SLWB) in place of the
                // seed's ORION, whose agent side (an aggregator) reports no features: the
                // tray's timer menu needs the time-and-billing feature. Its view product is
                // Firm Central's (FC), a view product 012's sign-on knows.
                var registry = LocalBus.CopyRegistrySeed(Root, BusPort, AdcPort, (file, text) =>
                {
                    if (file.Contains("installedproducts/slwb"))
                    {
                        text = Regex.Replace(text, "(name=\"(ProductFamily|ShortName)\" type=\"string\">)[^<]*", "${1}SLWB");
                        text = Regex.Replace(text, "(name=\"ViewProduct\" type=\"string\">)[^<]*", "${1}FC");
                    }
                    return text;
                }, file => file.Replace("installedproducts/orion", "installedproducts/slwb"));
                Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", registry);
                // The agent's per-user data (its database) apart from other test processes.
                Environment.SetEnvironmentVariable("XDG_DATA_HOME", Path.Combine(Root, "data"));

                // The accounts the code passes to its channels (as run/start-bus.sh registers them).
                var bus = new LocalBus(Path.Combine(Root, "bus"), BusPort, ("AGENT_USER_PLACEHOLDER", "AGENT_PASSWORD_PLACEHOLDER"), ("READ_TOKEN_PLACEHOLDER", "WRITE_TOKEN_PLACEHOLDER"));
                AppDomain.CurrentDomain.ProcessExit += (sender, e) => bus.Dispose();
                AppDomain.CurrentDomain.DomainUnload += (sender, e) => bus.Dispose();
                _bus = bus;
            }
        }

        /// <summary>An account of the tests on this bus (prosodyctl register).</summary>
        public static void Register(string user, string password)
        {
            _bus.Register(user, password);
        }
    }
}
