using System;
using System.IO;
using System.Linq;
using MellaLor.SysTray.UI;
using MellaLor.Utilities.ElvoLix.Notifications;
using MellaLor.Utilities.Registry;
using Microsoft.Win32;
using Xunit;

namespace MellaLor.SysTray.Tests
{
    /// <summary>
    /// The tray menu: each entry does its job through the presenter.
    /// </summary>
    public class MenuTests : TrayTest
    {
        [Fact]
        public void SignInAndSignOff_SendTheirCommands()
        {
            MenuItem("signOffToolStripMenuItem").PerformClick();
            MenuItem("signInToolStripMenuItem").PerformClick();

            Assert.Equal(new[] { "SignOff", "SignOn" }, Service.Calls.ToArray());
        }

        [Fact]
        public void ConnectAndDisconnect_SendTheirCommands()
        {
            // Offline only Connect is offered, online only Disconnect.
            MenuItem("disconnectToolsStripMenuItem").PerformClick();
            MenuItem("connectToolsStripMenuItem").PerformClick();
            Service.RaiseConnectionChanged(ConnectionStatus.Connected);
            MenuItem("connectToolsStripMenuItem").PerformClick();
            MenuItem("disconnectToolsStripMenuItem").PerformClick();

            Assert.Equal(new[] { "Connect", "Disconnect" }, Service.Calls.ToArray());
        }

        [Fact]
        public void ATargetEnvironment_SignsOffWritesTheUsersChoiceAndSignsOnAgain()
        {
            var machineChoice = PaProducts.GetTargetEnvironmentName();
            try
            {
                MenuItem("qaToolStripMenuItem").PerformClick();

                Tray.WaitFor(() => Service.Calls.Count == 2);
                Assert.Equal(new[] { "SignOff", "SignOn" }, Service.Calls.ToArray());
                Assert.Equal("QA", Form.Presenter.GetTargetEnvironment);
            }
            finally
            {
                using (var key = RegistryKey.OpenBaseKey(RegistryHive.CurrentUser, RegistryView.Registry32).OpenSubKey(@"Software\Minerex West\PA", true))
                    key?.DeleteValue("TargetEnvironment", false);
            }
            Assert.Equal(machineChoice, PaProducts.GetTargetEnvironmentName());
        }

        [Fact]
        public void UploadStatus_OpensTheUploadList()
        {
            MenuItem("uploadStatusToolStripMenuItem").PerformClick();

            Assert.NotNull(Tray.OpenForm<NotificationBox>());
        }

        [Fact]
        public void TimerAndQuickBooksEntries_ComeWithTheTimeAndBillingFeature_AndOpenTimersOpensTheTimerList()
        {
            Assert.False(MenuItem("openTimerToolStripMenuItem").Available);

            Service.RaiseConnectionChanged(ConnectionStatus.Connected);
            Tray.WaitFor(() => MenuItem("openTimerToolStripMenuItem").Available);
            Assert.True(MenuItem("quickBooksToolStripMenuItem").Available);

            MenuItem("openTimerToolStripMenuItem").PerformClick();
            var holder = Tray.OpenForm<TimersHolder>();
            Assert.NotNull(holder);
            // With no timers on the service the list starts one.
            Tray.WaitFor(() => Find<TimerListItem>(holder) != null);
            Assert.Equal(1, Service.TimerCount);
        }

        [Fact]
        public void QuickBooks_ASecondClickStartsNoSecondCopy()
        {
            var exe = Path.Combine(Path.GetDirectoryName(typeof(SysTrayForm).Assembly.Location), "MellaLor.QuickBooksApp.exe");
            Func<int> copies = () => Directory.GetDirectories("/proc").Count(p => { try { return File.ReadAllText(p + "/cmdline").Contains(exe); } catch (IOException) { return false; } });
            Service.RaiseConnectionChanged(ConnectionStatus.Connected);
            Tray.WaitFor(() => MenuItem("quickBooksToolStripMenuItem").Available);

            MenuItem("quickBooksToolStripMenuItem").PerformClick();
            Tray.WaitFor(() => copies() == 1);
            MenuItem("quickBooksToolStripMenuItem").PerformClick();
            Tray.Pump(1000);

            Assert.Equal(1, copies());
            Field<BusinessLogic.QBServiceAccessor.QBServiceAccessor>(Form, "_qbServiceAccessor").KillMonitoredProcess();
            Tray.WaitFor(() => copies() == 0);
        }

        [Fact]
        public void WithoutTheTimeAndBillingFeature_TheTimerEntriesStayHidden()
        {
            Service.TimeAndBillingEnabled = false;
            Service.RaiseConnectionChanged(ConnectionStatus.Connected);
            Tray.Pump(1500);

            Assert.False(MenuItem("openTimerToolStripMenuItem").Available);
            Assert.False(MenuItem("quickBooksToolStripMenuItem").Available);
        }
    }
}
