using System;
using System.IO;
using MellaLor.Tests.Shared;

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
        public static readonly string Root = Path.Combine(Path.GetTempPath(), "agent-tests-" + Guid.NewGuid().ToString("N"));
        public static readonly int Port = LocalBus.FreePort();

        private static readonly object Lock = new object();
        private static bool _registry;
        private static LocalBus _bus;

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
                // The seed's ADCURL stays: the fixtures that call a web service point it at theirs.
                Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", LocalBus.CopyRegistrySeed(Root, Port, 0));

                AppDomain.CurrentDomain.DomainUnload += (sender, e) => Stop();
            }
        }

        /// <summary>Starts the tests' prosody (once per process) with the accounts the agent and the test clients use.</summary>
        public static void Start()
        {
            UseOwnRegistry();
            lock (Lock)
            {
                if (_bus == null)
                    _bus = new LocalBus(Path.Combine(Root, "bus"), Port, ("AGENT_USER_PLACEHOLDER", "AGENT_PASSWORD_PLACEHOLDER"), ("READ_TOKEN_PLACEHOLDER", "WRITE_TOKEN_PLACEHOLDER"));
            }
        }

        private static void Stop()
        {
            LocalBus.Stop(Path.Combine(Root, "bus"));
            try { Directory.Delete(Root, true); } catch (IOException) { } catch (UnauthorizedAccessException) { }
        }
    }
}
