using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Windows.Forms;
using MellaLor.SysTray.UI;
using MellaLor.Utilities.Jabber;
using MellaLor.Utilities.Jabber.Handlers;
using MellaLor.Utilities.Services;
using Xunit;
using PT = MellaLor.Utilities.Jabber.Messages.ProgressInformation.ProgressType;

namespace MellaLor.SysTray.Tests
{
    /// <summary>
    /// The upload list follows the agent's progress messages.
    /// </summary>
    public class UploadTests : TrayTest
    {
        // Accounts of these tests on the local bus, registered by RegisterAccount.
        private const string TrayUser = "SYSTRAY_TESTS_TRAY";
        private const string TrayPassword = "systray-tests-tray";
        private const string AgentUser = "SYSTRAY_TESTS_AGENT";
        private const string AgentPassword = "systray-tests-agent";

        private NotificationBox List => Field<NotificationBox>(Form, "_notificationBox");
        private Dictionary<string, UploadBox> Uploading => Field<Dictionary<string, UploadBox>>(List, "_uploadList");
        private Dictionary<string, UploadBox> FailedUploads => Field<Dictionary<string, UploadBox>>(List, "_failedList");

        private static void RegisterAccount(string user, string password)
        {
            TestBus.Register(user, password);
        }

        [Fact]
        public void TheUploadListFollowsTheAgentsProgressMessages_OverTheBus()
        {
            RegisterAccount(TrayUser, TrayPassword);
            RegisterAccount(AgentUser, AgentPassword);
            var tray = new ContentManagerService(TrayUser, TrayPassword, "ST_",
                () => new List<string> { UIDisplayHandler.UIDisplayNamespace + "#authority" });
            UseContentManager(Form.Presenter, tray);
            var agent = new ElvoLixChannel(AgentUser, AgentPassword, "SA_", "SysTrayTestsAgent");
            try
            {
                var ui = new UIDisplayHandler(agent);
                agent.StartConnectingToChannel();
                Tray.WaitFor(() => ui.AuthorityAvailable, 60);

                ui.SendProgressInfo(PT.Queued, "a.txt", "u1", "Queued a.txt");
                Tray.WaitFor(() => Uploading.ContainsKey("u1"));
                Assert.Equal(UploadBox.Status.Queued, Uploading["u1"].ItemStatus);
                Assert.Equal(UploadingIcon, TrayIconColor());

                ui.SendProgressInfo(PT.InProgress, "a.txt", "u1", "Uploading a.txt");
                Tray.WaitFor(() => Uploading["u1"].ItemStatus == UploadBox.Status.Uploading);

                ui.SendProgressInfo(PT.Queued, "b.txt", "u2", "Queued b.txt");
                ui.SendProgressInfo(PT.Error, "b.txt", "u2", "The disk is full.");
                Tray.WaitFor(() => FailedUploads.ContainsKey("u2"));
                Assert.Equal("The disk is full.", FailedUploads["u2"].ErrorMessage);
                Assert.Equal(FailedIcon, TrayIconColor());

                ui.SendProgressInfo(PT.Success, "a.txt", "u1", "Uploaded a.txt");
                Tray.WaitFor(() => !Uploading.ContainsKey("u1"));
            }
            finally
            {
                agent.Disconnect();
                // Off the bus for good: a uidisplay authority left behind (its tray disposed) would
                // be asked for the sign-on of the agent of a later test.
                RealChain.Disconnect(tray);
            }
        }

        [Theory]
        [InlineData(PT.Queued, PT.InProgress)]
        [InlineData(PT.InProgress, PT.InitProgress)]
        [InlineData(PT.Error, PT.Fail)]
        [InlineData(PT.Success, PT.Success)]
        [InlineData(PT.CloseProgress, PT.CloseProgress)]
        public void TheAgentsUploadStates_MeetTheListsStates(PT agentState, PT listState)
        {
            Assert.Equal(listState, SysTrayForm.TrayProgressType(agentState));
        }

        [Fact]
        public void CancelAll_CancelsTheQueuedUploadsButNotTheOneUnderWay()
        {
            Form.ShowProgress(PT.Queued, "a.txt", "u1", null);
            Form.ShowProgress(PT.Queued, "b.txt", "u2", null);
            Form.ShowProgress(PT.InProgress, "b.txt", "u2", null);
            Form.ShowProgress(PT.Queued, "c.txt", "u3", null);
            MenuItem("uploadStatusToolStripMenuItem").PerformClick();

            Field<Button>(List, "button_ClearAll").PerformClick();

            Tray.WaitFor(() => Called("CancelUpload u1,u3"));
            Assert.Equal(UploadBox.Status.Canceled, Uploading["u1"].ItemStatus);
            Assert.Equal(UploadBox.Status.Uploading, Uploading["u2"].ItemStatus);
        }

        [Fact]
        public void ListErrors_WithoutNotepad_ShowsTheFailuresInAWindow()
        {
            Form.ShowProgress(PT.Error, "b.txt", "u2", "The disk is full.");
            MenuItem("uploadStatusToolStripMenuItem").PerformClick();

            Field<Button>(List, "buttonListErrors").PerformClick();

            var window = Application.OpenForms.Cast<Form>().SingleOrDefault(f => f.GetType() == typeof(Form) && f.Visible);
            Assert.NotNull(window);
            Assert.Contains("b.txt | The disk is full.", Find<TextBox>(window).Text);
        }

        [Fact]
        public void ClearErrors_ForgetsTheFailedUploads()
        {
            Form.ShowProgress(PT.Error, "b.txt", "u2", "The disk is full.");
            Assert.Equal(FailedIcon, TrayIconColor());

            Click(Field<LinkLabel>(List, "linkLableClearErrors"));

            Assert.Empty(FailedUploads);
            Assert.True(Called("CancelUpload u2"));
            Assert.Equal(DisconnectedIcon, TrayIconColor());
        }

        [Fact]
        public void ASecondFailureOfTheSameUpload_KeepsOneEntryAndTheListGoesOn()
        {
            Form.ShowProgress(PT.Error, "b.txt", "u2", "The disk is full.");
            Form.ShowProgress(PT.Error, "b.txt", "u2", "The disk is still full.");
            Form.ShowProgress(PT.Queued, "c.txt", "u3", null);

            Assert.Single(FailedUploads);
            Assert.Equal("The disk is still full.", FailedUploads["u2"].ErrorMessage);
            Assert.True(Uploading.ContainsKey("u3"));
        }
    }
}
