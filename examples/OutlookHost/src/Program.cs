using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using log4net.Config;
using MellaLor.Outlook2007.BusinessLogic;
using MellaLor.Utilities.ElvoLix.ResourceMapping;
using MellaLor.Utilities.Extensions;
using MellaLor.Utilities.Services;
using Microsoft.Office.Interop.Outlook;
using Microsoft.Win32;

namespace OutlookHost
{
    /// <summary>
    /// Runs the Outlook add-in's jobs against the agent over the bus: loads the add-in, waits for it to be
    /// connected, shows the product's store and goes down to a client's two matters (the service's folders
    /// and mails appear, each mail once), selects a mail of the service (it is downloaded), drops a mail
    /// into the matter (it is uploaded), forwards it (it leaves without the product's properties), moves
    /// it to the other matter and deletes it (both on the service too), adds and changes a public contact,
    /// adds a private one and deletes both (each as sent to the service). Prints every step and a line per
    /// job, checked against what the service then lists; exits 1 when a job failed.
    ///
    ///   OutlookHost.exe [--product "Contoso Legal Firm Central"] [--family SLWB] [--wait seconds] [--sign-on token]
    ///
    /// With --sign-on the host answers the agent's sign-on request on the bus with the token, as
    /// the tray does (Examples.AgentSignOn), so the agent signs on without the tray.
    /// When the registry lists no installed product, the one given (default above) is added to it.
    /// </summary>
    public static class Program
    {
        private const string InstalledProducts = @"Software\Minerex West\PA\InstalledProducts";

        [STAThread]
        public static int Main(string[] args)
        {
            try
            {
                return Run(Options(args));
            }
            catch (System.Exception ex)
            {
                Console.Error.WriteLine("OutlookHost stopped: {0}: {1}", ex.GetType().Name, ex.Message);
                Console.Error.WriteLine(ex.StackTrace);
                Environment.Exit(2);
                return 2;
            }
        }

        private static int Run(Dictionary<string, string> options)
        {
            var exeDir = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            XmlConfigurator.Configure(new FileInfo(Path.Combine(exeDir, "OutlookHost.log4net.config")));
            InstallProduct(Option(options, "product", "Contoso Legal Firm Central"), Option(options, "family", "SLWB"));
            var token = Option(options, "sign-on", null);
            var signOn = token == null ? null : Examples.AgentSignOn.Answer(token);

            var output = Console.Out;
            var outlook = new Outlook(output);
            outlook.Start();
            var presenter = outlook.AddIn.Presenter;
            var product = presenter.Products.Values.First();

            var wait = TimeSpan.FromSeconds(int.Parse(Option(options, "wait", "60")));
            if (!outlook.WaitForConnection(wait))
            {
                output.WriteLine("[connection] not connected after {0}s: the agent must be running and signed on. Stores: {1}",
                                 wait.TotalSeconds, string.Join(", ", outlook.Application.Session.Folders.Select(f => f.Name)));
                outlook.Stop();
                return 1;
            }

            output.WriteLine("[presenter] product folders: {0}", string.Join(", ", presenter.ProductFolderPathPresenter.Map.Select(p => p.Key + " -> " + p.Value)));
            output.WriteLine("[presenter] store of {0}: {1}", product.DisplayName, presenter.ProductItemStoreNamePresenter.GetItemStoreNameForProductName(product.DisplayName));

            var failed = new List<string>();
            var stores = presenter.Products.Values.Select(p => @"\\" + presenter.ProductItemStoreNamePresenter.GetItemStoreNameForProductFamily(p.ProductFamily)).ToList();
            var client = stores.SelectMany(s => outlook.ShowFolder(s).Folders).FirstOrDefault(f => f.DefaultItemType == OlItemType.olMailItem && !f.Name.StartsWith("Contacts") && f.Name != "Deleted Items");
            if (client != null)
                outlook.ShowFolder(client.FolderPath);
            var matters = client == null ? new List<MAPIFolder>() : client.Folders.ToList();
            matters.ForEach(m => outlook.ShowFolder(m.FolderPath));
            if (!Job(output, failed, "folder switch: the service shows a client with two matters, each mail of the service once", 0, () =>
                     matters.Count > 1 && matters.All(m => m.Items.OfType<MailItem>().GroupBy(i => i.Subject).All(g => g.Count() == 1))))
            {
                return End(outlook, signOn, failed);
            }

            var matterPath = matters[0].FolderPath;
            var serviceMail = outlook.Folder(matterPath).Items.OfType<MailItem>().FirstOrDefault(m => presenter.IsMetadataBody(m.Body));
            var shown = serviceMail == null ? null : outlook.SelectMail(serviceMail);
            Job(output, failed, "selection: a mail of the service is downloaded", 0, () => shown != null && !presenter.IsMetadataBody(shown.Body));

            var mail = outlook.ReceiveMail("Fees for March", "A Client", "Please find the fees attached.");
            var filed = outlook.DropMail(mail, matterPath);
            var fileName = (string)filed.UserProperties.Find(Presenter.PA_FILENAME).Value;
            Job(output, failed, "drop: the mail is uploaded to " + matterPath, 30, () => OnService(presenter, matterPath, fileName));

            var forward = outlook.Forward(filed, "colleague@example.com");
            Job(output, failed, "send: the forward leaves without the product's properties", 0, () => forward.UserProperties.Find(Presenter.PA_FILENAME) == null);

            var otherPath = matters[1].FolderPath;
            filed = outlook.DropMail(filed, otherPath);
            Job(output, failed, "move: the mail is moved to " + otherPath, 30, () => OnService(presenter, otherPath, fileName) && !OnService(presenter, matterPath, fileName));

            filed.Delete();
            Job(output, failed, "delete: the mail is deleted on the service", 30, () => !OnService(presenter, otherPath, fileName));

            var service = outlook.AddIn.ContentManagerService;
            ResourceMapper mapper;
            var contactsStore = stores.FirstOrDefault(s => service.ContactResourceMappers.TryFindByDisplayPath(presenter.GetAdcPathForContactPath(s + @"\" + Presenter.SlwContactsFolderName, "x"), out mapper));
            if (Job(output, failed, "contacts: a product's contacts are served by the agent (its registry must list a contacts product, e.g. FIRMCENTRAL)", 0, () => contactsStore != null))
            {
                var contact = outlook.AddContact(contactsStore + @"\" + Presenter.SlwContactsFolderName, "Jane Roe", "jane.roe@example.com", "Roe & Co");
                Job(output, failed, "contact add: Jane Roe is on the service, public", 0, () => Cards(service, ContactTypes.Public).Any(c => c.Contains("Jane Roe")));
                outlook.ChangeContact(contact, "Partner");
                Job(output, failed, "contact change: Jane Roe is a Partner on the service", 0, () => Cards(service, ContactTypes.Public).Any(c => c.Contains("Jane Roe") && c.Contains("Partner")));
                var own = outlook.AddContact(contactsStore + @"\" + Presenter.SlwPrivateContactsFolderName, "Pat Lowe", "pat.lowe@example.com", "Lowe Ltd");
                Job(output, failed, "private contact: Pat Lowe is on the service, private", 0, () => Cards(service, ContactTypes.Private).Any(c => c.Contains("Pat Lowe")));
                contact.Delete();
                own.Delete();
                Job(output, failed, "contact delete: Jane Roe and Pat Lowe are off the service", 0, () => !Cards(service, ContactTypes.Both).Any(c => c.Contains("Jane Roe") || c.Contains("Pat Lowe")));
            }

            return End(outlook, signOn, failed);
        }

        /// <summary>Prints the job's result, waiting up to the seconds given for it; a failed job is kept.</summary>
        private static bool Job(TextWriter output, List<string> failed, string job, int seconds, Func<bool> done)
        {
            var until = DateTime.Now.AddSeconds(seconds);
            bool ok;
            while (!(ok = done()) && DateTime.Now < until)
                Thread.Sleep(1000);
            output.WriteLine("[job] {0}: {1}", job, ok ? "ok" : "FAILED");
            if (!ok)
                failed.Add(job);
            return ok;
        }

        private static int End(Outlook outlook, object signOn, List<string> failed)
        {
            outlook.Stop();
            GC.KeepAlive(signOn);
            Console.Out.WriteLine(failed.Count == 0 ? "[result] every job ok" : "[result] failed: " + string.Join("; ", failed));
            return failed.Count == 0 ? 0 : 1;
        }

        /// <summary>Whether the service lists the file in the Outlook folder's matter.</summary>
        private static bool OnService(Presenter presenter, string folderPath, string fileName)
        {
            using (var folder = presenter.GetFolder(folderPath))
                return presenter.GetFolderData(presenter.GetAdcPathForOutlookPath(folder), true, string.Empty).Files.Any(f => f.Name == fileName);
        }

        private static IEnumerable<string> Cards(IContentManagerService service, ContactTypes type)
        {
            DateTime synced;
            return service.GetContactsData(null, type, out synced).Select(c => c.Data);
        }

        /// <summary>Adds the product to the machine's registry (Mono's, a copy) when none is listed.</summary>
        private static void InstallProduct(string displayName, string family)
        {
            using (var machine = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32))
            using (var installed = machine.CreateSubKey(InstalledProducts))
            {
                if (installed.GetSubKeyNames().Length > 0)
                    return;
                using (var product = installed.CreateSubKey("OUTLOOKHOST"))
                {
                    product.SetValue("DisplayName", displayName);
                    product.SetValue("LocalDisplayName", displayName);
                    product.SetValue("ProductFamily", family);
                }
            }
        }

        private static string Option(Dictionary<string, string> options, string name, string fallback)
        {
            string value;
            return options.TryGetValue(name, out value) ? value : fallback;
        }

        private static Dictionary<string, string> Options(string[] args)
        {
            var options = new Dictionary<string, string>();
            for (int i = 0; i + 1 < args.Length; i += 2)
                options[args[i].TrimStart('-')] = args[i + 1];
            return options;
        }
    }
}
