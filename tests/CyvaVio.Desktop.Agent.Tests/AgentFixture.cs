using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Xml;
using jabber.protocol.client;
using log4net;
using MellaLor.Utilities.Jabber;
using MellaLor.Utilities.Jabber.Messages;
using Xunit;

namespace CyvaVio.Desktop.Agent.Tests
{
    [CollectionDefinition("Agent")]
    public class AgentCollection : ICollectionFixture<AgentFixture>
    {
    }

    /// <summary>
    /// Starts the bus (run/start-bus.sh: prosody and the registry seed), the agent in this process
    /// through Agent.AgentStart, and a client channel in the same room with its own account.
    /// </summary>
    public class AgentFixture : IDisposable
    {
        // The account run/start-bus.sh registers for the MAPI store; this test client borrows it.
        private const string ClientUser = "READ_TOKEN_PLACEHOLDER";
        private const string ClientPassword = "WRITE_TOKEN_PLACEHOLDER";

        public static readonly string[] AgentNamespaces =
        {
            "http://cyvavio.com/wsf/notification", "http://cyvavio.com/wsf/contacts", "http://cyvavio.com/wsf/files",
            "http://cyvavio.com/wsf/syncinfo", "http://cyvavio.com/wsf/calendars", "http://cyvavio.com/wsf/caldav",
            "http://cyvavio.com/wsf/timedav"
        };

        public readonly ConcurrentDictionary<string, bool> Authorities = new ConcurrentDictionary<string, bool>();
        public readonly BlockingCollection<Message> Messages = new BlockingCollection<Message>();
        public ElvoLixChannel Client { get; private set; }

        public AgentFixture()
        {
            StartBus();
            Agent.AgentStart();

            var connected = new ManualResetEventSlim();
            Client = new ElvoLixChannel(ClientUser, ClientPassword, "TS_", "AgentTests");
            Client.Connected += c => connected.Set();
            Client.AuthorityFound += ns => Authorities[ns] = true;
            Client.Messaging += m => Messages.Add(m);
            Client.StartConnectingToChannel();
            Assert.True(connected.Wait(TimeSpan.FromSeconds(30)), "the test client did not join the room");
            WaitFor(() => AgentNamespaces.All(ns => Authorities.ContainsKey(ns + "#authority")), 30);
        }

        public void Dispose()
        {
            if (Client != null)
            {
                Client.Disconnect();
            }

            Agent.AgentStop();
        }

        /// <summary>
        /// The tests' own bus and registry copy (TestBus), so that what the tests write stays out of
        /// the work tree and agents of other processes stay out of the room.
        /// </summary>
        private static void StartBus()
        {
            TestBus.Start();
        }

        /// <summary>
        /// The web-call layer logs through Agent.Logger, which AgentStart sets.
        /// </summary>
        public static void EnsureLogger()
        {
            if (Agent.Logger == null)
            {
                typeof(Agent).GetProperty("Logger").GetSetMethod(true).Invoke(null, new object[] { LogManager.GetLogger(typeof(Agent)) });
            }
        }

        public static void WaitFor(Func<bool> condition, int seconds)
        {
            var until = DateTime.Now.AddSeconds(seconds);
            while (!condition())
            {
                Assert.True(DateTime.Now < until, "timed out");
                Thread.Sleep(100);
            }
        }

        /// <summary>
        /// Sends an IQ in the namespace with the payload to the namespace's authority and returns
        /// its answer (result or error), or null when none came within the time.
        /// </summary>
        public IQ Ask(string ns, object payload, int seconds = 20)
        {
            var query = Client.CreateQuery(ns, true);
            if (payload != null)
            {
                Payload.Set(payload, query);
            }

            return Ask(query, seconds);
        }

        public IQ Ask(IQ query, int seconds = 20)
        {
            IQ answer = null;
            var answered = new ManualResetEventSlim();
            Client.SendQuery(query, response => { answer = response as IQ; answered.Set(); });
            answered.Wait(TimeSpan.FromSeconds(seconds));
            return answer;
        }

        /// <summary>
        /// The next room message that carries an element of this name in this namespace.
        /// </summary>
        public XmlElement NextBroadcast(string name, string ns, int seconds = 10)
        {
            var until = DateTime.Now.AddSeconds(seconds);
            Message message;
            while (Messages.TryTake(out message, until - DateTime.Now > TimeSpan.Zero ? until - DateTime.Now : TimeSpan.Zero))
            {
                var element = message.GetElementsByTagName(name, ns).OfType<XmlElement>().FirstOrDefault();
                if (element != null)
                {
                    return element;
                }
            }

            return null;
        }
    }
}
