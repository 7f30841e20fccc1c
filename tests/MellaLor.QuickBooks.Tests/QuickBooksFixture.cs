using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using System.Xml.Linq;
using System.Xml.Serialization;
using log4net;
using MellaLor.QuickBooks;
using MellaLor.QuickBooks.ADC;
using MellaLor.QuickBooks.Conflicts;
using MellaLor.QuickBooks.Workflow;
using MellaLor.QuickBooksApp;
using MellaLor.Utilities.Registry;
using Microsoft.Win32;
using Xunit;

namespace MellaLor.QuickBooks.Tests
{
    [CollectionDefinition("QuickBooks")]
    public class QuickBooksCollection : ICollectionFixture<QuickBooksFixture>
    {
    }

    /// <summary>
    /// What a sync needs around it: a Mono registry of its own (the stand-in QuickBooks installed in
    /// HKLM, the company file settings in HKCU), the web service stand-in on a free port of
    /// 127.0.0.1, and a UI thread with a message loop (progress label, conflicts dialog) whose
    /// dialogs are answered by the handler a test sets.
    /// </summary>
    public class QuickBooksFixture : IDisposable
    {
        public readonly string Root = Path.Combine(Path.GetTempPath(), "qb-tests-" + Guid.NewGuid().ToString("N"));
        public readonly ILog Logger = LogManager.GetLogger("QuickBooksTests");
        public readonly AdcServer.AdcService Service;

        private readonly Thread _uiThread;
        private Form _uiForm;

        public QuickBooksFixture()
        {
            Directory.CreateDirectory(Root);
            // The sync's log, for a failing test: <temp>/MellaLor.QuickBooks.Tests.log.
            log4net.Config.BasicConfigurator.Configure(new log4net.Appender.FileAppender
            {
                File = Path.Combine(Path.GetTempPath(), "MellaLor.QuickBooks.Tests.log"),
                AppendToFile = false,
                Layout = new log4net.Layout.PatternLayout("%date %-5level %message%newline%exception")
            }.Also(a => a.ActivateOptions()));
            // Mono reads MONO_REGISTRY_PATH (HKLM) on the first registry use of the process.
            Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", Path.Combine(Root, "registry"));
            using (var baseKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32))
            using (var product = baseKey.CreateSubKey(@"Software\Intuit\QuickBooks\23.0\StandIn"))
            {
                // The stand-in QuickBooks is the QBFC13Lib assembly itself.
                product.SetValue("Path", typeof(QBFC13Lib.QBSessionManager).Assembly.Location);
                product.SetValue("Product", "QuickBooks (stand-in)");
            }

            var listener = new System.Net.Sockets.TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            Service = new AdcServer.AdcService(port, Path.Combine(Root, "adc"));
            Service.Start();

            var ready = new ManualResetEventSlim();
            _uiThread = new Thread(() =>
            {
                _uiForm = new Form { ShowInTaskbar = false, Opacity = 0 };
                var progress = new Label();
                _uiForm.Controls.Add(progress);
                ProgressLabel = progress;
                _uiForm.Load += (s, e) =>
                {
                    UiScheduler = TaskScheduler.FromCurrentSynchronizationContext();
                    var timer = new System.Windows.Forms.Timer { Interval = 200 };
                    timer.Tick += (ts, te) => AnswerDialogs();
                    timer.Start();
                    ready.Set();
                };
                Application.Run(_uiForm);
            });
            _uiThread.SetApartmentState(ApartmentState.STA);
            _uiThread.IsBackground = true;
            _uiThread.Start();
            Assert.True(ready.Wait(TimeSpan.FromSeconds(30)), "the UI thread did not start");
        }

        public TaskScheduler UiScheduler { get; private set; }
        public Label ProgressLabel { get; private set; }

        /// <summary>Whether the window the sync runs from takes clicks again (the conflicts dialog gave it back).</summary>
        public bool UiEnabled
        {
            get { return (bool)_uiForm.Invoke(new Func<bool>(() => _uiForm.Enabled)); }
        }

        /// <summary>Answers a shown conflicts dialog; returns false while it is not ready.</summary>
        public Func<ConflictResolutionDlg, bool> DialogHandler { get; set; }

        /// <summary>Texts of the other windows (message boxes) that appeared; each is closed.</summary>
        public readonly ConcurrentQueue<string> OtherWindows = new ConcurrentQueue<string>();

        public readonly ConcurrentQueue<string> DialogsSeen = new ConcurrentQueue<string>();

        private void AnswerDialogs()
        {
            foreach (var form in Application.OpenForms.Cast<Form>().Where(f => f != _uiForm && f.Visible).ToList())
            {
                var dialog = form as ConflictResolutionDlg;
                if (dialog != null)
                {
                    var handler = DialogHandler;
                    try
                    {
                        if (handler != null && handler(dialog)) DialogsSeen.Enqueue(dialog.ErrorType.ToString());
                    }
                    catch (Exception e)
                    {
                        OtherWindows.Enqueue("dialog handler failed: " + e.Message);
                    }
                    continue;
                }
                OtherWindows.Enqueue(form.Text + ": " + string.Join(" ", form.Controls.Cast<Control>().Select(c => c.Text)));
                form.Close();
            }
        }

        public static T Find<T>(Form form, string name) where T : Control
        {
            return (T)form.Controls.Find(name, true).Single();
        }

        public void Dispose()
        {
            Service.Dispose();
            if (_uiForm != null)
            {
                try { _uiForm.BeginInvoke(new Action(() => _uiForm.Close())); } catch (Exception) { }
            }
            try { Directory.Delete(Root, true); } catch (Exception) { }
        }

        public SyncRun NewRun()
        {
            DialogHandler = null;
            string ignored;
            while (OtherWindows.TryDequeue(out ignored)) { }
            return new SyncRun(this);
        }
    }

    internal static class Extensions
    {
        public static T Also<T>(this T value, Action<T> action)
        {
            action(value);
            return value;
        }
    }

    /// <summary>
    /// One firm on the web service (its own sign-on token, QuickBooks sync allowed) and one company
    /// file, already opened once with QuickBooks (certificate accepted), as the app finds them.
    /// </summary>
    public class SyncRun : IDisposable
    {
        private readonly QuickBooksFixture _fixture;

        public SyncRun(QuickBooksFixture fixture)
        {
            _fixture = fixture;
            var name = Guid.NewGuid().ToString("N").Substring(0, 8);
            Firm = "Firm " + name;
            Token = "token-" + name;
            CompanyFile = Path.Combine(fixture.Root, name + ".QBW");
            QBSession.SaveCompanyFile(CompanyFile);
            QuickBooksRegistry.SetQBInfoInRegistry("CertificateAccepted", "true");
            Post("/Stub/Accounts", "{\"FirmName\":\"" + Firm + "\",\"Tokens\":[\"" + Token + "\"],\"Features\":{\"TimeAndBilling\":{\"QuickBooksAccess\":\"true\",\"AdminAccessAllowed\":\"true\"}}}");
            Session = new QBSession(fixture.Logger);
            Assert.True(Session.LoadQBSession(CompanyFile));
        }

        public string Firm { get; private set; }
        public string Token { get; private set; }
        public string CompanyFile { get; private set; }
        public QBSession Session { get; private set; }
        public WorkflowContext Context { get; private set; }

        public string Post(string path, string body)
        {
            using (var client = new WebClient())
            {
                return client.UploadString(_fixture.Service.BaseUrl + path, body);
            }
        }

        /// <summary>Puts records on the web service, as the firm enters them there.</summary>
        public void Seed<T>(string collection, params T[] records)
        {
            foreach (var record in records)
            {
                Seed(collection, ToXml(record));
            }
        }

        public void Seed(string collection, XElement record)
        {
            Post("/Stub/Accounting/" + collection + "?firm=" + Uri.EscapeDataString(Firm), record.ToString());
        }

        public static XElement ToXml<T>(T record)
        {
            using (var writer = new StringWriter())
            {
                new XmlSerializer(typeof(T)).Serialize(writer, record);
                return XElement.Parse(writer.ToString());
            }
        }

        /// <summary>The app's sync, run as the app runs it: on a worker thread, dialogs on the UI thread.</summary>
        public QuickBooksSync Sync()
        {
            var adc = new ADCAdminSession(_fixture.Service.BaseUrl, _fixture.Logger);
            adc.Start(Token);
            Context = new WorkflowContext(_fixture.UiScheduler, _fixture.ProgressLabel, _fixture.Logger);
            var sync = new QuickBooksSync(Session, adc, Context, _fixture.UiScheduler);
            var run = Task.Factory.StartNew(sync.Run, TaskCreationOptions.LongRunning);
            Assert.True(run.Wait(TimeSpan.FromSeconds(120)), "the sync did not finish");
            Assert.Empty(_fixture.OtherWindows);
            return sync;
        }

        public void Dispose()
        {
            Session.CloseQBSession();
        }
    }
}
