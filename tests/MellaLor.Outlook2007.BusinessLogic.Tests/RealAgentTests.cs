using System;
using System.IO;
using System.Linq;
using System.Net;
using MellaLor.Tests.Shared;
using MellaLor.Utilities.ElvoLix.Contacts;
using MellaLor.Utilities.ElvoLix.Signon;
using MellaLor.Utilities.Services;
using Microsoft.Office.Interop.Outlook;
using Microsoft.Win32;
using Xunit;

namespace MellaLor.Outlook2007.BusinessLogic.Tests
{
    [CollectionDefinition("RealAgent")]
    public class RealAgentCollection : ICollectionFixture<RealAgentFixture>
    {
    }

    /// <summary>
    /// The whole chain on the process's bus (RealAgentEnv): the web-service stand-in (stubs/AdcServer)
    /// at the ADCURL of the installed products ORION (files) and FIRMCENTRAL (contacts), holding a
    /// client folder with a matter; the agent
    /// (011) started in this process, signed on by a uidisplay authority answered here as the tray
    /// answers it; and the stand-in Outlook with the add-in started as Outlook starts it.
    /// </summary>
    public sealed class RealAgentFixture : IDisposable
    {
        public const string Token = "outlook-e2e-token";
        public const string ProductName = "Example Company Orion";
        public const string Store = @"\\" + ProductName;
        public const string Matter = Store + @"\Acme\Lease";
        /// <summary>
        /// A second product on the same service, of a single registration: the agent's ORION aggregator
        /// leaves the contacts collection out, this product serves it.
        /// </summary>
        public const string ContactsProduct = "FIRMCENTRAL";
        public const string ContactsStore = @"\\Firm Central";

        public readonly StringWriter Output = new StringWriter();
        private readonly CookieContainer _cookies = new CookieContainer();
        private readonly ContentManagerService _tray;

        public RealAgentFixture()
        {
            RealAgentEnv.StartBus();
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", Path.Combine(RealAgentEnv.Root, "data"));
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(RealAgentEnv.Root, "config"));
            InstallProducts();

            Server = new AdcServer.AdcService(RealAgentEnv.AdcPort, Path.Combine(RealAgentEnv.Root, "adc"));
            Server.Start();
            Assert.Equal(200, Send("POST", "/Remote/Session/v1/Start", "{\"SignonToken\":\"" + Token + "\",\"SoftwareVersion\":\"1.0\"}"));
            Assert.Equal(201, Send("MKCOL", "/remote/dav/v1/folders/Acme", null));
            Assert.Equal(201, Send("MKCOL", "/remote/dav/v1/folders/Acme/Lease", null));
            Assert.Equal(201, Send("MKCOL", "/remote/dav/v1/folders/Acme/Purchase", null));
            Assert.Equal(201, Send("PUT", "/remote/dav/v1/contacts/John%20Doe.vcf", "BEGIN:VCARD\r\nVERSION:3.0\r\nFN:John Doe\r\nN:Doe;John;;;\r\nX-TRISPUBLIC:True\r\nEND:VCARD\r\n"));

            _tray = RealAgent.SignOnAuthority(() => new[]
            {
                new Signon { GenericProduct = "ORION", RegistrationKey = "registration-1", SignonToken = Token, PrismGuidKey = "PrismGuid", PrismGuid = "5c1d2e3f-4a5b-4c6d-8e7f-90a1b2c3d4e5" },
                new Signon { GenericProduct = ContactsProduct, RegistrationKey = "registration-2", SignonToken = Token, PrismGuidKey = "PrismGuid", PrismGuid = "6d2e3f4a-5b6c-4d7e-8f90-a1b2c3d4e5f6" }
            });
            RealAgent.Call("AgentStart");
            // The add-in keeps the mappers it first gets: it starts once the agent maps both products' collections.
            LocalBus.WaitFor(() =>
            {
                foreach (var cache in new[] { "_folderMappers", "_contactMappers" })
                    typeof(ContentManagerService).GetField(cache, System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).SetValue(_tray, null);
                return _tray.FolderResourceMappers.Any() && _tray.ContactResourceMappers.Any();
            }, 90, "the agent's folder and contacts collections");

            Outlook = new OutlookHost.Outlook(Output);
            Outlook.Start();
            Assert.True(Outlook.WaitForConnection(TimeSpan.FromSeconds(90)), "the add-in did not connect: " + Output);
        }

        public AdcServer.AdcService Server { get; private set; }
        public OutlookHost.Outlook Outlook { get; private set; }

        public AdcServer.Account Account
        {
            get { lock (Server.Store.Lock) return Server.Store.AccountForToken(Token); }
        }

        public void Dispose()
        {
            Outlook.Stop();
            RealAgent.Call("AgentStop");
            Server.Dispose();
        }

        /// <summary>
        /// The seed's product and the contacts product, with their ADCURL at the stand-in, and no other
        /// (the stand-in agent's tests installed theirs).
        /// </summary>
        private static void InstallProducts()
        {
            using (var machine = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32))
            using (var installed = machine.CreateSubKey(@"Software\Minerex West\PA\InstalledProducts"))
            {
                foreach (var other in installed.GetSubKeyNames())
                    installed.DeleteSubKeyTree(other);
                Install(installed, "ORION", ProductName, "Orion", "Orion");
                Install(installed, ContactsProduct, "Contoso Legal Firm Central", "Firm Central", "SLWB");
                installed.Flush();
            }
        }

        private static void Install(RegistryKey installed, string id, string displayName, string localName, string family)
        {
            using (var product = installed.CreateSubKey(id))
            using (var urls = product.CreateSubKey(@"ProductURLs\PROD"))
            {
                product.SetValue("DisplayName", displayName);
                product.SetValue("LocalDisplayName", localName);
                product.SetValue("ProductFamily", family);
                product.SetValue("ShortName", localName);
                product.SetValue("ViewProduct", id);
                urls.SetValue("ADCURL", "http://127.0.0.1:" + RealAgentEnv.AdcPort);
                urls.SetValue("ADCVERSION", "v1");
                // Written now, not by Mono's delayed save while the agent's threads read the products.
                urls.Flush();
                product.Flush();
            }
        }

        public int Send(string method, string path, string body)
        {
            string ignored;
            WebHeaderCollection headers;
            return RealAgent.Send(Server.BaseUrl + path, _cookies, method, body, "application/json", out ignored, out headers);
        }
    }

    /// <summary>
    /// The add-in's jobs through the real chain: stand-in Outlook → add-in → bus → agent → web service.
    /// </summary>
    [Collection("RealAgent")]
    public class RealAgentTests
    {
        private readonly RealAgentFixture _fixture;

        public RealAgentTests(RealAgentFixture fixture)
        {
            _fixture = fixture;
        }

        [Fact]
        public void AMailFiledToAMatter_IsUploadedToTheService()
        {
            _fixture.Outlook.ShowFolder(RealAgentFixture.Store);
            _fixture.Outlook.ShowFolder(RealAgentFixture.Store + @"\Acme");
            _fixture.Outlook.ShowFolder(RealAgentFixture.Matter);
            var mail = _fixture.Outlook.ReceiveMail("Lease terms", "A Client", "The lease runs five years.");
            var fileName = _fixture.Outlook.AddIn.Presenter.CreateFileName("Lease terms", mail.ReceivedTime);

            _fixture.Outlook.DropMail(mail, RealAgentFixture.Matter);

            var onServer = _fixture.Server.Store.DiskPath(_fixture.Account, "Acme/Lease/" + fileName);
            LocalBus.WaitFor(() => File.Exists(onServer), 60, "the mail on the service: " + _fixture.Output);
            LocalBus.WaitFor(() => File.ReadAllText(onServer).Contains("Subject: Lease terms"), 10, "the mail's content on the service");
        }

        [Fact]
        public void AServiceMailSelected_IsShownOnceAndDownloaded()
        {
            Assert.Equal(201, _fixture.Send("PUT", "/remote/dav/v1/folders/Acme/Purchase/Deed.msg", "Subject: Deed\r\nFrom: Seller\r\n\r\nThe deed is signed."));
            _fixture.Outlook.ShowFolder(RealAgentFixture.Store);
            _fixture.Outlook.ShowFolder(RealAgentFixture.Store + @"\Acme");
            var matter = _fixture.Outlook.ShowFolder(RealAgentFixture.Store + @"\Acme\Purchase");

            var shown = matter.Items.OfType<MailItem>().Where(m => m.Subject == "Deed").ToList();
            Assert.Single(shown);
            Assert.Equal("The deed is signed.", _fixture.Outlook.SelectMail(shown[0]).Body);
        }

        /// <summary>Files a new mail in the matter (shown from the store down) and waits for it on the service.</summary>
        private MailItem FiledOnService(string subject, string matter, out string onServer)
        {
            _fixture.Outlook.ShowFolder(RealAgentFixture.Store);
            _fixture.Outlook.ShowFolder(RealAgentFixture.Store + @"\Acme");
            _fixture.Outlook.ShowFolder(RealAgentFixture.Store + @"\Acme\" + matter);
            var mail = _fixture.Outlook.ReceiveMail(subject, "A Client", "About " + subject);
            var name = _fixture.Outlook.AddIn.Presenter.CreateFileName(subject, mail.ReceivedTime);
            var path = _fixture.Server.Store.DiskPath(_fixture.Account, "Acme/" + matter + "/" + name);
            var filed = _fixture.Outlook.DropMail(mail, RealAgentFixture.Store + @"\Acme\" + matter);
            // Uploaded: on the service, and the agent's upload has ended.
            LocalBus.WaitFor(() => File.Exists(path) && _fixture.Output.ToString().Split('\n').Any(l => l.Contains("[upload] " + name) && l.Contains(": Success")), 60, "the mail on the service: " + _fixture.Output);
            onServer = path;
            return filed;
        }

        [Fact]
        public void AFiledMailMovedToAnotherMatter_IsMovedOnTheService()
        {
            string inLease;
            var filed = FiledOnService("Survey", "Lease", out inLease);
            _fixture.Outlook.ShowFolder(RealAgentFixture.Store + @"\Acme\Purchase");

            _fixture.Outlook.DropMail(filed, RealAgentFixture.Store + @"\Acme\Purchase");

            var inPurchase = inLease.Replace("Lease", "Purchase");
            LocalBus.WaitFor(() => File.Exists(inPurchase) && !File.Exists(inLease), 60, "the mail moved on the service: " + _fixture.Output);
        }

        [Fact]
        public void AFiledMailDeletedInOutlook_IsDeletedOnTheService()
        {
            string onServer;
            var filed = FiledOnService("Invoice", "Lease", out onServer);

            filed.Delete();

            LocalBus.WaitFor(() => !File.Exists(onServer), 60, "the mail deleted on the service: " + _fixture.Output);
        }

        [Fact]
        public void AContactAddedInPrivate_IsPrivateOnTheService_AndDeletedInOutlook_IsDeletedThere()
        {
            var contact = _fixture.Outlook.AddContact(RealAgentFixture.ContactsStore + @"\" + Presenter.SlwPrivateContactsFolderName, "Pat Lowe", "pat.lowe@example.com", "Lowe Ltd");
            DateTime synced;
            Assert.Contains(_fixture.Outlook.AddIn.ContentManagerService.GetContactsData(null, ContactTypes.Private, out synced), c => c.Data.Contains("Pat Lowe"));

            contact.Delete();

            lock (_fixture.Server.Store.Lock) Assert.DoesNotContain(_fixture.Account.Contacts, c => c.VCard.Contains("Pat Lowe"));
        }

        [Fact]
        public void AContactOfTheService_DeletedInOutlook_IsDeletedThere()
        {
            var folder = _fixture.Outlook.ShowFolder(RealAgentFixture.ContactsStore + @"\" + Presenter.SlwContactsFolderName);

            folder.Items.OfType<ContactItem>().Single(c => c.FullName == "John Doe").Delete();

            lock (_fixture.Server.Store.Lock) Assert.DoesNotContain(_fixture.Account.Contacts, c => c.VCard.Contains("John Doe"));
        }

        [Fact]
        public void TheFolderPathPresenter_NamesTheProductsFolders()
        {
            // The root the add-in lists on connecting holds the products' folders.
            Assert.Contains(RealAgentFixture.ProductName, _fixture.Outlook.AddIn.Presenter.ProductFolderPathPresenter.Products);
        }

        [Fact]
        public void AContactAddedInOutlook_ReachesTheServicesContacts()
        {
            _fixture.Outlook.AddContact(RealAgentFixture.ContactsStore + @"\" + Presenter.SlwContactsFolderName, "Jane Roe", "jane.roe@example.com", "Roe & Co");

            LocalBus.WaitFor(() =>
            {
                lock (_fixture.Server.Store.Lock) return _fixture.Account.Contacts.Any(c => c.VCard.Contains("Jane Roe") && c.VCard.Contains("jane.roe@example.com"));
            }, 60, "the contact on the service: " + _fixture.Output);
        }
    }
}
