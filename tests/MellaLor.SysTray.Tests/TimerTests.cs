using System;
using System.Collections.Generic;
using System.Linq;
using System.Globalization;
using System.Net;
using System.Reflection;
using MellaLor.SysTray.BusinessLogic;
using System.Windows.Forms;
using MellaLor.SysTray.BusinessLogic.TimeAndBilling;
using MellaLor.SysTray.UI;
using MellaLor.Utilities.ElvoLix.Notifications;
using MellaLor.Utilities.ElvoLix.TimeAndBilling;
using Xunit;

namespace MellaLor.SysTray.Tests
{
    [CollectionDefinition("RealChain")]
    public class RealChainCollection : ICollectionFixture<RealChain>
    {
    }

    /// <summary>
    /// The timer list, its rows and the detail page edit the timers of the web service through
    /// TimersCollection, the tray's content manager (the tests' own bus account) and the agent.
    /// </summary>
    [Collection("RealChain")]
    public class TimerTests : TrayTest
    {
        private readonly RealChain _chain;

        public TimerTests(RealChain chain)
        {
            _chain = chain;
            lock (_chain.Adc.Store.Lock)
                _chain.Account.Timers.Clear();
            UseContentManager(Form.Presenter, _chain.TrayService);
        }

        public override void Dispose()
        {
            typeof(SysTrayPresenter).GetMethod("SetContentManagerServiceEventHandlers", BindingFlags.NonPublic | BindingFlags.Instance)
                                    .Invoke(Form.Presenter, new object[] { false });
            base.Dispose();
        }

        /// <summary>A timer on the web service; Paused "false" means running.</summary>
        private string AddTimer(DateTime recorded, bool running, int elapsedSeconds = 0, string narrative = null)
        {
            lock (_chain.Adc.Store.Lock)
            {
                var account = _chain.Account;
                var id = (account.NextTimerId++).ToString(CultureInfo.InvariantCulture);
                var timer = new Dictionary<string, string>
                {
                    { "TimerId", id }, { "RecordedDate", recorded.ToString("o") }, { "ElapsedDuration", elapsedSeconds.ToString(CultureInfo.InvariantCulture) },
                    { "Paused", running ? "false" : "true" }, { "IsNonBillable", "false" }
                };
                if (running) timer["StartDateTime"] = DateTime.UtcNow.ToString("o");
                if (narrative != null) timer["Narrative"] = narrative;
                account.Timers.Add(timer);
                return id;
            }
        }

        private string Server(string id, string field)
        {
            lock (_chain.Adc.Store.Lock)
            {
                var timer = _chain.Account.Timers.FirstOrDefault(t => t["TimerId"] == id);
                string value = null;
                return timer != null && timer.TryGetValue(field, out value) ? value : null;
            }
        }

        private int ServerTimerCount
        {
            get { lock (_chain.Adc.Store.Lock) return _chain.Account.Timers.Count; }
        }

        private TimersHolder OpenTimerList(int rows)
        {
            Form.ShowConnectivity(Connectivity.Connected);
            Tray.WaitFor(() => MenuItem("openTimerToolStripMenuItem").Available, 30);
            MenuItem("openTimerToolStripMenuItem").PerformClick();
            var holder = Tray.OpenForm<TimersHolder>();
            Assert.NotNull(holder);
            Tray.WaitFor(() => Rows(holder).Count == rows, 30);
            return holder;
        }

        private static List<TimerListItem> Rows(TimersHolder holder)
        {
            return Find<FlowLayoutPanel>(holder, "flowLayoutPanelTimersHolder").Controls.OfType<TimerListItem>().ToList();
        }

        [Fact]
        public void TheList_ShowsTheServicesTimersUnderTheirDays_AndPausesYesterdaysRunningTimer()
        {
            var yesterday = AddTimer(DateTime.Now.AddDays(-1), true, 600, "Drafting");
            var today = AddTimer(DateTime.Now, false, 60, "Call");

            var holder = OpenTimerList(2);

            Tray.WaitFor(() => Server(yesterday, "Paused") == "true", 30);
            Assert.Equal("Pause", Server(yesterday, "Action"));
            var panel = Find<FlowLayoutPanel>(holder, "flowLayoutPanelTimersHolder");
            Assert.Single(panel.Controls.OfType<Label>(), l => l.Name.StartsWith("DateSubHeader"));
            Assert.Single(panel.Controls.OfType<Label>(), l => l.Name == "OldTimerHeader");
            Assert.Contains(Rows(holder), row => row.TimerId == today);
            LeaveTheRunnersContext();
        }

        [Fact]
        public void PlayOnARow_StartsItsTimer_AndPausesTheOtherRunningOne()
        {
            var running = AddTimer(DateTime.Now, true, 60);
            var paused = AddTimer(DateTime.Now, false, 30);
            var holder = OpenTimerList(2);

            Click(Find<PictureBox>(Rows(holder).Single(r => r.TimerId == paused), "pictBoxPlayPause"));

            Tray.WaitFor(() => Server(paused, "Paused") == "false" && Server(running, "Paused") == "true", 30);
            Assert.Equal("Play", Server(paused, "Action"));
            Assert.Equal("Pause", Server(running, "Action"));
            LeaveTheRunnersContext();
        }

        [Fact]
        public void TheDetailPage_SavesTheEditedNarrative_AndGoesBackToTheList()
        {
            var timer = AddTimer(DateTime.Now, false, 120);
            var holder = OpenTimerList(1);

            Click(Find<Label>(Rows(holder)[0], "labelAddDetails"));
            Tray.WaitFor(() => Find<TimerDetail>(holder) != null);
            var detail = Find<TimerDetail>(holder);
            Find<TextBox>(detail, "textBoxNarrative").Text = "Research memo";
            Find<Button>(detail, "buttonSave").PerformClick();

            Tray.WaitFor(() => Find<TimerDetail>(holder) == null, 30);
            Tray.WaitFor(() => Server(timer, "Narrative") == "Research memo", 30);
            Assert.Equal("120", Server(timer, "ElapsedDuration"));
            Assert.True(Find<FlowLayoutPanel>(holder, "flowLayoutPanelTimersHolder").Visible);
            LeaveTheRunnersContext();
        }

        [Fact]
        public void TheDetailPage_OffersTheMattersClients_ShowsTheMattersRate_AndSavesTheMatter()
        {
            var timer = AddTimer(DateTime.Now, false, 120);
            string matterId;
            lock (_chain.Adc.Store.Lock)
            {
                matterId = _chain.Account.Items["Acme/Acme lease"].Id;
                _chain.Account.Rates.Add("<Rate><EffectiveDate>2020-01-01</EffectiveDate><Rate>250</Rate><MatterId>" + matterId + "</MatterId></Rate>");
            }
            var holder = OpenTimerList(1);
            Click(Find<Label>(Rows(holder)[0], "labelAddDetails"));
            Tray.WaitFor(() => Find<TimerDetail>(holder) != null);
            var detail = Find<TimerDetail>(holder);

            var clients = Find<ComboBox>(detail, "comboBoxClient");
            clients.SelectedIndex = clients.FindStringExact("Acme");
            Find<ComboBox>(detail, "comboBoxMatter").SelectedIndex = 0;

            Assert.Equal("$250/h", Find<Label>(detail, "labelSelectedRate").Text);
            Find<Button>(detail, "buttonSave").PerformClick();
            Tray.WaitFor(() => Server(timer, "MatterId") == matterId, 30);
            LeaveTheRunnersContext();
        }

        [Fact]
        public void NewTimer_AddsARow_AndTheCrossDeletesAnUntouchedTimer()
        {
            var first = AddTimer(DateTime.Now, false, 0, "Call");
            var holder = OpenTimerList(1);

            Find<Button>(holder, "buttonNewTimer").PerformClick();
            Tray.WaitFor(() => Rows(holder).Count == 2, 30);
            Assert.Equal(2, ServerTimerCount);

            var added = Rows(holder).Single(r => r.TimerId != first);
            Assert.NotNull(Server(added.TimerId, "RecordedDate"));
            Click(Find<PictureBox>(added, "pictureBoxClose"));

            Tray.WaitFor(() => Rows(holder).Count == 1, 30);
            Tray.WaitFor(() => ServerTimerCount == 1, 30);
            Assert.Null(Server(added.TimerId, "TimerId"));
            LeaveTheRunnersContext();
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
