using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using ExplorerHost;
using LogicNP.EZNamespaceExtensions;
using MellaLor.ExplorerIntegration.OverlayIcon;
using MellaLor.ExplorerIntegration.Presenters;
using MellaLor.Utilities.ElvoLix.Files;
using MellaLor.Utilities.NamespaceExtensions;
using Microsoft.Win32;
using Xunit;
using OrionSendTo = MellaLor.ExplorerIntegration.Orion.ShellIntegration;

namespace MellaLor.ExplorerIntegration.Tests
{
    /// <summary>
    /// The Explorer jobs of 001-004 as the stand-in Explorer (examples/ExplorerHost) drives them, one
    /// test each, and the rules they rest on.
    /// </summary>
    [Collection("Explorer")]
    public class ExplorerJobTests
    {
        private static readonly TimeSpan Wait = TimeSpan.FromSeconds(20);
        private readonly ExplorerFixture _fixture;

        public ExplorerJobTests(ExplorerFixture fixture)
        {
            _fixture = fixture;
        }

        private static List<string> Names(IEnumerable<NSEItem> items)
        {
            return items.Select(i => i.GetDisplayName()).ToList();
        }

        [Fact]
        public void Registration_WritesTheShellFolderKeysAndPutsTheOverlayHandlerFirst()
        {
            using (var shellFolder = Registry.ClassesRoot.OpenSubKey(@"CLSID\{" + Constants.OrionRootFolderGuid + @"}\ShellFolder"))
            {
                Assert.Equal(375, shellFolder.GetValue("RestrictedAttributes"));
                Assert.Equal(string.Empty, shellFolder.GetValue("PinToNameSpaceTree"));
            }

            using (var hidden = Registry.LocalMachine.OpenSubKey(@"Software\Microsoft\Windows\CurrentVersion\Explorer\HideDesktopIcons\NewStartPanel"))
            {
                Assert.Equal(1, hidden.GetValue("{" + Constants.OrionRootFolderGuid.ToLowerInvariant() + "}"));
            }

            using (var overlays = Registry.LocalMachine.OpenSubKey(ExplorerFixture.OverlayIdentifiers))
            {
                // ForwardOverlayHandlerName gives the name leading spaces, so it sorts before the others.
                // (Mono's registry gives key names in lower case.)
                Assert.Contains(overlays.GetSubKeyNames(), n => n.StartsWith(" ") && n.Trim().Equals("MellaLorOffline", StringComparison.OrdinalIgnoreCase));
            }
        }

        [Fact]
        public void TheRootListsTheServersFolders()
        {
            var children = _fixture.Explorer.Browse(_fixture.Root);

            Assert.Equal(new[] { "Client A", "Client B" }, Names(children));
            Assert.All(children, c => Assert.IsType<Orion.OrionFolderItemPresenter>(c));
            // The root shows only Name and Type, and no error overlay while the agent is connected.
            Assert.Equal(new[] { "Name", "Type" }, _fixture.Root.GetColumns().Select(c => c.Name));
            var overlay = new GetOverlayIconEventArgs();
            _fixture.Root.GetOverlayIcon(overlay);
            Assert.Equal(OverlayIconType.None, overlay.OverlayIconType);
        }

        [Fact]
        public void AFolderListsFoldersFirstAndNamesInNaturalOrder()
        {
            var matter = _fixture.Folder("Client A", "Matter 1");
            var items = _fixture.Explorer.Browse(matter);

            Assert.Equal(new[] { "Sub", "report2.txt", "report10.txt" }, Names(items));
            // Size as text when the view asks for text, as a number otherwise.
            var size = matter.GetColumns().Single(c => c.Name == "Size");
            var asText = new VARIANT { vt = VarType.VT_BSTR };
            var asNumber = new VARIANT { vt = VarType.VT_I8 };
            Assert.True(items[2].GetColumnValueEx(ref asText, size));
            Assert.True(items[2].GetColumnValueEx(ref asNumber, size));
            Assert.Equal("2 KB", asText.Value);
            Assert.Equal(2048L, asNumber.Value);
        }

        [Fact]
        public void OpeningAFileDownloadsItAndHandsItToTheDesktopsOpener()
        {
            var opened = Path.Combine(_fixture.Temp, "opened.log");
            var bin = Directory.CreateDirectory(Path.Combine(_fixture.Temp, "bin")).FullName;
            File.WriteAllText(Path.Combine(bin, "xdg-open"), "#!/bin/sh\necho \"$1\" >> '" + opened + "'\n");
            Environment.SetEnvironmentVariable("PATH", bin + Path.PathSeparator + Environment.GetEnvironmentVariable("PATH"));
            System.Diagnostics.Process.Start("chmod", "755 '" + Path.Combine(bin, "xdg-open") + "'").WaitForExit();

            var matter = _fixture.Folder("Client A", "Matter 1");
            var report = Names(_fixture.Explorer.Browse(matter)).IndexOf("report2.txt");
            var file = (FileItemPresenter)_fixture.Explorer.Browse(matter)[report];
            _fixture.Explorer.Open(matter, file);

            Assert.Equal(100, new FileInfo(file.Model.FullPath).Length);
            var until = DateTime.Now + Wait;
            while (!File.Exists(opened) && DateTime.Now < until)
            {
                System.Threading.Thread.Sleep(100);
            }

            Assert.Equal(file.Model.FullPath, File.ReadAllText(opened).Trim());
        }

        [Fact]
        public void ADroppedFileIsUploadedAndAppearsOnceTheAgentIsDone()
        {
            var sub = _fixture.Folder("Client A", "Matter 1", "Sub");
            Assert.Empty(_fixture.Explorer.Browse(sub));
            var dropped = _fixture.LocalFile("dropped.txt", "new content");

            var effect = _fixture.Explorer.Drop(sub, dropped);

            Assert.Equal(DragDropEffects.Copy, effect);
            var request = _fixture.Service.Sent.Single(r => r.Source == dropped);
            Assert.Equal(FileAction.Upload, request.Action);
            Assert.Equal(_fixture.Product + "/Client A/Matter 1/Sub/dropped.txt", request.Destination.Replace('\\', '/'));
            Assert.Equal(UploadSnapshotAction.NoAction, request.UploadSnapshotAction);
            Assert.True(_fixture.Explorer.WaitForRefresh(sub, Wait), "the folder did not ask for a refresh");
            Assert.Equal(new[] { "dropped.txt" }, Names(_fixture.Explorer.Browse(sub)));
        }

        [Fact]
        public void DropsAreRefusedOnTheRootAndOnAClientFolder()
        {
            var file = _fixture.LocalFile("refused.txt", "x");
            var client = _fixture.Folder("Client B");

            Assert.Equal(DragDropEffects.None, _fixture.Explorer.Drop(_fixture.Root, file));
            Assert.Equal(DragDropEffects.None, _fixture.Explorer.Drop(client, file));
            Assert.DoesNotContain(_fixture.Service.Sent, r => r.Source == file);
        }

        [Fact]
        public void DeleteRemovesTheFileOnlyWhenConfirmed()
        {
            var matter = _fixture.Folder("Client A", "Matter 2");
            var items = _fixture.Explorer.Browse(matter);
            using (var user = new User(_fixture.Output))
            {
                user.MessageBoxAnswer = "No";
                _fixture.Explorer.Delete(matter, items.Single(i => i.GetDisplayName() == "keep.txt"));
                user.MessageBoxAnswer = "Yes";
                _fixture.Explorer.Delete(matter, items.Single(i => i.GetDisplayName() == "to-delete.txt"));

                Assert.Equal(2, user.Dialogs.Count);
            }

            Assert.Equal(new[] { _fixture.Product + "/Client A/Matter 2/to-delete.txt" },
                         _fixture.Service.Deleted.Where(d => d.ResourcePath.EndsWith("delete.txt") || d.ResourcePath.EndsWith("keep.txt"))
                                           .Select(d => d.ResourcePath.Replace('\\', '/')));
            var left = Names(_fixture.Explorer.Browse(matter));
            Assert.DoesNotContain("to-delete.txt", left);
            Assert.Contains("keep.txt", left);
        }

        [Fact]
        public void RenameIsRefusedWithThePermissionMessage()
        {
            var matter = _fixture.Folder("Client A", "Matter 1");
            var file = _fixture.Explorer.Browse(matter).OfType<FileItemPresenter>().First();
            using (var user = new User(_fixture.Output))
            {
                user.MessageBoxAnswer = "OK";

                Assert.False(_fixture.Explorer.Rename(matter, file, "other.txt"));
                Assert.StartsWith("Permission denied: You do not have permission to do this.", user.Dialogs.Single());
            }
        }

        [Fact]
        public void SendToUploadsItsFilesIntoThePickedFolder()
        {
            var matter = _fixture.Folder("Client A", "Matter 3");
            _fixture.Explorer.Browse(matter);
            var one = _fixture.LocalFile("sent-one.txt", "1");
            var two = _fixture.LocalFile("sent-two.txt", "2");
            using (var user = new User(_fixture.Output))
            {
                Assert.Equal(_fixture.Product, _fixture.Explorer.SendToCaption(typeof(OrionSendTo)));
                user.FolderToPick = _fixture.Product + @"\Client A\Matter 3";

                Assert.Equal(DragDropEffects.None, _fixture.Explorer.SendTo(typeof(OrionSendTo), one, two));
            }

            var sent = _fixture.Service.Sent.Where(r => r.Source == one || r.Source == two).ToList();
            Assert.Equal(2, sent.Count);
            Assert.All(sent, r => Assert.Equal(UploadSnapshotAction.Ignore, r.UploadSnapshotAction));
            Assert.True(_fixture.Explorer.WaitForRefresh(matter, Wait), "the folder did not ask for a refresh");
            Assert.Equal(new[] { "sent-one.txt", "sent-two.txt" }, Names(_fixture.Explorer.Browse(matter)));
        }

        [Fact]
        public void SendToWhileOfflineSendsNothing()
        {
            var file = _fixture.LocalFile("offline.txt", "x");
            _fixture.Service.Connected = false;
            try
            {
                using (var user = new User(_fixture.Output))
                {
                    user.MessageBoxAnswer = "OK";
                    _fixture.Explorer.SendTo(typeof(OrionSendTo), file);

                    Assert.Contains("You are offline", user.Dialogs.Single());
                }
            }
            finally
            {
                _fixture.Service.Connected = true;
            }

            Assert.DoesNotContain(_fixture.Service.Sent, r => r.Source == file);
        }

        [Fact]
        public void AFileDraggedOutIsPulledAsAVirtualFileAndAMoveDeletesIt()
        {
            var matter = _fixture.Folder("Client A", "Matter 2");
            var file = _fixture.Explorer.Browse(matter).Single(i => i.GetDisplayName() == "drag-out.txt");

            var data = matter.CreateDataObject(new[] { file });

            var internalDrop = (Dictionary<string, long>)data.GetData("NSEInternalDrop");
            Assert.Equal(10L, internalDrop[((FileItemPresenter)file).Model.FullPath]);
            Assert.Equal("drag-out.txt", data.GetFileDescriptors().Single().FileName);
            Assert.Equal(10, ((Stream)data.GetFileContent(0)).Length);

            // The target moved the file: the source folder deletes it on the server.
            data.PerformedDropEffect = DragDropEffects.Move;
            matter.OnExternalDrop(new NSEDragEventArgs(data, 0, DragDropEffects.Move));
            Assert.Contains(_fixture.Service.Deleted, d => d.ResourcePath.EndsWith("drag-out.txt"));
        }

        [Fact]
        public void TheFolderMenusDefaultVerbBrowsesIntoTheFolder()
        {
            var client = _fixture.Folder("Client A");
            var matter = _fixture.Explorer.Browse(client).OfType<NSEFolder>().First();
            NSEFolder browsedTo = null;
            client.BrowseRequested += (f, child) => browsedTo = child;

            var menu = _fixture.Explorer.ContextMenu(client, matter);
            client.OnExecuteMenuItem(new ExecuteMenuitemsEventArgs(menu.DefaultItem, new NSEItem[] { matter }));

            Assert.Equal("openfolder", menu.DefaultItem.Verb);
            Assert.Same(matter, browsedTo);
        }

        [Fact]
        public void RefreshOnAFolderAndAFileRefreshesTheFolder()
        {
            var matter = _fixture.Folder("Client A", "Matter 1");
            var items = _fixture.Explorer.Browse(matter);
            var sub = (NSEFolder)items.Single(i => i.GetDisplayName() == "Sub");
            var file = items.Single(i => i.GetDisplayName() == "report10.txt");
            _fixture.Explorer.Browse(sub);

            var menu = _fixture.Explorer.ContextMenu(matter, file, sub);
            var refresh = menu.Items.Single(i => i.Verb == "RefreshFolderItem");
            matter.OnExecuteMenuItem(new ExecuteMenuitemsEventArgs(refresh, new[] { file, sub }));

            Assert.True(_fixture.Explorer.WaitForRefresh(sub, Wait), "the selected folder was not refreshed");
        }

        [Fact]
        public void WhileTheAgentIsAwayTheRootShowsTheErrorOverlayAndFoldersListNothing()
        {
            var client = _fixture.Folder("Client A");
            _fixture.Service.Connected = false;
            try
            {
                var overlay = new GetOverlayIconEventArgs();
                _fixture.Root.GetOverlayIcon(overlay);

                Assert.Equal(OverlayIconType.Error, overlay.OverlayIconType);
                Assert.Equal(-103, overlay.IconIndex);
                Assert.Empty(_fixture.Explorer.Browse(client));
            }
            finally
            {
                _fixture.Service.Connected = true;
            }
        }

        [Fact]
        public void TheOverlayHandlerAnswersOnceForTheSystemDriveWhenManyHandlersAreRegistered()
        {
            // More than 15 overlay handlers: the case the handler exists for.
            using (var overlays = Registry.LocalMachine.CreateSubKey(ExplorerFixture.OverlayIdentifiers))
            {
                for (int i = 0; i < 16; i++)
                {
                    overlays.CreateSubKey("OtherHandler" + i).Dispose();
                }
            }

            var answers = _fixture.Explorer.Overlays(typeof(MellaLorOffline), "C:\\", "C:\\", _fixture.LocalRoot);

            Assert.Equal(new[] { true, false, false }, answers);
            Assert.Contains("icon MellaLor.ExplorerIntegration.Icons.dll,-103", _fixture.Output.ToString());
            Assert.Contains("priority 99", _fixture.Output.ToString());
        }
    }
}
