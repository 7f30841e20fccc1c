using System;
using System.IO;
using ExplorerHost;
using LogicNP.EZNamespaceExtensions;
using MellaLor.ExplorerIntegration.Orion;
using MellaLor.ExplorerIntegration.OverlayIcon;
using MellaLor.ExplorerIntegration.Workbench;
using MellaLor.Utilities.NamespaceExtensions;
using Microsoft.Win32;
using Xunit;

namespace MellaLor.ExplorerIntegration.Tests
{
    [CollectionDefinition("Explorer")]
    public class ExplorerCollection : ICollectionFixture<ExplorerFixture>
    {
    }

    /// <summary>
    /// One Explorer process: Mono's registry pointed at the tests' copy of run/registry (TestEnv) with the
    /// two products installed, the agent played by FakeContentManagerService over a folder of server files,
    /// the extensions registered as the installer does, and the Orion root created by its class id.
    /// The root's local folder ($HOME/&lt;product&gt;) has a name of its own and is removed at the end.
    /// </summary>
    public class ExplorerFixture : IDisposable
    {
        public const string InstalledProducts = @"Software\Minerex West\PA\InstalledProducts";
        public const string OverlayIdentifiers = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Explorer\ShellIconOverlayIdentifiers";

        public readonly string Product = "Explorer Tests " + Guid.NewGuid().ToString("N").Substring(0, 8);
        public readonly string Temp = Path.Combine(Path.GetTempPath(), "ExplorerTests-" + Guid.NewGuid().ToString("N"));
        public readonly StringWriter Output = new StringWriter();

        public ExplorerFixture()
        {
            TestEnv.Init();
            InstallProduct("orion", Product, "Orion");
            InstallProduct("workbench", Product + " WB", "SLWB");

            ServerRoot = Path.Combine(Temp, "server");
            ServerFile(@"Client A/Matter 1/report2.txt", 100);
            ServerFile(@"Client A/Matter 1/report10.txt", 2048);
            Directory.CreateDirectory(Path.Combine(ServerRoot, "Client A/Matter 1/Sub"));
            ServerFile(@"Client A/Matter 2/to-delete.txt", 10);
            ServerFile(@"Client A/Matter 2/keep.txt", 10);
            ServerFile(@"Client A/Matter 2/drag-out.txt", 10);
            Directory.CreateDirectory(Path.Combine(ServerRoot, "Client A/Matter 3"));
            Directory.CreateDirectory(Path.Combine(ServerRoot, "Client B"));

            Service = new FakeContentManagerService(ServerRoot, Product);
            Context.Current = new Context(Service);

            Explorer = new Explorer(Output);
            Explorer.Register(typeof(OrionFolderItemPresenter).Assembly, typeof(WorkbenchFolderItemPresenter).Assembly, typeof(MellaLorOffline).Assembly);
            Root = Explorer.CreateRoot(new Guid(Constants.OrionRootFolderGuid));
        }

        public string ServerRoot { get; private set; }
        public FakeContentManagerService Service { get; private set; }
        public Explorer Explorer { get; private set; }
        public NSEFolder Root { get; private set; }

        public string LocalRoot
        {
            get { return Path.Combine(Constants.RootPathBase, Product); }
        }

        /// <summary>Browses from the root down the given folder names, as a user double-clicks them.</summary>
        public NSEFolder Folder(params string[] names)
        {
            var folder = Root;
            foreach (var name in names)
            {
                var child = Explorer.Browse(folder).Find(i => i.GetDisplayName() == name);
                Assert.NotNull(child);
                folder = Explorer.Navigate(folder, child);
            }

            return folder;
        }

        public string LocalFile(string name, string content)
        {
            var path = Path.Combine(Temp, "local", Guid.NewGuid().ToString("N"), name);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, content);
            return path;
        }

        public void Dispose()
        {
            Context.Current = null;
            TryDelete(LocalRoot);
            TryDelete(Temp);
        }

        private void InstallProduct(string id, string name, string family)
        {
            using (var machine = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32))
            using (var product = machine.CreateSubKey(InstalledProducts + @"\" + id))
            using (var urls = product.CreateSubKey(@"ProductURLs\PROD"))
            {
                product.SetValue("DisplayName", name);
                product.SetValue("LocalDisplayName", name);
                product.SetValue("ProductFamily", family);
                urls.SetValue("ADCURL", TestEnv.AdcUrl);
            }
        }

        private void ServerFile(string path, int size)
        {
            var full = Path.Combine(ServerRoot, path);
            Directory.CreateDirectory(Path.GetDirectoryName(full));
            File.WriteAllBytes(full, new byte[size]);
        }

        private static void TryDelete(string folder)
        {
            try
            {
                if (Directory.Exists(folder))
                {
                    Directory.Delete(folder, true);
                }
            }
            catch (IOException)
            {
            }
        }
    }
}
