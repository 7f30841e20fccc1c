using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Resources;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using CyvaVio.DesktopCosi;
using CyvaVio.DesktopCosi.Helpers;
using MellaLor.Utilities.ElvoLix.Notifications;
using MellaLor.Utilities.Helpers;
using MellaLor.Utilities.Jabber.Handlers;
using MellaLor.Utilities.Services;
using Microsoft.Win32;
using OnePassServer;
using MellaLor.Tests.Shared;
using Xunit;

namespace MellaLor.SysTray.Tests
{
    /// <summary>
    /// Sign-on end to end: the agent (011, in this process) asks the bus's uidisplay authority for
    /// sign-on data; the tray answers through 012 DesktopCosi (its login dialog used as a user would)
    /// against the sign-on stand-in, and the agent starts its web-service session with the token.
    /// </summary>
    public class SignOnTests : TrayTest
    {
        private const string TrayUser = "SYSTRAY_TESTS_SIGNON_TRAY";
        private const string TrayPassword = "systray-tests-signon-tray";
        private const string Password = "ann-password";
        private const string OnePassKey = @"Software\Minerex West\PA\OnePass\";
        private const string ProductUrls = @"Software\Minerex West\PA\InstalledProducts\SLWB\ProductURLs\";

        [Fact]
        public void TheAgentsCentralSignon_GetsATokenFromTheTray_OverTheBus()
        {
            // The per-user data (the agent's database, the tray's token store) of this test's own,
            // apart from other test processes under the same HOME.
            var dataHome = Environment.GetEnvironmentVariable("XDG_DATA_HOME");
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", System.IO.Path.Combine(TestBus.Root, "signon-data-" + Guid.NewGuid().ToString("N")));
            SignOnKeys.Use();
            var signOn = new SignOnService(LocalBus.FreePort());
            signOn.Start();
            var adc = new AdcServer.AdcService(LocalBus.FreePort(), System.IO.Path.Combine(TestBus.Root, "adc-" + Guid.NewGuid().ToString("N")));
            adc.Start();
            var environment = Form.Presenter.GetTargetEnvironment;
            var oldAdcUrl = Registry.GetValue(@"HKEY_LOCAL_MACHINE\" + ProductUrls + environment, "ADCURL", null);
            var agentStarted = false;
            ContentManagerService trayService = null;
            try
            {
                // The sign-on hosts and the product's web service: the stand-ins of this test.
                using (var hklm = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32))
                {
                    foreach (var name in new[] { "QA", "PROD" })
                    using (var key = hklm.CreateSubKey(OnePassKey + name))
                    {
                        key.SetValue("ServicesURL", signOn.BaseUrl + "/");
                        key.SetValue("SignonURL", signOn.BaseUrl + "/signon");
                        key.SetValue("UIURL", signOn.BaseUrl);
                    }
                    using (var key = hklm.CreateSubKey(ProductUrls + environment))
                        key.SetValue("ADCURL", adc.BaseUrl);
                }
                var user = new User
                {
                    UserName = "ann-" + Guid.NewGuid().ToString("N").Substring(0, 8),
                    Password = Password,
                    EmailAddress = "ann@example.test",
                    RegisteredProducts = new List<RegisteredProduct>
                    {
                        new RegisteredProduct { ProductCode = "SLWB", RegistrationKeys = new List<RegKey> { new RegKey { RegistrationKey = "RK-SLWB-1" } } }
                    }
                };
                signOn.State.Seed(new SeedData
                {
                    ApiKeys = new List<ApiKey> { new ApiKey { Key = SignOnKeys.DskadcApiKey, Secret = SignOnKeys.DskadcApiKeySecret } },
                    Users = new List<User> { user }
                });

                // No token kept from before: the tray signs on at its login dialog.
                var cosiEnvironment = environment == "PROD" || environment == "HOTPROD" ? OnePassEnvironment.Live : OnePassEnvironment.QA;
                var trayStore = (StoreProvider)Private(Private(Form, "_desktopCosi"), "_localStoreProvider");
                trayStore.DeleteToken("DSKADC", cosiEnvironment, null);

                TestBus.Register(TrayUser, TrayPassword);
                trayService = new ContentManagerService(TrayUser, TrayPassword, "ST_",
                    () => new List<string> { UIDisplayHandler.UIDisplayNamespace + "#authority" });
                UseContentManager(Form.Presenter, trayService);

                var agent = typeof(CyvaVio.Desktop.Agent.Providers.CentralSignon).Assembly.GetType("CyvaVio.Desktop.Agent.Agent");
                RealChain.AgentCall("AgentStart");
                agentStarted = true;

                // The user at the tray's login dialog.
                var user_ = Task.Run(() =>
                {
                    var login = WaitForDialog("FrmLogin", "UserName");
                    login.Invoke((Action)(() =>
                    {
                        login.Controls.Find("UserName", true).Single().Text = user.UserName;
                        login.Controls.Find("Password", true).Single().Text = Password;
                    }));
                    login.BeginInvoke((Action)(() => ((Button)login.Controls.Find("SignOn", true).Single()).PerformClick()));
                });

                CyvaVio.Desktop.Agent.Providers.CentralSignon centralSignon = null;
                Tray.WaitFor(() => (centralSignon = (CyvaVio.Desktop.Agent.Providers.CentralSignon)Private(Private(agent, "_agent"), "_centralSignon")) != null
                                   && centralSignon.IsConnected, 90);
                Assert.True(user_.Wait(TimeSpan.FromSeconds(5)));

                // The agent's web-service session runs on a token the sign-on service issued for
                // the user's SLWB registration.
                var tokens = Reachable<MellaLor.JabberAgentService.ADC.ADCProductConnection>(centralSignon.Providers)
                    .Select(c => (string)Private(c, "_signonToken")).ToList();
                Assert.Single(tokens);
                string accessToken;
                User owner;
                Assert.Equal(State.Ok, signOn.State.CreateAccessToken(tokens[0], "SLWB", out accessToken));
                Assert.Equal(State.Ok, signOn.State.Authenticate(accessToken, out owner));
                Assert.Equal(user.UserName, owner.UserName);

                // The tray keeps its sign-on, and hears over the bus that the agent is signed on.
                Assert.NotNull(trayStore.GetToken("DSKADC", cosiEnvironment, null));
                Tray.WaitFor(() => trayService.ConnectionStatus == ConnectionStatus.Connected, 20);
                Assert.NotEqual(string.Empty, trayService.UserProfile);

                // The agent asks the tray for a transfer token (the web time-and-billing link).
                // SysTrayForm has no API keys to hand 012's GetTransferToken, which, unlike
                // GetMultipleSignons, takes no DSKADC keys in their place and fails on the missing
                // keys: the tray refuses the request and the agent's request fails (no hang).
                var transfer = new ManualResetEventSlim();
                MellaLor.Utilities.ElvoLix.Files.TransferTokenResponse transferToken = null;
                Exception transferError = null;
                centralSignon.GetTransferToken().AddCallback(
                    answer => { transferToken = answer.Data; transfer.Set(); return answer; },
                    error => { transferError = error.Exception; transfer.Set(); return error; });
                Tray.WaitFor(() => transfer.IsSet, 30);
                Assert.Null(transferToken);
                Assert.NotNull(transferError);
            }
            finally
            {
                if (agentStarted)
                    RealChain.AgentCall("AgentStop");
                if (trayService != null)
                    RealChain.Disconnect(trayService);
                Registry.SetValue(@"HKEY_LOCAL_MACHINE\" + ProductUrls + environment, "ADCURL", oldAdcUrl ?? TestBus.AdcUrl);
                adc.Dispose();
                signOn.Dispose();
                SignOnKeys.UseShippedResources();
                Environment.SetEnvironmentVariable("XDG_DATA_HOME", dataHome);
                LeaveTheRunnersContext();
            }
        }

        /// <summary>The open dialog of the type (by class name), once shown with the control.</summary>
        private static Form WaitForDialog(string typeName, string controlName)
        {
            var until = DateTime.UtcNow.AddSeconds(60);
            while (DateTime.UtcNow < until)
            {
                Form[] forms;
                try
                {
                    forms = Application.OpenForms.Cast<Form>().ToArray();
                }
                catch (InvalidOperationException)
                {
                    continue;
                }
                foreach (var form in forms.Where(f => f.GetType().Name == typeName))
                {
                    try
                    {
                        if (form.IsHandleCreated && !form.IsDisposed
                            && (bool)form.Invoke((Func<bool>)(() => form.Visible && form.Controls.Find(controlName, true).Any())))
                            return form;
                    }
                    catch (InvalidOperationException)
                    {
                    }
                }
                Thread.Sleep(50);
            }
            throw new TimeoutException("no " + typeName + " opened");
        }

        private static object Private(object owner, string name)
        {
            var type = owner as Type ?? owner.GetType();
            var field = type.GetField(name, BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static);
            return field.GetValue(owner is Type ? null : owner);
        }

        /// <summary>
        /// The objects of the type reachable from the root through the fields of the product's own
        /// classes and through collections.
        /// </summary>
        private static IEnumerable<T> Reachable<T>(object root) where T : class
        {
            var seen = new HashSet<object>(new SameObject());
            var queue = new Queue<object>();
            queue.Enqueue(root);
            while (queue.Count > 0 && seen.Count < 10000)
            {
                var item = queue.Dequeue();
                if (item == null || item is string || item.GetType().IsPrimitive || !seen.Add(item))
                    continue;
                if (item is T)
                    yield return (T)item;
                if (item is IEnumerable && item.GetType().Namespace == "System.Collections.Generic")
                {
                    foreach (var element in ((IEnumerable)item).Cast<object>().ToList())
                        queue.Enqueue(element);
                    continue;
                }
                var ns = item.GetType().Namespace ?? string.Empty;
                if (!ns.StartsWith("CyvaVio") && !ns.StartsWith("MellaLor"))
                    continue;
                for (var type = item.GetType(); type != null; type = type.BaseType)
                    foreach (var field in type.GetFields(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.DeclaredOnly))
                        if (!field.FieldType.IsPrimitive && !typeof(Delegate).IsAssignableFrom(field.FieldType))
                            queue.Enqueue(field.GetValue(item));
            }
        }

        private class SameObject : IEqualityComparer<object>
        {
            public new bool Equals(object x, object y) => ReferenceEquals(x, y);
            public int GetHashCode(object obj) => System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(obj);
        }
    }

    /// <summary>
    /// The sign-on key material of this test. The shipped resources of 012 hold no keys, so the test
    /// puts a ResourceManager of its own into Properties.Resources, holding a passphrase and DSKADC
    /// API keys made here and encrypted here with 012's SecurityUtility; the sign-on stand-in is
    /// seeded with the same API keys.
    /// </summary>
    internal static class SignOnKeys
    {
        public static readonly string Passphrase = Guid.NewGuid().ToString("N");
        public static readonly string DskadcApiKey = Guid.NewGuid().ToString("N");
        public static readonly string DskadcApiKeySecret = Guid.NewGuid().ToString("N");

        private static readonly Type ResourcesType = typeof(DesktopCosi).Assembly.GetType("CyvaVio.DesktopCosi.Properties.Resources");
        private static readonly FieldInfo ResourceMan = ResourcesType.GetField("resourceMan", BindingFlags.NonPublic | BindingFlags.Static);
        private static readonly TestResources Resources = new TestResources();

        static SignOnKeys()
        {
            Resources.Values["SecurityKey"] = Passphrase;
            var encrypt = typeof(SecurityUtility).GetMethod("Encrypt", BindingFlags.NonPublic | BindingFlags.Static, null, new[] { typeof(string), typeof(string) }, null);
            foreach (var environment in new[] { "QA", "PROD" })
            {
                Resources.Values[environment + "EncryptedDSKADCApiKey"] = (string)encrypt.Invoke(null, new object[] { DskadcApiKey, Passphrase });
                Resources.Values[environment + "EncryptedDSKADCApiKeySecret"] = (string)encrypt.Invoke(null, new object[] { DskadcApiKeySecret, Passphrase });
            }
        }

        public static void Use()
        {
            ResourceMan.SetValue(null, Resources);
        }

        public static void UseShippedResources()
        {
            ResourceMan.SetValue(null, null);
        }

        private class TestResources : ResourceManager
        {
            public readonly Dictionary<string, string> Values = new Dictionary<string, string>();
            private readonly ResourceManager _shipped = new ResourceManager("CyvaVio.DesktopCosi.Properties.Resources", typeof(DesktopCosi).Assembly);

            public override string GetString(string name, CultureInfo culture)
            {
                string value;
                return Values.TryGetValue(name, out value) ? value : _shipped.GetString(name, culture);
            }

            public override object GetObject(string name, CultureInfo culture)
            {
                return _shipped.GetObject(name, culture);
            }
        }
    }
}
