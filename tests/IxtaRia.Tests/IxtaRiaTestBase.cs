using System;
using System.IO;
using Microsoft.Win32;
using Xunit;

namespace IxtaRia.Tests
{
    [CollectionDefinition("IxtaRia", DisableParallelization = true)]
    public class IxtaRiaCollection
    {
    }

    /// <summary>
    /// Runs IxtaRia's Program.Main in a temporary folder per test. Mono's machine registry
    /// (MONO_REGISTRY_PATH) points at a temporary folder, set once before the registry is first
    /// opened; HKCU is the test host's own ($HOME from the runsettings) and its profiles key is
    /// cleared around each test. The Windows folders are read from environment variables on every
    /// call, so each test sets them to its own folder.
    /// </summary>
    [Collection("IxtaRia")]
    public abstract class IxtaRiaTestBase : IDisposable
    {
        protected const string ProfilesKeyPath = @"Software\Microsoft\Windows NT\CurrentVersion\Windows Messaging Subsystem\Profiles";
        protected const string MachineEnvironmentKeyPath = @"SYSTEM\CurrentControlSet\Control\Session Manager\Environment";

        private static readonly string s_processRoot = Path.Combine(Path.GetTempPath(), "IxtaRia.Tests-" + Guid.NewGuid().ToString("N"));

        static IxtaRiaTestBase()
        {
            Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", Path.Combine(s_processRoot, "registry"));
        }

        protected readonly string Root;

        protected IxtaRiaTestBase()
        {
            Root = Path.Combine(s_processRoot, Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Root);
            // The profile backup folder is %temp%\Practice Suite ProfileBackup.
            Environment.SetEnvironmentVariable("temp", Path.Combine(Root, "temp"));
            Registry.CurrentUser.DeleteSubKeyTree(ProfilesKeyPath, false);
        }

        protected string Output { get; private set; }

        protected int Run(params string[] args)
        {
            var console = Console.Out;
            var output = new StringWriter();
            Console.SetOut(output);
            try
            {
                return (int)typeof(HKCUMapiRegistryChanger).Assembly.EntryPoint.Invoke(null, new object[] { args });
            }
            finally
            {
                Console.SetOut(console);
                Output = output.ToString();
            }
        }

        public void Dispose()
        {
            Registry.CurrentUser.DeleteSubKeyTree(ProfilesKeyPath, false);
            Directory.Delete(Root, true);
        }
    }
}
