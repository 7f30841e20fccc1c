using System;
using System.Collections;
using System.Configuration.Install;
using System.IO;
using Microsoft.Win32;
using Xunit;

namespace MellaLor.Install.Tests
{
    /// <summary>
    /// Mono keeps HKEY_CLASSES_ROOT in its machine registry (MONO_REGISTRY_PATH, set once before
    /// the registry is first opened) and reads the desktop folder from XDG_DESKTOP_DIR on each call.
    /// Only the Orion (Concourse) namespace extension is registered here. Parameters are given
    /// without the leading slash and in lower case: Mono's InstallContext keeps the slash in the
    /// key and lower-cases the whole argument.
    /// </summary>
    public class ScriptsInstallerTests : IDisposable
    {
        private const string OrionRootFolderGuid = "669B98C1-856B-4825-877E-8AAA005B4D9A";
        private const string WorkbenchRootFolderGuid = "EB9113A1-603E-419B-9018-D89D5A3C0D02";

        private static readonly string s_processRoot = Path.Combine(Path.GetTempPath(), "MellaLor.Install.Tests-" + Guid.NewGuid().ToString("N"));

        static ScriptsInstallerTests()
        {
            Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", Path.Combine(s_processRoot, "registry"));
            Registry.ClassesRoot.CreateSubKey(@"CLSID\{" + OrionRootFolderGuid + "}").Dispose();
        }

        private readonly string _desktop;

        public ScriptsInstallerTests()
        {
            _desktop = Path.Combine(s_processRoot, Guid.NewGuid().ToString("N"), "Desktop");
            Directory.CreateDirectory(_desktop);
            Environment.SetEnvironmentVariable("XDG_DESKTOP_DIR", _desktop);
        }

        [Fact]
        public void InstallCommitAndUninstall_CreateTheShortcutToTheRegisteredRootAndDeleteIt()
        {
            var orionShortcut = Path.Combine(_desktop, "concourse.{" + OrionRootFolderGuid + "}");
            var workbenchShortcut = Path.Combine(_desktop, "concourse.{" + WorkbenchRootFolderGuid + "}");
            var state = new Hashtable();

            using (var installer = new ScriptsInstaller { Context = new InstallContext(null, new[] { "CreateShortcuts", "NseLabel=concourse" }) })
            {
                installer.Install(state);
                Assert.True(Directory.Exists(orionShortcut));

                installer.Commit(state);
                Assert.True(Directory.Exists(orionShortcut));
                Assert.False(Directory.Exists(workbenchShortcut));
            }

            using (var installer = new ScriptsInstaller { Context = new InstallContext(null, new[] { "DeleteShortcuts", "NseLabel=concourse" }) })
            {
                installer.Uninstall(state);
            }

            Assert.Empty(Directory.GetFileSystemEntries(_desktop));
        }

        [Fact]
        public void Install_CreateShortcutsWithoutLabel_FailsTheInstall()
        {
            using (var installer = new ScriptsInstaller { Context = new InstallContext(null, new[] { "CreateShortcuts" }) })
            {
                Assert.Throws<ArgumentException>(() => installer.Install(new Hashtable()));
            }

            Assert.Empty(Directory.GetFileSystemEntries(_desktop));
        }

        public void Dispose()
        {
            Directory.Delete(Path.GetDirectoryName(_desktop), true);
        }
    }
}
