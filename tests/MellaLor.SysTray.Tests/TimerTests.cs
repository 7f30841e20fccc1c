using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Windows.Forms;
using MellaLor.SysTray.BusinessLogic.TimeAndBilling;
using MellaLor.SysTray.UI;
using MellaLor.Utilities.ElvoLix.Notifications;
using MellaLor.Utilities.ElvoLix.TimeAndBilling;
using Xunit;

namespace MellaLor.SysTray.Tests
{
    /// <summary>
    /// The timer list, its rows and the detail page edit the service's timers through
    /// TimersCollection.
    /// </summary>
    public class TimerTests : TrayTest
    {
        private TimersHolder OpenTimerList(int rows)
        {
            Service.RaiseConnectionChanged(ConnectionStatus.Connected);
            Tray.WaitFor(() => MenuItem("openTimerToolStripMenuItem").Available);
            MenuItem("openTimerToolStripMenuItem").PerformClick();
            var holder = Tray.OpenForm<TimersHolder>();
            Assert.NotNull(holder);
            Tray.WaitFor(() => Rows(holder).Count == rows);
            return holder;
        }

        private static List<TimerListItem> Rows(TimersHolder holder)
        {
            return Find<FlowLayoutPanel>(holder, "flowLayoutPanelTimersHolder").Controls.OfType<TimerListItem>().ToList();
        }

        [Fact]
        public void TheList_ShowsTheServicesTimersUnderTheirDays_AndPausesYesterdaysRunningTimer()
        {
            var yesterday = Service.AddTimer(DateTime.Now.AddDays(-1), true, 600, "Drafting");
            var today = Service.AddTimer(DateTime.Now, false, 60, "Call");

            var holder = OpenTimerList(2);

            Tray.WaitFor(() => Called("Pause " + yesterday.TimerId));
            Assert.Equal("true", Service.Timer(yesterday.TimerId).Paused);
            var panel = Find<FlowLayoutPanel>(holder, "flowLayoutPanelTimersHolder");
            Assert.Single(panel.Controls.OfType<Label>(), l => l.Name.StartsWith("DateSubHeader"));
            Assert.Single(panel.Controls.OfType<Label>(), l => l.Name == "OldTimerHeader");
            Assert.Contains(Rows(holder), row => row.TimerId == today.TimerId);
        }

        [Fact]
        public void PlayOnARow_StartsItsTimer_AndPausesTheOtherRunningOne()
        {
            var running = Service.AddTimer(DateTime.Now, true, 60);
            var paused = Service.AddTimer(DateTime.Now, false, 30);
            var holder = OpenTimerList(2);

            Click(Find<PictureBox>(Rows(holder).Single(r => r.TimerId == paused.TimerId), "pictBoxPlayPause"));

            Assert.True(Called("Pause " + running.TimerId));
            Assert.True(Called("Play " + paused.TimerId));
            Assert.Equal("false", Service.Timer(paused.TimerId).Paused);
            Assert.Equal("true", Service.Timer(running.TimerId).Paused);
        }

        [Fact]
        public void TheDetailPage_SavesTheEditedNarrative_AndGoesBackToTheList()
        {
            var timer = Service.AddTimer(DateTime.Now, false, 120);
            var holder = OpenTimerList(1);

            Click(Find<Label>(Rows(holder)[0], "labelAddDetails"));
            Tray.WaitFor(() => Find<TimerDetail>(holder) != null);
            var detail = Find<TimerDetail>(holder);
            Find<TextBox>(detail, "textBoxNarrative").Text = "Research memo";
            Find<Button>(detail, "buttonSave").PerformClick();

            Tray.WaitFor(() => Find<TimerDetail>(holder) == null);
            Assert.Equal("Research memo", Service.Timer(timer.TimerId).Narrative);
            Assert.Equal(120, Service.Updates.Single(u => u.Action == "Save").ElapsedDuration);
            Assert.True(Find<FlowLayoutPanel>(holder, "flowLayoutPanelTimersHolder").Visible);
        }

        [Fact]
        public void NewTimer_AddsARow_AndTheCrossDeletesAnUntouchedTimer()
        {
            Service.AddTimer(DateTime.Now, false, 0, "Call");
            var holder = OpenTimerList(1);

            Find<Button>(holder, "buttonNewTimer").PerformClick();
            Tray.WaitFor(() => Rows(holder).Count == 2);
            Assert.Equal(2, Service.TimerCount);

            var added = Rows(holder).Single(r => Service.Calls.Contains("CreateNewTimer " + r.TimerId));
            Click(Find<PictureBox>(added, "pictureBoxClose"));

            Tray.WaitFor(() => Rows(holder).Count == 1);
            Assert.True(Called("DeleteTimer " + added.TimerId));
            Assert.Equal(1, Service.TimerCount);
        }

        [Theory]
        [InlineData(360, 0.25, 0.3)]
        [InlineData(360, 0.1, 0.1)]
        [InlineData(360, 0.0001, 0.1)]
        [InlineData(900, 1.0, 1.0)]
        [InlineData(900, 1.01, 1.25)]
        [InlineData(0, 0.37, 0.37)]
        public void CalculateInterval_RoundsUpToWholeBillingUnits(int intervalSeconds, double hours, double billed)
        {
            var timer = new TRTimer(new TimerData(HttpStatusCode.OK) { TimerId = "T" }) { IntervalInSeconds = intervalSeconds };

            Assert.Equal(billed, timer.CalculateInterval(hours), 4);
        }
    }
}
