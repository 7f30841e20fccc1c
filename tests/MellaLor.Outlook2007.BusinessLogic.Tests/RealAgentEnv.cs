using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using MellaLor.Tests.Shared;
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
        public static readonly int BusPort = LocalBus.FreePort();
        public static readonly int AdcPort = LocalBus.FreePort();
        private static LocalBus _bus;

        static RealAgentEnv()
        {
            Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", LocalBus.CopyRegistrySeed(Root, BusPort, AdcPort));
            using (Microsoft.Win32.Registry.LocalMachine.OpenSubKey("Software"))
            {
            }

            AppDomain.CurrentDomain.DomainUnload += (sender, e) => Stop();
        }

        /// <summary>
        /// The process's bus, started once: prosody with the accounts of the agent, the authority that
        /// answers its sign-on and the add-in.
        /// </summary>
        public static void StartBus()
        {
            lock (Root)
            {
                if (_bus == null)
                    _bus = new LocalBus(Path.Combine(Root, "bus"), BusPort, ("AGENT_USER_PLACEHOLDER", "AGENT_PASSWORD_PLACEHOLDER"),
                                        ("READ_TOKEN_PLACEHOLDER", "WRITE_TOKEN_PLACEHOLDER"), ("OUTLOOK_USER_PLACEHOLDER", "OUTLOOK_PASSWORD_PLACEHOLDER"));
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
    }
}
