using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace MellaLor.SysTray.Tests
{
    /// <summary>
    /// What the tests share: the bus (run/start-bus.sh with the registry seed), a message pump for
    /// the forms the tray opens from other threads, and a look at the open forms.
    /// </summary>
    public static class Tray
    {
        private static readonly object _busLock = new object();
        private static bool _busStarted;

        /// <summary>
        /// Starts the tests' own bus once and takes its settings (MONO_REGISTRY_PATH) into this
        /// process, before anything reads the registry.
        /// </summary>
        public static void StartBus()
        {
            lock (_busLock)
            {
                if (_busStarted)
                    return;
                // The tests run in the test host's own domain, whose base folder is the SDK's, and
                // log4net puts the tray's relative Logs/ there: the copy of the tray's log
                // configuration beside the tests names their folder instead.
                var bin = Path.GetDirectoryName(typeof(Tray).Assembly.Location);
                var config = Path.Combine(bin, "SysTray.Log4net.config");
                File.WriteAllText(config, File.ReadAllText(config).Replace("value=\"Logs/", "value=\"" + Path.Combine(bin, "Logs") + "/"));
                // A bus and registry copy of these tests' own (TestBus), apart from other processes' agents.
                TestBus.Start();
                _busStarted = true;
            }
        }

        /// <summary>
        /// Pumps this thread's messages until the condition holds.
        /// </summary>
        public static void WaitFor(Func<bool> condition, int seconds = 20)
        {
            var until = DateTime.Now.AddSeconds(seconds);
            while (!condition())
            {
                Assert.True(DateTime.Now < until, "timed out");
                Application.DoEvents();
                Thread.Sleep(20);
            }
        }

        public static void Pump(int milliseconds)
        {
            var until = DateTime.Now.AddMilliseconds(milliseconds);
            while (DateTime.Now < until)
            {
                Application.DoEvents();
                Thread.Sleep(20);
            }
        }

        public static T OpenForm<T>() where T : Form
        {
            return Application.OpenForms.OfType<T>().FirstOrDefault(f => f.Visible);
        }

        public static void CloseAll<T>() where T : Form
        {
            foreach (var form in Application.OpenForms.OfType<T>().ToList())
                form.Close();
        }
    }
}

namespace MellaLor.SysTray.Tests
{
    using System.Drawing;
    using System.Reflection;
    using MellaLor.SysTray.BusinessLogic;
    using MellaLor.SysTray.UI;
    using MellaLor.Utilities.Services;

    /// <summary>
    /// One tray per test: a SysTrayForm with its real presenter, whose content manager is the
    /// test's; every window it opened is closed afterwards.
    /// </summary>
    public abstract class TrayTest : IDisposable
    {
        protected readonly SysTrayForm Form;
        protected readonly TestContentManager Service;
        /// <summary>The test runner's context on this thread, before the tray's.</summary>
        private readonly SynchronizationContext _runnerContext = SynchronizationContext.Current;

        protected TrayTest()
        {
            Tray.StartBus();
            SynchronizationContext.SetSynchronizationContext(new WindowsFormsSynchronizationContext());
            Form = new SysTrayForm(true);
            Service = new TestContentManager();
            UseContentManager(Form.Presenter, Service);
        }

        /// <summary>
        /// The presenter's own account is refused by the local bus; the tests give it theirs.
        /// </summary>
        public static void UseContentManager(SysTrayPresenter presenter, IContentManagerService service)
        {
            presenter.contentManagerService = service;
            typeof(SysTrayPresenter).GetMethod("SetContentManagerServiceEventHandlers", BindingFlags.NonPublic | BindingFlags.Instance)
                                    .Invoke(presenter, new object[] { true });
        }

        /// <summary>
        /// At the end of a test method that ran work through the tray's WinForms context
        /// (xunit's AsyncTestSyncContext wraps it): the runner's awaits after the method would
        /// post their continuations to this thread's WinForms queue, which no one pumps once the
        /// method returns, and the test host hangs. The thread goes back to the runner's context.
        /// </summary>
        protected void LeaveTheRunnersContext()
        {
            SynchronizationContext.SetSynchronizationContext(_runnerContext);
        }

        public virtual void Dispose()
        {
            foreach (var form in Application.OpenForms.Cast<Form>().Where(f => f != Form).ToList())
            {
                form.Close();
                form.Dispose();
            }
            Form.Dispose();
        }

        protected T Field<T>(object owner, string name)
        {
            return (T)owner.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(owner);
        }

        protected ToolStripMenuItem MenuItem(string name)
        {
            return Field<ToolStripMenuItem>(Form, name);
        }

        /// <summary>The colour at the middle of the tray icon: each state has its own.</summary>
        protected Color TrayIconColor()
        {
            using (var bitmap = Field<NotifyIcon>(Form, "notifyIcon").Icon.ToBitmap())
            {
                var c = bitmap.GetPixel(bitmap.Width / 2, bitmap.Height / 2);
                return Color.FromArgb(c.R, c.G, c.B);
            }
        }

        protected static readonly Color ConnectedIcon = Color.FromArgb(0, 160, 0);
        protected static readonly Color DisconnectedIcon = Color.FromArgb(128, 128, 128);
        protected static readonly Color UploadingIcon = Color.FromArgb(13, 95, 160);
        protected static readonly Color FailedIcon = Color.FromArgb(200, 0, 0);

        protected static T Find<T>(Control root, string name = null) where T : Control
        {
            foreach (Control child in root.Controls)
            {
                if (child is T && (name == null || child.Name == name))
                    return (T)child;
                var found = Find<T>(child, name);
                if (found != null)
                    return found;
            }
            return null;
        }

        /// <summary>A click on a control without PerformClick (labels, pictures, panels).</summary>
        protected static void Click(Control control)
        {
            typeof(Control).GetMethod("OnClick", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(control, new object[] { EventArgs.Empty });
        }

        protected bool Called(string call)
        {
            return Service.Calls.Contains(call);
        }
    }
}
