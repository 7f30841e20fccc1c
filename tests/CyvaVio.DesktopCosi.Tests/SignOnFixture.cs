using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using CyvaVio.DesktopCosi.Helpers;
using CyvaVio.DesktopCosi.Services;
using MellaLor.Utilities.Helpers;
using Microsoft.Win32;
using OnePassServer;
using Xunit;

namespace CyvaVio.DesktopCosi.Tests
{
    [CollectionDefinition("SignOn")]
    public class SignOnCollection : ICollectionFixture<SignOnFixture>
    {
    }

    /// <summary>
    /// The UI parent DesktopCosi gets, as the tray's adapter is: a form on its own UI thread.
    /// </summary>
    public class TestParentForm : Form, IUserInterface
    {
        private int _cosiFormsShown;

        public int CosiFormsShown
        {
            get { return Volatile.Read(ref _cosiFormsShown); }
        }

        public void OnCosiFormShown(object sender, EventArgs e)
        {
            Interlocked.Increment(ref _cosiFormsShown);
        }

        public void OnCosiFormClosed(object sender, EventArgs e)
        {
        }
    }

    /// <summary>
    /// The sign-on stand-in (stubs/OnePassServer) on a free 127.0.0.1 port, seeded with the tests'
    /// API keys and accounts; the registry values that point the QA OnePass hosts at it; the test
    /// key material in 012's resources; and the UI parent on its own thread.
    /// </summary>
    public class SignOnFixture : IDisposable
    {
        public const string Password = "ann-password";
        public const string ProductKey = "PK-TEST";
        public const string PrismGuid = "7d0c5a8e-2f41-4b6a-9e3d-5c1b2a3f4e60";

        private readonly Thread _uiThread;

        public SignOnFixture()
        {
            TestKeys.UseTestKeys();

            Server = new SignOnService(FreePort());
            Server.Start();

            using (var hklm = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32))
            using (var qa = hklm.CreateSubKey(@"Software\Minerex West\PA\OnePass\QA"))
            {
                qa.SetValue("ServicesURL", Server.BaseUrl + "/");
                qa.SetValue("SignonURL", Server.BaseUrl + "/signon");
                qa.SetValue("UIURL", Server.BaseUrl);
            }

            Server.State.Seed(new SeedData
            {
                ApiKeys = new List<ApiKey>
                {
                    new ApiKey { Key = TestKeys.DskadcApiKey, Secret = TestKeys.DskadcApiKeySecret },
                    new ApiKey { Key = TestKeys.ProductApiKey, Secret = TestKeys.ProductApiKeySecret }
                }
            });

            var ready = new ManualResetEventSlim();
            _uiThread = new Thread(() =>
            {
                Parent = new TestParentForm { Text = "Sign-on test parent" };
                Parent.Shown += (s, e) => ready.Set();
                Application.Run(Parent);
            });
            _uiThread.SetApartmentState(ApartmentState.STA);
            _uiThread.IsBackground = true;
            _uiThread.Start();
            Assert.True(ready.Wait(TimeSpan.FromSeconds(30)), "the UI parent did not start");
        }

        public SignOnService Server { get; private set; }
        public TestParentForm Parent { get; private set; }

        /// <summary>
        /// A new account "name" (password Password) with the given products and their keys
        /// ("P1:RK-1a,RK-1b").
        /// </summary>
        public User NewUser(params string[] registrations)
        {
            var name = "user-" + Guid.NewGuid().ToString("N").Substring(0, 8);
            var user = new User
            {
                UserName = name,
                Password = Password,
                EmailAddress = name + "@example.test",
                RegisteredProducts = registrations.Select(r => new OnePassServer.RegisteredProduct
                {
                    ProductCode = r.Split(':')[0],
                    RegistrationKeys = r.Split(':')[1].Split(',').Select(k => new OnePassServer.RegKey
                    {
                        RegistrationKey = k,
                        Properties = new List<OnePassServer.Properties> { new OnePassServer.Properties { Key = "PrismGuid", Value = PrismGuid + "-" + k } }
                    }).ToList()
                }).ToList()
            };
            Server.State.Seed(new SeedData { Users = new List<User> { user } });
            return user;
        }

        public DesktopCosi NewCosi(StoreProvider store, string statusCheckUrl = null)
        {
            return new DesktopCosi(OnePassEnvironment.QA, Parent, store, statusCheckUrl);
        }

        public static StoreProvider NewStore()
        {
            return new StoreProvider(TestEnv.NewFolder());
        }

        /// <summary>
        /// Runs the call off the UI thread, as the tray does for the agent's requests.
        /// </summary>
        public static Task<T> Start<T>(Func<T> call)
        {
            return Task.Factory.StartNew(call, CancellationToken.None, TaskCreationOptions.LongRunning, TaskScheduler.Default);
        }

        public static T Finish<T>(Task<T> call)
        {
            Assert.True(call.Wait(TimeSpan.FromSeconds(60)), "the sign-on call did not end");
            return call.Result;
        }

        /// <summary>
        /// The account a sign-on token signs on, found as a target product finds it: an access token
        /// for the sign-on token, authenticated.
        /// </summary>
        public string SignonTokenOwner(string signonToken, string product)
        {
            var accessToken = Service().CreateAccessToken(TestKeys.ProductApiKey, TestKeys.ProductApiKeySecret, signonToken, product, ProductKey);
            return AccessTokenOwner(accessToken, product);
        }

        public string AccessTokenOwner(string accessToken, string product)
        {
            return Service().AuthenticateAccessToken(TestKeys.DskadcApiKey, TestKeys.DskadcApiKeySecret, accessToken, product, ProductKey).Profile.EmailAddress;
        }

        public bool Revoke(string accessToken)
        {
            return Server.State.Revoke(accessToken);
        }

        private static OnePassService Service()
        {
            return new OnePassService(OnePassEnvironment.QA, new WebRequestHelper());
        }

        private static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        public void Dispose()
        {
            Parent.BeginInvoke((Action)Parent.Close);
            _uiThread.Join(TimeSpan.FromSeconds(10));
            Server.Dispose();
        }
    }
}
