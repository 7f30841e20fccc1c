using System.Windows.Forms;
using MellaLor.SysTray.UI;
using MellaLor.Utilities.ElvoLix.Notifications;
using Xunit;

namespace MellaLor.SysTray.Tests
{
    /// <summary>
    /// The tray icon and the offline notices follow the connection the agent reports.
    /// </summary>
    public class ConnectivityTests : TrayTest
    {
        [Fact]
        public void TheTrayStartsOffline_WithoutANotice()
        {
            Assert.Equal(DisconnectedIcon, TrayIconColor());
            Assert.Null(Tray.OpenForm<ConnectionStateBox>());
        }

        [Fact]
        public void GoingOffline_ShowsTheConnectBox_WhoseLinkAsksTheAgentToConnect()
        {
            Service.RaiseConnectionChanged(ConnectionStatus.Connected);
            Assert.Equal(ConnectedIcon, TrayIconColor());

            Service.RaiseConnectionChanged(ConnectionStatus.NotConnected);
            var box = Tray.OpenForm<ConnectBox>();
            Assert.NotNull(box);
            Assert.Equal(DisconnectedIcon, TrayIconColor());

            Find<LinkLabel>(box, "linkLabelAction").Links[0].Enabled = true;
            typeof(LinkLabel).GetMethod("OnLinkClicked", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)
                             .Invoke(Find<LinkLabel>(box, "linkLabelAction"), new object[] { new LinkLabelLinkClickedEventArgs(Find<LinkLabel>(box, "linkLabelAction").Links[0]) });
            Assert.True(Called("Connect"));
            Assert.True(box.IsTrying);
            Assert.Equal("Trying to connect", box.Text);

            Service.RaiseConnectionChanged(ConnectionStatus.Connected);
            Assert.True(box.IsDisposed);
            Assert.Equal(ConnectedIcon, TrayIconColor());
        }

        [Fact]
        public void AfterASignOff_TheSignInBoxSignsOnAgain()
        {
            Service.RaiseConnectionChanged(ConnectionStatus.Connected);
            Service.UserHasSignedOff = true;
            Service.RaiseConnectionChanged(ConnectionStatus.NotConnected);

            var box = Tray.OpenForm<SignInBox>();
            Assert.NotNull(box);
            Assert.Null(Tray.OpenForm<ConnectBox>());
            var link = Find<LinkLabel>(box, "linkLabelAction");
            typeof(LinkLabel).GetMethod("OnLinkClicked", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)
                             .Invoke(link, new object[] { new LinkLabelLinkClickedEventArgs(link.Links[0]) });

            Assert.True(Called("SignOn"));
            Assert.Equal("Signing in", box.Text);
        }

        [Fact]
        public void AnUpdateRequired_ShowsTheUpdateBoxWithTheAgentsTexts()
        {
            Service.RaiseUpdateRequired("Version 9 required", "Install version 9 now.", "http://127.0.0.1/update");

            var box = Tray.OpenForm<UpdateBox>();
            Assert.NotNull(box);
            Assert.Equal("Version 9 required", box.Text);
            Assert.Equal("Install version 9 now.", Find<RichTextBox>(box).Text);
            Assert.Equal("http://127.0.0.1/update", box.UpdateUrl);
        }

        [Fact]
        public void ASpeedbump_ShowsTheSpeedbumpBox_WithTheTranslatedTextsWhereTheAgentSentNone()
        {
            Service.RaiseSpeedbump(null, null, "http://127.0.0.1/update");

            var box = Tray.OpenForm<SpeedbumpBox>();
            Assert.NotNull(box);
            Assert.Equal("Update available", box.Text);
            Assert.Equal("Please install the update when convenient.", Find<RichTextBox>(box).Text);
            Assert.Equal("A new version is available.", Find<Label>(box, "labelFooter").Text);
        }
    }
}
