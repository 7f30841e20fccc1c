using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using log4net.Config;
using MellaLor.Outlook2007.BusinessLogic;
using MellaLor.Utilities.Services;
using Microsoft.Office.Interop.Outlook;
using Microsoft.Win32;

namespace OutlookHost
{
    /// <summary>
    /// Runs the Outlook add-in's jobs against the agent over the bus: loads the add-in, waits for it to be
    /// connected, shows the product's store and goes down to a matter (the service's folders and mails
    /// appear), drops a mail into the matter (it is uploaded), selects a mail of the service (it is
    /// downloaded), adds and changes a contact in the public contacts folder (it is sent), and forwards
    /// the filed mail (it leaves without the product's properties). Prints every step.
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
            var store = @"\\" + presenter.ProductItemStoreNamePresenter.GetItemStoreNameForProductFamily(product.ProductFamily);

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

            var root = outlook.ShowFolder(store);
            var client = root.Folders.FirstOrDefault(f => f.DefaultItemType == OlItemType.olMailItem && !f.Name.StartsWith("Contacts") && f.Name != "Deleted Items");
            MAPIFolder matter = null;
            if (client != null)
            {
                outlook.ShowFolder(client.FolderPath);
                matter = client.Folders.FirstOrDefault();
            }

            if (matter != null)
            {
                var matterPath = matter.FolderPath;
                outlook.ShowFolder(matterPath);
                var mail = outlook.ReceiveMail("Fees for March", "A Client", "Please find the fees attached.");
                var filed = outlook.DropMail(mail, matterPath);
                Thread.Sleep(2000);

                var serviceMail = outlook.Folder(matterPath).Items.OfType<MailItem>().FirstOrDefault(m => presenter.IsMetadataBody(m.Body));
                if (serviceMail != null)
                    outlook.SelectMail(serviceMail);
                else
                    output.WriteLine("[selection] the matter holds no mail of the service to download");

                outlook.Forward(filed, "colleague@example.com");
            }
            else
            {
                output.WriteLine("[folder switch] the service shows no matter under {0}", store);
            }

            var contacts = store + @"\" + Presenter.SlwContactsFolderName;
            if (outlook.Folder(contacts) != null)
            {
                output.WriteLine("[contacts] {0} holds: {1}", contacts, string.Join(", ", outlook.Folder(contacts).Items.OfType<ContactItem>().Select(c => c.FullName)));
                var contact = outlook.AddContact(contacts, "Jane Roe", "jane.roe@example.com", "Roe & Co");
                outlook.ChangeContact(contact, "Partner");
            }

            outlook.Stop();
            GC.KeepAlive(signOn);
            return 0;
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
