using System;
using System.IO;
using System.Linq;
using log4net.Appender;
using log4net.Config;
using log4net.Layout;
using MellaLor.Utilities.Services;
using Microsoft.Office.Interop.Outlook;
using Microsoft.Win32;
using Xunit;

// The tests share one Outlook, one add-in and process-wide settings (registry, data folder).
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace MellaLor.Outlook2007.BusinessLogic.Tests
{
    [CollectionDefinition("Outlook")]
    public class OutlookCollection : ICollectionFixture<OutlookFixture>
    {
    }

    /// <summary>
    /// One Outlook with the add-in loaded: the process's registry copy (RealAgentEnv) listing one
    /// product ("Contoso Legal Firm Central", SLWB), the user's data folder in a temporary folder, the
    /// process's bus (RealAgentEnv), the agent played by FakeAgent over a folder of the service's files and
    /// contacts, and the stand-in Outlook of examples/OutlookHost started and connected.
    /// </summary>
    public class OutlookFixture : IDisposable
    {
        public const string ProductName = "Contoso Legal Firm Central";
        public const string StoreName = "Firm Central";
        public const string Store = @"\\" + StoreName;
        public const string Matter = Store + @"\Client A\Matter 1";

        public readonly string Root = Path.Combine(Path.GetTempPath(), "outlook-tests-" + Guid.NewGuid().ToString("N"));
        public readonly StringWriter Output = new StringWriter();

        public OutlookFixture()
        {
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", Path.Combine(Root, "data"));
            InstallOnlyProduct();

            var appender = new FileAppender { File = Path.Combine(Path.GetTempPath(), "MellaLor.Outlook2007.Tests.log"), AppendToFile = false, Layout = new PatternLayout("%date %-5level [%thread] %message%newline%exception") };
            appender.ActivateOptions();
            BasicConfigurator.Configure(appender);

            ServerRoot = Path.Combine(Root, "server");
            ServiceMail(@"Client A\Matter 1\Engagement letter.msg", "Engagement letter", "Dear client, we are engaged.");
            Directory.CreateDirectory(Path.Combine(ServerRoot, ProductName, "Client A", "Matter 1", "Backup"));
            ServiceMail(@"Client A\Matter 2\Status report.msg", "Status report", "The matter is on track.");
            Directory.CreateDirectory(Path.Combine(ServerRoot, ProductName, "Client A", "Matter 2", "Pleadings"));
            Directory.CreateDirectory(Path.Combine(ServerRoot, ProductName, "Client B"));

            Agent = new FakeAgent(ServerRoot, ProductName, PaProductFamily.SLWB);
            Agent.Contacts["John Doe.vcf"] = "BEGIN:VCARD\r\nVERSION:3.0\r\nFN:John Doe\r\nEMAIL;TYPE=INTERNET:john@doe.example\r\nX-UID:srv-1\r\nX-TRISPUBLIC:True\r\nEND:VCARD\r\n";
            Agent.Contacts["Pat Private.vcf"] = "BEGIN:VCARD\r\nVERSION:3.0\r\nFN:Pat Private\r\nCLASS:PRIVATE\r\nX-UID:srv-2\r\nX-TRISPUBLIC:False\r\nEND:VCARD\r\n";
            WaitFor(() => Agent.IsConnected, 30);

            Outlook = new OutlookHost.Outlook(Output);
            Outlook.Start();
            Assert.True(Outlook.WaitForConnection(TimeSpan.FromSeconds(60)), "the add-in did not connect: " + Output);
            // The add-in takes the service's contacts after it connected, the private ones last.
            WaitFor(() => ContactEntryId(Store + @"\Contacts - Private", "Pat Private") != null, 30);
        }

        /// <summary>The entry id of the contact in the folder; null while there is none (the add-in may be replacing it).</summary>
        public string ContactEntryId(string folderPath, string fullName)
        {
            try
            {
                var folder = Outlook.Folder(folderPath);
                var contact = folder == null ? null : folder.Items.OfType<ContactItem>().FirstOrDefault(c => c.FullName == fullName);
                return contact == null ? null : contact.EntryID;
            }
            catch (InvalidOperationException)
            {
                return null;
            }
        }

        public string ServerRoot { get; private set; }
        public FakeAgent Agent { get; private set; }
        public OutlookHost.Outlook Outlook { get; private set; }

        public Presenter Presenter
        {
            get { return Outlook.AddIn.Presenter; }
        }

        public static void WaitFor(Func<bool> condition, int seconds = 20)
        {
            var until = DateTime.Now.AddSeconds(seconds);
            while (!condition())
            {
                Assert.True(DateTime.Now < until, "timed out");
                System.Threading.Thread.Sleep(100);
            }
        }

        public void Dispose()
        {
            Outlook.Stop();
            Agent.Dispose();
            try
            {
                Directory.Delete(Root, true);
            }
            catch (IOException)
            {
            }
        }

        /// <summary>A mail of the service, as the add-in uploads one (a message file of Outlook).</summary>
        private void ServiceMail(string path, string subject, string body)
        {
            var outlook = new Application();
            var mail = (MailItem)outlook.CreateItem(OlItemType.olMailItem);
            mail.Subject = subject;
            mail.SenderName = "Firm";
            mail.Body = body;
            var file = Path.Combine(ServerRoot, ProductName, path.Replace('\\', '/'));
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            mail.SaveAs(file, OlSaveAsType.olMSG);
        }

        /// <summary>The product of these tests, and no other, in the registry copy.</summary>
        private static void InstallOnlyProduct()
        {
            using (var machine = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32))
            using (var installed = machine.CreateSubKey(@"Software\Minerex West\PA\InstalledProducts"))
            {
                foreach (var other in installed.GetSubKeyNames())
                    installed.DeleteSubKeyTree(other);
                using (var product = installed.CreateSubKey("FCTEST"))
                {
                    product.SetValue("DisplayName", ProductName);
                    product.SetValue("LocalDisplayName", ProductName);
                    product.SetValue("ProductFamily", "SLWB");
                }
            }
        }
    }
}
