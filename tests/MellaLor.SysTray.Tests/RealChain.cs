using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using MellaLor.Utilities.ElvoLix.Notifications;
using MellaLor.Utilities.ElvoLix.Signon;
using MellaLor.Utilities.Jabber.Handlers;
using MellaLor.Utilities.Jabber.Messages;
using MellaLor.Utilities.Services;
using Xunit;

namespace MellaLor.SysTray.Tests
{
    /// <summary>
    /// The agent (011) in this process on the tests' bus, its web service the in-process stand-in
    /// (stubs/AdcServer) at the ADCURL of the registry copy's single-registration product SLWB,
    /// whose firm has time and billing. The agent is signed on by a uidisplay authority answered
    /// here; the tray's content manager logs in with the tests' own bus account.
    /// </summary>
    public sealed class RealChain : IDisposable
    {
        private const string AuthorityUser = "SYSTRAY_TESTS_AUTHORITY";
        private const string TrayUser = "SYSTRAY_TESTS_TRAY";
        private const string Password = "systray-tests-password";

        private readonly ContentManagerService _authority;

        public RealChain()
        {
            Tray.StartBus();
            Adc = new AdcServer.AdcService(TestBus.AdcPort, Path.Combine(TestBus.Root, "adc-" + Guid.NewGuid().ToString("N")));
            Adc.Start();
            lock (Adc.Store.Lock)
            {
                Account.Features["TimeAndBilling"] = new Dictionary<string, string> { { "TimeCreateAllowed", "true" }, { "QuickBooksAccess", "true" } };
                // The firm's one client and matter (folders of the second level are its matters):
                // the timer detail page lists them (Mono's BindingSource can't bind an empty list).
                foreach (var folder in new[] { "Acme", "Acme/Acme lease" })
                {
                    Directory.CreateDirectory(Adc.Store.DiskPath(Account, folder));
                    Account.Items[folder] = new AdcServer.ItemMeta { IsFolder = true };
                }
            }

            TestBus.Register(AuthorityUser, Password);
            TestBus.Register(TrayUser, Password);
            _authority = new ContentManagerService(AuthorityUser, Password, "TA_", () => new[] { UIDisplayHandler.UIDisplayNamespace + "#authority" });
            _authority.OnMultiSignonData += (request, answer) => answer(new MultiSignonResponse
            {
                ProfileIdentifier = "systray-tests",
                Signons = new SignonList { new Signon { GenericProduct = "SLWB", RegistrationKey = "RK-SLWB-1", SignonToken = "systray-tests-token", PrismGuidKey = "PrismGuid", PrismGuid = Guid.NewGuid().ToString() } }
            }, false);
            AgentCall("AgentStart");

            TrayService = new ContentManagerService(TrayUser, Password, "ST_", () => new List<string>());
            Tray.WaitFor(() => TrayService.ConnectionStatus == ConnectionStatus.Connected, 90);
        }

        public AdcServer.AdcService Adc { get; private set; }
        public ContentManagerService TrayService { get; private set; }

        /// <summary>The stand-in's account the agent's session runs on (the default firm).</summary>
        public AdcServer.Account Account
        {
            get { return Adc.Store.GetOrCreateAccount(Adc.Store.DefaultFirm); }
        }

        public void Dispose()
        {
            Disconnect(TrayService);
            AgentCall("AgentStop");
            Disconnect(_authority);
            Adc.Dispose();
        }

        /// <summary>
        /// Leaves the bus for good: a content manager connects again 5 s after its channel is
        /// lost, and this authority would then answer the sign-on of a later agent in this process.
        /// </summary>
        public static void Disconnect(ContentManagerService service)
        {
            var channel = (MellaLor.Utilities.Jabber.ElvoLixChannel)Field(service, "_channel");
            var reconnect = typeof(ContentManagerService).GetMethod("ChannelOnDisconnected", BindingFlags.NonPublic | BindingFlags.Instance);
            var disconnected = typeof(MellaLor.Utilities.Jabber.ElvoLixChannel).GetEvent("Disconnected");
            disconnected.RemoveEventHandler(channel, Delegate.CreateDelegate(disconnected.EventHandlerType, service, reconnect));
            channel.Disconnect();
        }

        /// <summary>
        /// Agent.AgentStart/AgentStop (the agent's class is internal to its exe), called outside the
        /// caller's synchronization context: under Mono a synchronous web request (the agent's
        /// session end at the stop) leaves a continuation posted to the calling thread's context;
        /// in a test method that is xunit's, which then waits for it while no one pumps the thread,
        /// and the test host hangs.
        /// </summary>
        public static void AgentCall(string method)
        {
            if (method == "AgentStart")
                UseTheAgentsConfiguration();
            var context = System.Threading.SynchronizationContext.Current;
            System.Threading.SynchronizationContext.SetSynchronizationContext(null);
            try
            {
                typeof(CyvaVio.Desktop.Agent.Providers.CentralSignon).Assembly.GetType("CyvaVio.Desktop.Agent.Agent", true).GetMethod(method).Invoke(null, null);
            }
            finally
            {
                System.Threading.SynchronizationContext.SetSynchronizationContext(context);
            }
        }

        /// <summary>
        /// The tests run in the test host's domain, whose configuration is the host's: the agent's
        /// (this assembly's .config, the agent's App.config) is put in its place in Mono's
        /// ConfigurationManager, so the agent finds its connection string and providers.
        /// </summary>
        private static void UseTheAgentsConfiguration()
        {
            var system = typeof(System.Configuration.ConfigurationManager).GetField("configSystem", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            var map = new System.Configuration.ExeConfigurationFileMap { ExeConfigFilename = typeof(RealChain).Assembly.Location + ".config" };
            system.GetType().GetField("cfg", BindingFlags.NonPublic | BindingFlags.Instance)
                  .SetValue(system, System.Configuration.ConfigurationManager.OpenMappedExeConfiguration(map, System.Configuration.ConfigurationUserLevel.None));
        }

        private static object Field(object owner, string name)
        {
            return owner.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(owner);
        }
    }
}
