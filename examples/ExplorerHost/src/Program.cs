using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using LogicNP.EZNamespaceExtensions;
using log4net.Config;
using MellaLor.ExplorerIntegration.Orion;
using MellaLor.ExplorerIntegration.OverlayIcon;
using MellaLor.ExplorerIntegration.Presenters;
using MellaLor.ExplorerIntegration.Workbench;
using MellaLor.Utilities.NamespaceExtensions;
using OrionSendTo = MellaLor.ExplorerIntegration.Orion.ShellIntegration;
using WorkbenchSendTo = MellaLor.ExplorerIntegration.Workbench.ShellIntegration;

namespace ExplorerHost
{
    /// <summary>
    /// Runs the Explorer integration's jobs against the agent (which must be running, signed on, with
    /// the local web service behind it): registers the extensions, opens the product's root, browses
    /// to a folder that takes files, opens a file, drops a file in, renames, deletes, sends a file
    /// with Send To and asks the overlay handler. Prints every call's answer and a line per job.
    ///
    ///   ExplorerHost.exe [--product DAV|WB] [--folder "Client/Matter"] [--wait seconds] [--sign-on token]
    ///
    /// --sign-on answers the agent's sign-on request with the token, as the tray does (Examples.AgentSignOn).
    /// </summary>
    public static class Program
    {
        private static readonly List<string> Results = new List<string>();

        [STAThread]
        public static int Main(string[] args)
        {
            try
            {
                return Run(Options(args));
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine("ExplorerHost stopped: {0}: {1}", ex.GetType().Name, ex.Message);
                Console.Error.WriteLine(ex.StackTrace);
                Environment.Exit(2);
                return 2;
            }
        }

        private static int Run(Dictionary<string, string> options)
        {
            var exeDir = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            XmlConfigurator.Configure(new FileInfo(Path.Combine(exeDir, "ExplorerHost.log4net.config")));

            var workbench = options.ContainsKey("product") && options["product"].Equals("WB", StringComparison.OrdinalIgnoreCase);
            var wait = TimeSpan.FromSeconds(options.ContainsKey("wait") ? int.Parse(options["wait"]) : 120);
            var output = Console.Out;
            var explorer = new Explorer(output);
            if (options.ContainsKey("sign-on"))
            {
                output.WriteLine("sign-on    answering the agent's sign-on request");
                Examples.AgentSignOn.Answer(options["sign-on"]);
            }

            using (var user = new User(output))
            {
                // What the installer's regasm does (for the product tried: the other one need not be installed).
                explorer.Register(workbench ? typeof(WorkbenchFolderItemPresenter).Assembly : typeof(OrionFolderItemPresenter).Assembly, typeof(MellaLorOffline).Assembly);
                var clsid = new Guid(workbench ? Constants.WorkbenchRootFolderGuid : Constants.OrionRootFolderGuid);
                var roots = explorer.RootsUnderMyComputer();
                output.WriteLine("my computer lists {0}", string.Join(", ", roots.Select(g => g.ToString("B"))));
                Result("register", roots.Contains(clsid));

                // Explorer creates the root by its class id and shows it; the root carries the
                // error overlay until the agent is there.
                var root = explorer.CreateRoot(clsid);
                var until = DateTime.Now + wait;
                output.WriteLine("waiting for the agent (the root shows the error overlay until it is connected)");
                while (Overlay(root) == OverlayIconType.Error && DateTime.Now < until)
                {
                    Thread.Sleep(250);
                }

                explorer.ShowRoot(root);
                Result("show root", Overlay(root) != OverlayIconType.Error);

                // Browse the root and down to a folder that takes files.
                var names = new List<string>();
                var work = options.ContainsKey("folder")
                               ? Walk(explorer, root, options["folder"].Split('/', '\\').Where(n => n.Length > 0), names)
                               : FindDropFolder(explorer, root, 0, names);
                Result("browse", work != null);
                if (work == null)
                {
                    output.WriteLine("no folder that takes files was found under the root");
                    return Finish(output);
                }

                var items = explorer.Browse(work);

                // Open a file (download, then the desktop's opener).
                var file = items.OfType<FileItemPresenter>().FirstOrDefault();
                if (file != null)
                {
                    explorer.Open(work, file);
                    Result("open", File.Exists(file.Model.FullPath));
                }

                // Drop a local file onto the folder; the agent uploads it and the folder asks
                // for its view to be refreshed.
                var stamp = DateTime.Now.ToString("yyyyMMdd-HHmmss");
                var scratch = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "ExplorerHost", stamp)).FullName;
                var dropped = Path.Combine(scratch, "dropped-" + stamp + ".txt");
                File.WriteAllText(dropped, "Dropped on the folder by ExplorerHost at " + DateTime.Now.ToString("o"));
                var effect = explorer.Drop(work, dropped);
                explorer.WaitForRefresh(work, wait);
                var uploaded = Find(explorer.Browse(work), Path.GetFileName(dropped));
                Result("drop upload", effect != DragDropEffects.None && uploaded != null);

                // Rename is refused with a message.
                if (uploaded != null || file != null)
                {
                    user.MessageBoxAnswer = "OK";
                    var renamed = explorer.Rename(work, uploaded ?? file, "renamed.txt");
                    Result("rename refused", !renamed);
                }

                // Delete the uploaded file (the confirmation is answered Yes).
                if (uploaded != null)
                {
                    user.MessageBoxAnswer = "Yes";
                    explorer.Delete(work, uploaded);
                    Result("delete", Find(explorer.Browse(work), uploaded.GetDisplayName()) == null);
                }

                // Send To the product, picking the folder in the dialog.
                var sendToType = workbench ? typeof(WorkbenchSendTo) : typeof(OrionSendTo);
                var caption = explorer.SendToCaption(sendToType);
                user.FolderToPick = string.Join("\\", new[] { caption }.Concat(names));
                var sent = Path.Combine(scratch, "sent-" + stamp + ".txt");
                File.WriteAllText(sent, "Sent to " + caption + " by ExplorerHost at " + DateTime.Now.ToString("o"));
                explorer.SendTo(sendToType, sent);
                explorer.WaitForRefresh(work, wait);
                Result("send to", Find(explorer.Browse(work), Path.GetFileName(sent)) != null);

                // The overlay handler, asked for the system drive and the folders shown.
                explorer.Overlays(typeof(MellaLorOffline), "C:\\", ((FolderItemPresenter)root).Model.FullPath, ((FolderItemPresenter)work).Model.FullPath);

                explorer.CloseView(work);
                explorer.CloseView(root);
                output.WriteLine("dialogs seen: {0}", user.Dialogs.Count);
            }

            return Finish(output);
        }

        private static OverlayIconType Overlay(NSEItem item)
        {
            var e = new GetOverlayIconEventArgs();
            item.GetOverlayIcon(e);
            return e.OverlayIconType;
        }

        /// <summary>Depth-first: the first folder whose attributes say it takes files (FileSystem, not ReadOnly).</summary>
        private static NSEFolder FindDropFolder(Explorer explorer, NSEFolder folder, int depth, List<string> names)
        {
            var children = explorer.Browse(folder);
            foreach (var child in children.OfType<NSEFolder>())
            {
                var attributes = child.GetAttributes(NSEItemAttributes.Folder);
                if ((attributes & NSEItemAttributes.FileSystem) != 0 && (attributes & NSEItemAttributes.ReadOnly) == 0)
                {
                    names.Add(child.GetDisplayName());
                    return explorer.Navigate(folder, child);
                }
            }

            if (depth >= 3)
            {
                return null;
            }

            foreach (var child in children.OfType<NSEFolder>())
            {
                var inner = explorer.Navigate(folder, child);
                if (inner == null)
                {
                    continue;
                }

                names.Add(child.GetDisplayName());
                var found = FindDropFolder(explorer, inner, depth + 1, names);
                if (found != null)
                {
                    return found;
                }

                names.RemoveAt(names.Count - 1);
            }

            return null;
        }

        /// <summary>Down the given folder names, as typed in the address bar.</summary>
        private static NSEFolder Walk(Explorer explorer, NSEFolder root, IEnumerable<string> path, List<string> names)
        {
            var folder = root;
            foreach (var name in path)
            {
                explorer.Browse(folder);
                folder = explorer.Navigate(folder, name);
                if (folder == null)
                {
                    return null;
                }

                names.Add(folder.GetDisplayName());
            }

            return folder;
        }

        private static NSEItem Find(IEnumerable<NSEItem> items, string name)
        {
            return items.FirstOrDefault(i => string.Equals(i.GetDisplayName(), name, StringComparison.OrdinalIgnoreCase));
        }

        private static void Result(string job, bool ok)
        {
            Results.Add(string.Format("{0,-15} {1}", job, ok ? "ok" : "FAILED"));
        }

        private static int Finish(TextWriter output)
        {
            output.WriteLine("--- jobs");
            Results.ForEach(output.WriteLine);
            output.Flush();
            // The bus client keeps threads of its own; the host ends like Explorer's process does.
            Environment.Exit(Results.Any(r => r.EndsWith("FAILED")) ? 1 : 0);
            return 0;
        }

        private static Dictionary<string, string> Options(string[] args)
        {
            var options = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            for (int i = 0; i + 1 < args.Length; i += 2)
            {
                options[args[i].TrimStart('-')] = args[i + 1];
            }

            return options;
        }
    }
}
