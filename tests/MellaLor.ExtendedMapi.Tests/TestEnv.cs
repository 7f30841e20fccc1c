using System;
using System.IO;
using MellaLor.Tests.Shared;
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
        public static readonly int BusPort = LocalBus.FreePort();
        /// <summary>The port of the web-service stand-in: the ADCURL of the seed's installed product.</summary>
        public static readonly int AdcPort = LocalBus.FreePort();
        private static LocalBus _bus;

        static TestEnv()
        {
            Directory.CreateDirectory(Root);
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", Path.Combine(Root, "data"));
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(Root, "config"));
            // The store takes the product's name after the company prefix (CalendarEventFactory):
            // the installed product's display name carries it, as an installed product's does.
            Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", LocalBus.CopyRegistrySeed(Root, BusPort, AdcPort, (file, text) =>
                text.Replace("name=\"DisplayName\" type=\"string\">Orion<", "name=\"DisplayName\" type=\"string\">Example Company Orion<")));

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
        /// The tests' bus (prosody with the agent's and the store's accounts), started once: the store
        /// stays in the room for the whole run (one store per process), while the agent behind it (the
        /// stand-in or the real one) changes.
        /// </summary>
        public static void StartBus()
        {
            lock (Root)
            {
                if (_bus == null)
                    _bus = new LocalBus(Path.Combine(Root, "bus"), BusPort,
                                        ("AGENT_USER_PLACEHOLDER", "AGENT_PASSWORD_PLACEHOLDER"), ("READ_TOKEN_PLACEHOLDER", "WRITE_TOKEN_PLACEHOLDER"));
            }
        }
    }
}
