using System;
using System.IO;
using Xunit;

// The sign-on tests share process-wide state (the Mono registry, the resources of 012, WinForms).
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace System.Runtime.CompilerServices
{
    [AttributeUsage(AttributeTargets.Method)]
    internal sealed class ModuleInitializerAttribute : Attribute
    {
    }
}

namespace CyvaVio.DesktopCosi.Tests
{
    /// <summary>
    /// Points the Mono machine registry (MONO_REGISTRY_PATH, read at the first registry use of the
    /// process, which the OnePass host setting makes) and the DPAPI key folder (XDG_CONFIG_HOME) at a
    /// temp folder, when the test assembly loads, before any test runs.
    /// </summary>
    internal static class TestEnv
    {
        public static string Root { get; private set; }

        [System.Runtime.CompilerServices.ModuleInitializer]
        internal static void Init()
        {
            Root = Path.Combine(Path.GetTempPath(), "cosi-tests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Root);
            Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", Path.Combine(Root, "registry"));
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(Root, "config"));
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
