using System;
using System.IO;
using Xunit;

// The tests share process-wide settings (the data folder, the Mono registry, the translations).
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace MellaLor.Utilities.Tests
{
    /// <summary>
    /// Points the per-user data folder (XDG_DATA_HOME), the DPAPI key folder (XDG_CONFIG_HOME) and the
    /// Mono machine registry (MONO_REGISTRY_PATH, read once per process) at a temp folder before first use.
    /// </summary>
    internal static class TestEnv
    {
        public static readonly string Root = Path.Combine(Path.GetTempPath(), "mlu-tests-" + Guid.NewGuid().ToString("N"));

        static TestEnv()
        {
            Directory.CreateDirectory(Root);
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", Path.Combine(Root, "data"));
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(Root, "config"));
            Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", Path.Combine(Root, "registry"));
            // xunit runs the tests in their own AppDomain and unloads it at the end.
            AppDomain.CurrentDomain.DomainUnload += (sender, e) =>
            {
                try { Directory.Delete(Root, true); } catch (IOException) { } catch (UnauthorizedAccessException) { }
            };
        }

        /// <summary>A new empty folder under the test root.</summary>
        public static string NewFolder()
        {
            return Directory.CreateDirectory(Path.Combine(Root, Guid.NewGuid().ToString("N"))).FullName;
        }
    }
}
