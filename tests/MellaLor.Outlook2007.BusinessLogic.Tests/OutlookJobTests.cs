using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using MellaLor.Outlook2007.BusinessLogic.Enumerations;
using MellaLor.Outlook2007.BusinessLogic.Interfaces;
using MellaLor.Outlook2007.Wrappers;
using MellaLor.Utilities.ElvoLix.Contacts;
using MellaLor.Utilities.ElvoLix.Files;
using MellaLor.Utilities.ElvoLix.Notifications;
using MellaLor.Utilities.Jabber.Messages;
using Microsoft.Office.Interop.Outlook;
using Xunit;

namespace MellaLor.Outlook2007.BusinessLogic.Tests
{
    /// <summary>
    /// The Presenter's jobs as the add-in runs them in the stand-in Outlook, started as Outlook starts
    /// it and talking over the bus to the agent (FakeAgent), one test each.
    /// </summary>
    [Collection("Outlook")]
    public class OutlookJobTests
    {
        private readonly OutlookFixture _fixture;

        public OutlookJobTests(OutlookFixture fixture)
        {
            _fixture = fixture;
        }

        private Presenter Presenter
        {
            get { return _fixture.Presenter; }
        }

        /// <summary>Shows each folder from the store down to the path (as a user clicks down), and gives the last.</summary>
        private MAPIFolder Open(string path)
        {
            MAPIFolder folder;
            var names = path.Substring(OutlookFixture.Store.Length).Split(new[] { '\\' }, StringSplitOptions.RemoveEmptyEntries);
            var current = OutlookFixture.Store;
            folder = _fixture.Outlook.ShowFolder(current);
            foreach (var name in names)
                folder = _fixture.Outlook.ShowFolder(current += @"\" + name);
            return folder;
        }

        private static List<string> Names(MAPIFolder folder)
        {
            return folder.Folders.Select(f => f.Name).ToList();
        }

        [Fact]
        public void Start_GivesTheProductItsStoreWithContactsFolders_NamedOnlineOnceConnected()
        {
            var store = _fixture.Outlook.Folder(OutlookFixture.Store);

            Assert.NotNull(store);
            Assert.Contains("Contacts - Public", Names(store));
            Assert.Contains("Contacts - Private", Names(store));
            Assert.True(Presenter.IsConnected);
            Assert.True(Presenter.SLWRootFolderExists);
            Assert.Equal("Firm Central", Presenter.SLWRootFolderName);
            using (var root = Presenter.SLWRootFolder)
            {
                Assert.Equal(OutlookFixture.Store, root.FolderPath);
                Assert.True(root.IsTrFolder && root.IsRoot && root.IsReadOnly);
            }
        }

        [Fact]
        public void AFolderSwitch_ShowsTheServicesFoldersAndMails_LeavingOutBackups()
        {
            var matter = Open(OutlookFixture.Matter);

            Assert.Contains("Client A", Names(_fixture.Outlook.Folder(OutlookFixture.Store)));
            Assert.Contains("Client B", Names(_fixture.Outlook.Folder(OutlookFixture.Store)));

            Assert.DoesNotContain("Backup", Names(matter));
            var letter = matter.Items.OfType<MailItem>().Single(m => m.Subject == "Engagement letter");
            Assert.True(Presenter.IsMetadataBody(letter.Body) || letter.Body.StartsWith("Dear client"));
            Assert.Equal("Engagement letter.msg", letter.UserProperties.Find(Presenter.PA_FILENAME).Value);
            using (var client = Presenter.GetFolder(OutlookFixture.Store + @"\Client%20A"))
            using (var matterFolder = Presenter.GetFolder(OutlookFixture.Matter))
            {
                Assert.True(client.IsClient && client.IsReadOnly);
                Assert.True(matterFolder.IsMatter && !matterFolder.IsReadOnly);
                Assert.Equal("Client A", matterFolder.ClientName);
            }
        }

        [Fact]
        public void AMailDroppedIntoAMatter_IsFiledAndUploadedThroughTheBus()
        {
            Open(OutlookFixture.Matter);
            var uploads = new ConcurrentQueue<string>();
            Presenter.UploadStatusChangedHandler onUpload = (local, web, status, action, source, destination) => uploads.Enqueue(web + "|" + status);
            Presenter.OnUploadStatusChanged += onUpload;
            try
            {
                var mail = _fixture.Outlook.ReceiveMail("Fees for March", "A Client", "Please find the fees attached.");
                var fileName = Presenter.CreateFileName("Fees for March", mail.ReceivedTime);
                var filed = _fixture.Outlook.DropMail(mail, OutlookFixture.Matter);

                var destination = OutlookFixture.ProductName + @"\Client A\Matter 1\" + fileName;
                Assert.Equal(fileName, filed.UserProperties.Find(Presenter.PA_FILENAME).Value);
                Assert.Equal(OutlookFixture.Matter, filed.UserProperties.Find(Presenter.PA_SOURCE_LOCATION).Value);
                // The agent is sent the resource path (the collection UID first) and names it in its upload messages.
                destination = _fixture.Agent.ResourcePath(destination);
                Assert.Contains(_fixture.Agent.Got<FileOrFolderUploadRequest>().SelectMany(r => r.MoveRequests), r => r.Destination == destination);
                Assert.Contains("Subject: Fees for March", File.ReadAllText(_fixture.Agent.ServerPath(destination)));
                OutlookFixture.WaitFor(() => uploads.Contains(destination + "|" + ProgressInformation.ProgressType.Success));
            }
            finally
            {
                Presenter.OnUploadStatusChanged -= onUpload;
            }
        }

        [Fact]
        public void AMailDroppedIntoASubFolderOfAMatter_StaysLocal()
        {
            Open(OutlookFixture.Store + @"\Client A\Matter 2");
            var pleadings = OutlookFixture.Store + @"\Client A\Matter 2\Pleadings";
            var before = _fixture.Agent.Got<FileOrFolderUploadRequest>().Count;

            var filed = _fixture.Outlook.DropMail(_fixture.Outlook.ReceiveMail("Draft pleading", "A Client", "Draft."), pleadings);

            Assert.Null(filed.UserProperties.Find(Presenter.PA_FILENAME));
            Assert.Equal(before, _fixture.Agent.Got<FileOrFolderUploadRequest>().Count);
            using (var folder = Presenter.GetFolder(pleadings))
            {
                Assert.False(Presenter.ItemAllowedInFolder(ItemType.Mail, folder));
            }
        }

        [Fact]
        public void SelectingAMailOfTheService_DownloadsItInItsPlace()
        {
            var matter = Open(OutlookFixture.Matter);
            var letter = matter.Items.OfType<MailItem>().Single(m => m.Subject == "Engagement letter");

            var shown = _fixture.Outlook.SelectMail(letter);

            Assert.Equal("Dear client, we are engaged.", shown.Body);
            Assert.Equal("Firm", shown.SenderName);
            Assert.Equal("Engagement letter.msg", shown.UserProperties.Find(Presenter.PA_FILENAME).Value);
            Assert.Single(matter.Items.OfType<MailItem>(), m => m.Subject == "Engagement letter");
            Assert.Contains(_fixture.Agent.Got<FileDownloadRequest>(), r => r.Source == @"\WB-folders\Client A\Matter 1\Engagement letter.msg");
        }

        [Fact]
        public void InOutlookAfter2007_AMailOfTheServiceIsDownloadedAsANewMail_AndItsStandInDeleted()
        {
            var matter = Open(OutlookFixture.Store + @"\Client A\Matter 2");
            var report = matter.Items.OfType<MailItem>().Single(m => m.Subject == "Status report");
            var version = _fixture.Outlook.Application.Version;
            _fixture.Outlook.Application.Version = "14.0.7268.5000";
            try
            {
                var shown = _fixture.Outlook.SelectMail(report);

                Assert.Equal("The matter is on track.", shown.Body);
                Assert.NotSame(report, shown);
                Assert.Equal("Status report.msg", shown.UserProperties.Find(Presenter.PA_FILENAME).Value);
                Assert.Single(matter.Items.OfType<MailItem>(), m => m.Subject == "Status report");
                Assert.Contains(_fixture.Outlook.Folder(OutlookFixture.Store + @"\Deleted Items").Items.OfType<MailItem>(), m => m == report);
            }
            finally
            {
                _fixture.Outlook.Application.Version = version;
            }
        }

        [Fact]
        public void Contacts_OfTheServiceComeIntoTheContactsFolders_AndANewOrChangedOneIsSent()
        {
            var publicContacts = _fixture.Outlook.Folder(OutlookFixture.Store + @"\Contacts - Public");
            var privateContacts = _fixture.Outlook.Folder(OutlookFixture.Store + @"\Contacts - Private");
            var john = publicContacts.Items.OfType<ContactItem>().Single(c => c.FullName == "John Doe");
            Assert.Equal("john@doe.example", john.Email1Address);
            Assert.Equal("srv-1", john.UserProperties.Find(Presenter.PA_UID).Value);
            Assert.Contains(privateContacts.Items.OfType<ContactItem>(), c => c.FullName == "Pat Private");

            var jane = _fixture.Outlook.AddContact(OutlookFixture.Store + @"\Contacts - Public", "Jane Roe", "jane.roe@example.com", "Roe & Co");
            // The add-in sends the resource path: the contacts collection's UID (the fake agent's "/contacts/"), then the card.
            Assert.Contains(_fixture.Agent.Got<ContactSendRequest>(), r => r.Destination == @"/contacts/\Jane Roe.vcf");
            Assert.Contains("X-TRISPUBLIC:True", _fixture.Agent.Contacts["Jane Roe.vcf"]);
            var uid = (string)jane.UserProperties.Find(Presenter.PA_UID).Value;
            Assert.False(string.IsNullOrEmpty(uid));

            _fixture.Outlook.ChangeContact(jane, "Partner");
            Assert.Contains("TITLE:Partner", _fixture.Agent.Contacts["Jane Roe.vcf"]);
            Assert.Contains("X-UID:" + uid, _fixture.Agent.Contacts["Jane Roe.vcf"]);
        }

        [Fact]
        public void ForwardingAFiledMail_SendsItWithoutTheProductsProperties()
        {
            Open(OutlookFixture.Matter);
            var filed = _fixture.Outlook.DropMail(_fixture.Outlook.ReceiveMail("Invoice 7", "A Client", "Invoice."), OutlookFixture.Matter);

            var sent = _fixture.Outlook.Forward(filed, "colleague@example.com");

            Assert.True(sent.Sent);
            Assert.Equal(@"\\Personal Folders\Sent Items", ((MAPIFolder)sent.Parent).FolderPath);
            Assert.DoesNotContain(sent.UserProperties, p => p.Name.StartsWith("X-TR"));
            Assert.NotNull(filed.UserProperties.Find(Presenter.PA_FILENAME));
        }

        [Fact]
        public void TheFolderPathPresenter_MapsTheProductToItsOutlookFolders()
        {
            var paths = Presenter.ProductFolderPathPresenter;
            Assert.Equal(@"\\", paths.GetFolderPathForProduct(OutlookFixture.ProductName));
            Assert.Equal(OutlookFixture.ProductName, paths.GetProductForFolderPath(@"\\"));
            using (var root = Presenter.ItemStore.RootFolder)
            {
                Assert.True(paths.IsFolderInCollection(root));
            }
            Assert.Equal(@"Firm Central\Client A\Matter 1", paths.StripPrefixFromFolderPath(OutlookFixture.Matter));

            Open(OutlookFixture.Matter);
            var created = new List<string>();
            Presenter.CreateFolder onCreate = path => created.Add(path);
            Presenter.OnCreateFolder += onCreate;
            try
            {
                using (var matter = Presenter.MapNSEToOutlookPath(OutlookFixture.ProductName + @"\Client A\Matter 1"))
                {
                    Assert.Equal(OutlookFixture.Matter, matter.FolderPath);
                    Assert.Equal(OutlookFixture.ProductName + @"\Client A\Matter 1", Presenter.GetAdcPathForOutlookPath(matter));
                }
            }
            finally
            {
                Presenter.OnCreateFolder -= onCreate;
            }
            Assert.Equal(new[] { OutlookFixture.Matter }, created);
        }

        [Fact]
        public void TheStoreNamePresenter_NamesTheProductsStore_AndKnowsNoOther()
        {
            var names = Presenter.ProductItemStoreNamePresenter;

            Assert.Equal(OutlookFixture.StoreName, names.GetItemStoreNameForProductName(OutlookFixture.ProductName));
            Assert.Equal(OutlookFixture.ProductName, names.GetProductNameForItemStoreName(OutlookFixture.StoreName));
            Assert.True(names.IsCyvaVioStore("Firm Central (Offline)"));
            Assert.True(names.IsCyvaVioStore("Firm Central Calendar"));
            Assert.False(names.IsCyvaVioStore("Personal Folders"));
            Assert.Throws<IndexOutOfRangeException>(() => names.GetProductFamilyForItemStoreName("Personal Folders"));
            Assert.Equal(string.Empty, Presenter.GetAdcPathForOutlookPath(@"\\Personal Folders\Inbox", "a.msg"));
            Assert.Equal(OutlookFixture.StoreName, CompanyPrefixPresenter.RemoveCompanyPrefix(OutlookFixture.ProductName));
            Assert.Equal(OutlookFixture.ProductName, CompanyPrefixPresenter.AddCompanyPrefix(OutlookFixture.StoreName));
        }

        [Fact]
        public void OnlyTheProductStoresSearchRoot_IsTheProductsSearchFolder()
        {
            var session = _fixture.Outlook.Application.Session;
            Func<string, IFolder> searchRoot = store =>
            {
                var root = session.Folders[store];
                var id = Presenter.RDOSession.GetExistingRDOSession().GetFolderFromID(root.EntryID, root.StoreID).Store.SearchRootFolder.EntryID;
                return new OutlookFolder(session, session.GetFolderFromID(id));
            };

            Assert.True(Presenter.IsMinerexSearchFolder(searchRoot(OutlookFixture.StoreName)));
            Assert.False(Presenter.IsNonMinerexSearchFolder(searchRoot(OutlookFixture.StoreName)));
            Assert.True(Presenter.IsNonMinerexSearchFolder(searchRoot("Personal Folders")));
            using (var store = Presenter.GetFolder(OutlookFixture.Store))
            {
                Assert.False(Presenter.IsMinerexSearchFolder(store));
            }
        }

        [Fact]
        public void ADisconnect_RenamesTheStoreOffline_AndTheReconnectBack()
        {
            var store = _fixture.Outlook.Folder(OutlookFixture.Store);
            try
            {
                _fixture.Agent.Announce(ConnectionStatus.Disconnected);
                OutlookFixture.WaitFor(() => store.Name == "Firm Central (Offline)");
                Assert.False(Presenter.IsConnected);
                Assert.Equal("Firm Central (Offline)", Presenter.SLWRootFolderName);
            }
            finally
            {
                // Once reconnected the add-in takes the service's contacts again, the private ones last.
                var pat = _fixture.ContactEntryId(OutlookFixture.Store + @"\Contacts - Private", "Pat Private");
                _fixture.Agent.Announce(ConnectionStatus.Connected);
                OutlookFixture.WaitFor(() => store.Name == "Firm Central" && Presenter.IsConnected);
                OutlookFixture.WaitFor(() => _fixture.ContactEntryId(OutlookFixture.Store + @"\Contacts - Private", "Pat Private") is string id && id != pat);
            }
        }
    }
}
