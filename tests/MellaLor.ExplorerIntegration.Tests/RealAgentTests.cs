using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Windows.Forms;
using ExplorerHost;
using LogicNP.EZNamespaceExtensions;
using MellaLor.ExplorerIntegration.Orion;
using MellaLor.ExplorerIntegration.OverlayIcon;
using MellaLor.ExplorerIntegration.Presenters;
using MellaLor.Tests.Shared;
using MellaLor.Utilities.ElvoLix.Signon;
using MellaLor.Utilities.Jabber.Messages;
using MellaLor.Utilities.NamespaceExtensions;
using MellaLor.Utilities.Services;
using Microsoft.Win32;
using Xunit;
using Xunit.Abstractions;
using OrionSendTo = MellaLor.ExplorerIntegration.Orion.ShellIntegration;

// Context.Current is one per process: the stand-in agent's tests first, then the real agent's.
[assembly: TestCollectionOrderer("MellaLor.ExplorerIntegration.Tests.RealAgentLast", "MellaLor.ExplorerIntegration.Tests")]

namespace MellaLor.ExplorerIntegration.Tests
{
    public class RealAgentLast : ITestCollectionOrderer
    {
        public IEnumerable<ITestCollection> OrderTestCollections(IEnumerable<ITestCollection> testCollections)
        {
            return testCollections.OrderBy(c => c.DisplayName == "RealAgent" ? 1 : 0).ThenBy(c => c.DisplayName);
        }
    }

    [CollectionDefinition("RealAgent")]
    public class RealAgentCollection : ICollectionFixture<RealAgentFixture>
    {
    }

    /// <summary>
    /// The whole chain on the tests' bus: the Explorer integration with its own agent client (009
    /// ContentManagerService, made by Context on first use), the agent (011) started in this process and
    /// signed on by a uidisplay authority answered here as the tray answers it, and the web-service
    /// stand-in (stubs/AdcServer) at the installed product's ADCURL, holding two clients' folders.
    /// </summary>
    public sealed class RealAgentFixture : IDisposable
    {
        private const string Token = "explorer-e2e";
        public readonly ContentManagerService Tray;
        private readonly CookieContainer _cookies = new CookieContainer();

        public readonly string Product = "Explorer E2E " + Guid.NewGuid().ToString("N").Substring(0, 8);
        public readonly string Temp = Path.Combine(TestEnv.Root, "real");
        public readonly StringWriter Output = new StringWriter();

        public RealAgentFixture()
        {
            TestEnv.Init();
            TestEnv.StartBus();
            using (var machine = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32))
            using (var product = machine.CreateSubKey(ExplorerFixture.InstalledProducts + @"\orion"))
            {
                product.SetValue("DisplayName", Product);
                product.SetValue("LocalDisplayName", Product);
            }

            Server = new AdcServer.AdcService(TestEnv.AdcPort, Path.Combine(Temp, "adc"));
            Server.Start();
            Assert.Equal(200, Send("POST", "/Remote/Session/v1/Start", "{\"SignonToken\":\"" + Token + "\",\"SoftwareVersion\":\"1.0\"}", "application/json"));
            foreach (var folder in new[] { "Client A", "Client A/Matter 1", "Client A/Matter 2", "Client B" })
            {
                Assert.Equal(201, Send("MKCOL", Dav(folder), null));
            }

            Assert.Equal(201, Send("MKCOL", Dav("Client A/Closed"), "<prop><x-readonly>1</x-readonly></prop>", "text/xml"));
            Assert.Equal(201, Send("PUT", Dav("Client A/Matter 1/report.txt"), "the report", "text/plain"));
            Assert.Equal(201, Send("PUT", Dav("Client A/Matter 2/to-delete.txt"), "old", "text/plain"));
            Assert.Equal(201, Send("PUT", Dav("Client A/Matter 1/to-copy.txt"), "copied", "text/plain"));
            Assert.Equal(201, Send("PUT", Dav("Client A/Matter 1/to-move.txt"), "moved", "text/plain"));

            Tray = RealAgent.SignOnAuthority(() => new[] { new Signon { GenericProduct = "ORION", RegistrationKey = "registration-1", SignonToken = Token, PrismGuidKey = "PrismGuid", PrismGuid = Guid.NewGuid().ToString() } });
            RealAgent.Call("AgentStart");

            Context.Current = null;
            Explorer = new Explorer(Output);
            Explorer.Register(typeof(OrionFolderItemPresenter).Assembly, typeof(MellaLorOffline).Assembly);
            Root = Explorer.CreateRoot(new Guid(Constants.OrionRootFolderGuid));
            LocalBus.WaitFor(() => Context.Current.ContentManagerService.IsConnected, 90, "the agent's sign-on");
        }

        public AdcServer.AdcService Server { get; private set; }
        public Explorer Explorer { get; private set; }
        public NSEFolder Root { get; private set; }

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

        /// <summary>The service's copy of a file, or null when it has none.</summary>
        public string ServerFile(string path)
        {
            string text;
            return Send("GET", Dav(path), null, null, out text) == 200 ? text : null;
        }

        public void Dispose()
        {
            RealAgent.Call("AgentStop");
            Context.Current = null;
            Server.Dispose();
            try { Directory.Delete(Path.Combine(Constants.RootPathBase, Product), true); } catch (IOException) { }
        }

        private static string Dav(string path)
        {
            return "/remote/dav/v1/folders/" + string.Join("/", path.Split('/').Select(Uri.EscapeDataString));
        }

        private int Send(string method, string path, string body, string contentType = "text/plain")
        {
            string ignored;
            return Send(method, path, body, contentType, out ignored);
        }

        private int Send(string method, string path, string body, string contentType, out string answer)
        {
            WebHeaderCollection ignored;
            return RealAgent.Send(Server.BaseUrl + path, _cookies, method, body, contentType, out answer, out ignored);
        }
    }

    /// <summary>The Explorer jobs through the real chain: Explorer host → 009 → bus → agent → web service.</summary>
    [Collection("RealAgent")]
    public class RealAgentTests
    {
        private static readonly TimeSpan Wait = TimeSpan.FromSeconds(60);
        private readonly RealAgentFixture _fixture;

        public RealAgentTests(RealAgentFixture fixture, ITestOutputHelper output)
        {
            _fixture = fixture;
        }

        private static List<string> Names(IEnumerable<NSEItem> items)
        {
            return items.Select(i => i.GetDisplayName()).ToList();
        }

        [Fact]
        public void TheRootListsTheServersFolders()
        {
            Assert.Equal(new[] { "Client A", "Client B" }, Names(_fixture.Explorer.Browse(_fixture.Root)));
        }

        [Fact]
        public void ADroppedFileIsUploadedAndAppears()
        {
            var matter = _fixture.Folder("Client A", "Matter 1");
            var dropped = _fixture.LocalFile("dropped.txt", "new content");

            using (var user = new User(_fixture.Output))
            {
                Assert.Equal(DragDropEffects.Copy, _fixture.Explorer.Drop(matter, dropped));
                Assert.Empty(user.Dialogs);
            }

            Assert.True(_fixture.Explorer.WaitForRefresh(matter, Wait), "the folder did not ask for a refresh");
            Assert.Contains("dropped.txt", Names(_fixture.Explorer.Browse(matter)));
            Assert.Equal("new content", _fixture.ServerFile("Client A/Matter 1/dropped.txt"));
        }

        [Fact]
        public void DeleteRemovesTheFileFromTheService()
        {
            var matter = _fixture.Folder("Client A", "Matter 2");
            var file = _fixture.Explorer.Browse(matter).Single(i => i.GetDisplayName() == "to-delete.txt");
            using (var user = new User(_fixture.Output))
            {
                user.MessageBoxAnswer = "Yes";
                _fixture.Explorer.Delete(matter, file);
            }

            Assert.Null(_fixture.ServerFile("Client A/Matter 2/to-delete.txt"));
            Assert.DoesNotContain("to-delete.txt", Names(_fixture.Explorer.Browse(matter)));
        }

        [Fact]
        public void AFileOpensAfterItsDownload()
        {
            var opened = Path.Combine(_fixture.Temp, "opened.log");
            var bin = Directory.CreateDirectory(Path.Combine(_fixture.Temp, "bin")).FullName;
            File.WriteAllText(Path.Combine(bin, "xdg-open"), "#!/bin/sh\necho \"$1\" >> '" + opened + "'\n");
            System.Diagnostics.Process.Start("chmod", "755 '" + Path.Combine(bin, "xdg-open") + "'").WaitForExit();
            Environment.SetEnvironmentVariable("PATH", bin + Path.PathSeparator + Environment.GetEnvironmentVariable("PATH"));

            var matter = _fixture.Folder("Client A", "Matter 1");
            var file = (FileItemPresenter)_fixture.Explorer.Browse(matter).Single(i => i.GetDisplayName() == "report.txt");
            _fixture.Explorer.Open(matter, file);

            Assert.Equal("the report", File.ReadAllText(file.Model.FullPath));
            LocalBus.WaitFor(() => File.Exists(opened), 20, "the desktop's opener");
            Assert.Equal(file.Model.FullPath, File.ReadAllText(opened).Trim());
        }

        [Theory]
        [InlineData("copy", "to-copy.txt", "copied", "Copy")]
        [InlineData("cut", "to-move.txt", "moved", "Move")]
        public void APastedFileIsCopiedOrMovedIntoTheOtherMatter(string verb, string name, string content, string answer)
        {
            var from = _fixture.Folder("Client A", "Matter 1");
            var file = _fixture.Explorer.Browse(from).Single(i => i.GetDisplayName() == name);
            var to = _fixture.Folder("Client A", "Matter 2");
            _fixture.Explorer.Browse(to);
            using (var user = new User(_fixture.Output))
            {
                user.MoveOrCopyAnswer = answer;
                _fixture.Explorer.Command(from, verb, file);
                _fixture.Explorer.Command(to, "paste");
            }

            LocalBus.WaitFor(() => _fixture.ServerFile("Client A/Matter 2/" + name) != null, 60, "the pasted file on the service");
            Assert.Equal(content, _fixture.ServerFile("Client A/Matter 2/" + name));
            Assert.Equal(verb == "copy" ? content : null, _fixture.ServerFile("Client A/Matter 1/" + name));
            if (verb == "cut")
            {
                Assert.True(_fixture.Explorer.WaitForRefresh(from, Wait), "the folder the file left did not ask for a refresh");
                Assert.DoesNotContain(name, Names(_fixture.Explorer.Browse(from)));
            }
        }

        [Fact]
        public void ADroppedFolderIsCreatedWithItsFiles()
        {
            var matter = _fixture.Folder("Client A", "Matter 2");
            var folder = Path.GetDirectoryName(_fixture.LocalFile("one.txt", "1"));
            File.WriteAllText(Path.Combine(folder, "two.txt"), "2");
            using (new User(_fixture.Output))
            {
                Assert.Equal(DragDropEffects.Copy, _fixture.Explorer.Drop(matter, folder));
            }

            var name = "Client A/Matter 2/" + Path.GetFileName(folder) + "/";
            LocalBus.WaitFor(() => _fixture.ServerFile(name + "one.txt") == "1" && _fixture.ServerFile(name + "two.txt") == "2", 60, "the dropped folder's files on the service");
        }

        [Fact]
        public void AFolderTheServiceRefusesGivesItsReason()
        {
            var messages = new List<string>();
            NotificationProgressHandler progress = (type, name, uid, message) => { if (type == ProgressInformation.ProgressType.Error) lock (messages) messages.Add(message); };
            _fixture.Tray.OnProgressNotification += progress;
            try
            {
                var folder = Path.GetDirectoryName(_fixture.LocalFile("refused.txt", "r"));
                using (new User(_fixture.Output))
                {
                    _fixture.Explorer.Drop(_fixture.Folder("Client A", "Closed"), folder);
                }

                LocalBus.WaitFor(() => { lock (messages) return messages.Count > 0; }, 60, "the failed folder's row");
                lock (messages) Assert.Contains("Client A/Closed is read-only", messages[0]);
            }
            finally
            {
                _fixture.Tray.OnProgressNotification -= progress;
            }
        }

        [Fact]
        public void SendToNamesTheProductTheAgentSignedOnTo()
        {
            // A new Explorer process loads the Send To entry after the agent recorded its products.
            typeof(OrionSendTo).TypeInitializer.Invoke(null, null);
            Assert.Equal(_fixture.Product, OrionSendTo.DisplayName);
        }

        [Fact]
        public void SendToUploadsIntoThePickedFolder()
        {
            var file = _fixture.LocalFile("sent.txt", "sent content");
            using (var user = new User(_fixture.Output))
            {
                user.FolderToPick = _fixture.Product + @"\Client A\Matter 2";
                _fixture.Explorer.SendTo(typeof(OrionSendTo), file);
            }

            LocalBus.WaitFor(() => _fixture.ServerFile("Client A/Matter 2/sent.txt") != null, 60, "the sent file on the service");
            Assert.Equal("sent content", _fixture.ServerFile("Client A/Matter 2/sent.txt"));
        }
    }
}
