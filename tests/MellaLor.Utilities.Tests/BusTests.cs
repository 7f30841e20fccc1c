using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.CompilerServices;
using System.Threading;
using jabber.protocol;
using jabber.protocol.client;
using MellaLor.Utilities.ElvoLix.Files;
using MellaLor.Utilities.ElvoLix.Notifications;
using MellaLor.Utilities.Jabber;
using MellaLor.Utilities.Jabber.Messages;
using MellaLor.Utilities.Services;
using Xunit;

namespace MellaLor.Utilities.Tests
{
    /// <summary>
    /// Starts the local bus (run/start-bus.sh) with the port of the project's registry seed, copied
    /// into the tests' registry.
    /// </summary>
    public class BusFixture
    {
        public BusFixture()
        {
            var runDir = RunDirectory();
            var seed = Path.Combine(runDir, "registry", "LocalMachine");
            // Only the bus port (the Jabber key): the seed's installed product would mix with the products PaProductsTests writes.
            foreach (var file in Directory.GetFiles(Path.Combine(seed, "software", "minerex west", "pa", "jabber"), "values.xml", SearchOption.AllDirectories))
            {
                var target = Path.Combine(TestEnv.Root, "registry", "LocalMachine", file.Substring(seed.Length + 1));
                Directory.CreateDirectory(Path.GetDirectoryName(target));
                File.Copy(file, target, true);
            }

            using (var start = Process.Start(new ProcessStartInfo("bash", "start-bus.sh") { WorkingDirectory = runDir, UseShellExecute = false }))
            {
                start.WaitForExit();
                Assert.True(start.ExitCode == 0, "run/start-bus.sh failed");
            }
        }

        private static string RunDirectory([CallerFilePath] string sourceFile = "")
        {
            return Path.GetFullPath(Path.Combine(Path.GetDirectoryName(sourceFile), "..", "..", "run"));
        }
    }

    public class BusTests : IClassFixture<BusFixture>
    {
        private const string FilesNamespace = "http://cyvavio.com/wsf/files";
        private const string NotificationNamespace = "http://cyvavio.com/wsf/notification";

        private static ElvoLixChannel StartAgentChannel(string feature, ElvoLixChannel.IQRequestHandler onIQ)
        {
            var agent = new ElvoLixChannel("AGENT_USER_PLACEHOLDER", "AGENT_PASSWORD_PLACEHOLDER", "AG_", "agent" + Guid.NewGuid().ToString("N").Substring(0, 6));
            agent.Configured += channel => channel.AddFeature(feature);
            if (onIQ != null)
            {
                agent.IQReceived += onIQ;
            }
            agent.StartConnectingToChannel();
            return agent;
        }

        private static void WaitFor(Func<bool> condition)
        {
            var until = DateTime.Now.AddSeconds(30);
            while (!condition() && DateTime.Now < until)
            {
                Thread.Sleep(100);
            }
            Assert.True(condition());
        }

        [Fact]
        public void A_ChannelFindsTheAuthorityAndGetsItsAnswer()
        {
            var agent = StartAgentChannel(FilesNamespace + "#authority", (channel, iq) =>
            {
                if (channel.IsCaps(iq) || iq.Type == IQType.result)
                {
                    return;
                }
                var request = iq.Get<FileRenameRequest>();
                var response = iq.GetResponse(iq.OwnerDocument);
                response.Set(new FileRenameResponse(request.NewFileName == "b.txt"));
                channel.RespondToQuery(response);
            });
            WaitFor(() => agent.IsConnected);
            var client = new ElvoLixChannel("READ_TOKEN_PLACEHOLDER", "WRITE_TOKEN_PLACEHOLDER", "T_", "client");
            var found = new ManualResetEvent(false);
            client.AuthorityFound += ns => { if (ns == FilesNamespace + "#authority") found.Set(); };
            client.StartConnectingToChannel();
            try
            {
                Assert.True(found.WaitOne(30000), "the files authority was not found");

                Element answer = null;
                var answered = new ManualResetEvent(false);
                var query = client.CreateQuery(FilesNamespace);
                query.Set(new FileRenameRequest { NewFileName = "b.txt" });
                client.SendQuery(query, response => { answer = response; answered.Set(); });

                Assert.True(answered.WaitOne(30000), "no answer");
                Assert.True(((IQ)answer).Get<FileRenameResponse>().IsSuccess);
            }
            finally
            {
                client.Disconnect();
                agent.Disconnect();
            }
        }

        [Fact]
        public void B_BroadcastNotificationRaisesTheServiceEvent()
        {
            var agent = StartAgentChannel(NotificationNamespace + "#authority", null);
            var service = new ContentManagerService("READ_TOKEN_PLACEHOLDER", "WRITE_TOKEN_PLACEHOLDER", "T_");
            try
            {
                WaitFor(() => agent.IsConnected);
                string title = null;
                var raised = new ManualResetEvent(false);
                service.UpdateRequired += (messageTitle, description, url) => { title = messageTitle; raised.Set(); };

                // The service may join the room after the first broadcast: send until it is heard.
                for (int i = 0; i < 30 && !raised.WaitOne(0); i++)
                {
                    var message = agent.CreateNewMessage();
                    UpdateMessage.Attach(message, "Update", "A new version", "http://127.0.0.1/update", NotificationNamespace);
                    agent.BroadcastMessage(message);
                    raised.WaitOne(1000);
                }

                Assert.Equal("Update", title);
            }
            finally
            {
                agent.Disconnect();
            }
        }

        [Fact]
        public void C_RequestWithoutAuthorityTimesOut()
        {
            var service = new ContentManagerService("READ_TOKEN_PLACEHOLDER", "WRITE_TOKEN_PLACEHOLDER", "T_");

            Assert.Throws<TimeoutException>(() => service.GetFolderTree("/"));
        }
    }
}
