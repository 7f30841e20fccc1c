using System.Linq;
using jabber.protocol.client;
using MellaLor.Utilities.ElvoLix.Files;
using MellaLor.Utilities.ElvoLix.Notifications;
using MellaLor.Utilities.ElvoLix.Resources;
using MellaLor.Utilities.Jabber.Messages;
using MellaLor.Utilities.Services;
using CyvaVio.Desktop.Agent.NetworkStatus;
using CyvaVio.Desktop.Agent.Providers;
using Xunit;

namespace CyvaVio.Desktop.Agent.Tests
{
    /// <summary>
    /// The agent started by AgentStart on the local bus, asked by a client in the same room: the jobs
    /// that need no web service.
    /// </summary>
    [Collection("Agent")]
    public class AgentBusTests
    {
        private const string Notification = "http://cyvavio.com/wsf/notification";
        private const string Files = "http://cyvavio.com/wsf/files";
        private const string SyncInfo = "http://cyvavio.com/wsf/syncinfo";
        private const string CalDav = "http://cyvavio.com/wsf/caldav";

        private readonly AgentFixture _bus;

        public AgentBusTests(AgentFixture bus)
        {
            _bus = bus;
        }

        private static ErrorInformation ErrorOf(IQ answer)
        {
            Assert.NotNull(answer);
            Assert.Equal(IQType.error, answer.Type);
            return Payload.Get<ErrorInformation>(answer);
        }

        [Fact]
        public void TheAgentJoinsTheRoomAsTheAuthorityOfItsNamespaces()
        {
            foreach (var ns in AgentFixture.AgentNamespaces)
            {
                Assert.True(_bus.Authorities.ContainsKey(ns + "#authority"), ns);
            }
        }

        [Fact]
        public void IsSignedOn_IsAnsweredWithTheSignOnState()
        {
            var answer = _bus.Ask(Notification, new IsSignedOnRequest());

            Assert.NotNull(answer);
            Assert.Equal(IQType.result, answer.Type);
            var state = Payload.Get<IsSignedOnResponse>(answer);
            // No product is signed on: nothing answers the sign-on UI here.
            Assert.False(state.IsSignedOn);
            Assert.Equal(string.Empty, state.UserProfile);
        }

        [Fact]
        public void SignOff_IsRememberedUntilTheUserSignsOnAgain()
        {
            var signedOff = Payload.Get<IsSignedOnResponse>(_bus.Ask(Notification, new SignOffRequest()));
            Assert.True(signedOff.UserHasSignedOff);
            Assert.False(signedOff.IsSignedOn);

            // A disconnect keeps the sign-off as it is.
            Assert.True(Payload.Get<IsSignedOnResponse>(_bus.Ask(Notification, new DisconnectRequest())).UserHasSignedOff);

            // Signing on clears it. Without a sign-on UI in the room the attempt is retried every 4 s
            // and the request stays unanswered (CentralSignon.InternalConnect), so the state is asked.
            _bus.Ask(Notification, new SignOnRequest(), 5);
            var signedOn = Payload.Get<IsSignedOnResponse>(_bus.Ask(Notification, new IsSignedOnRequest()));
            Assert.False(signedOn.UserHasSignedOff);
            Assert.False(signedOn.IsSignedOn);

            // A disconnect ends the retrying attempt.
            Assert.False(Payload.Get<IsSignedOnResponse>(_bus.Ask(Notification, new DisconnectRequest())).UserHasSignedOff);
        }

        [Fact]
        public void FeatureAndProviderQueries_WithoutASignedOnProductAreAnsweredNoProvider()
        {
            var feature = ErrorOf(_bus.Ask(SyncInfo, new FeatureRequest { ProductFamily = PaProductFamily.Orion }));
            Assert.Equal(ErrorInformation.ErrorTypes.NoProvider, feature.Code);

            var metadata = ErrorOf(_bus.Ask(SyncInfo, new ProviderMetadataRequest { ProductFamily = PaProductFamily.Orion }));
            Assert.Equal(ErrorInformation.ErrorTypes.NoProvider, metadata.Code);
        }

        [Fact]
        public void FileDelete_OfMoreFilesThanItsThrottleWithoutAProviderIsAnsweredWithEachFailed()
        {
            // Each path throws for want of a provider; the throttle lets three requests run at once.
            var paths = Enumerable.Range(1, 4).Select(i => new FilePaths(@"\\Nowhere\file" + i + ".txt", "/tmp/file" + i + ".txt")).ToList();

            var answer = _bus.Ask(Files, new FileDeleteRequest(paths));

            Assert.NotNull(answer);
            Assert.Equal(IQType.result, answer.Type);
            var response = Payload.Get<FileDeleteResponse>(answer);
            Assert.Equal(4, response.FailedRequests.Count);
            Assert.Empty(response.SuccessfulRequests);
        }

        [Fact]
        public void Resources_AreServedFromTheLocalStoreTheSessionStartWrote()
        {
            new ResourcesFileStorageProvider().UpdateResourceStorage(new[]
            {
                new ResourceMessageItem { Key = "DAV.Test.Greeting", Message = "Hello from the store" }
            });
            ResourcesStorageFactory.Instance().Refresh();

            var answer = _bus.Ask(CalDav, new ResourcesRequest());

            Assert.NotNull(answer);
            Assert.Equal(IQType.result, answer.Type);
            var resources = Payload.Get<ResourcesResponse>(answer).Resources;
            Assert.Equal("Hello from the store", resources.Single(r => r.Key == "DAV.Test.Greeting").Message);
        }

        [Fact]
        public void AQueryTheAgentDoesNotServeGetsNoAnswerFromIt()
        {
            // The agent leaves such a query unhandled; its bus client then refuses it as XMPP asks
            // (service-unavailable), with no ErrorInformation of the agent in it.
            // A payload of a type the files namespace does not route.
            AssertRefusedByTheBusClient(_bus.Ask(Files, new IsSignedOnRequest(), 3));
            // A query without a payload.
            AssertRefusedByTheBusClient(_bus.Ask(Notification, null, 3));
        }

        private static void AssertRefusedByTheBusClient(IQ answer)
        {
            Assert.NotNull(answer);
            Assert.Equal(IQType.error, answer.Type);
            Assert.Equal(1, answer.GetElementsByTagName("service-unavailable", "urn:ietf:params:xml:ns:xmpp-stanzas").Count);
            Assert.NotEqual(typeof(ErrorInformation), Payload.GetPayloadType(answer));
        }

        [Fact]
        public void ServiceNoticesAreBroadcastToTheRoom()
        {
            UpdateNotifier.OnUpdateRequired("Update", "Version 9 is required", "http://127.0.0.1/update");
            var update = _bus.NextBroadcast(UpdateMessage.ElementName, Notification);
            Assert.NotNull(update);
            Assert.Equal("Version 9 is required", update.GetAttribute("description"));

            SpeedbumpNotifier.OnSpeedbumpNotify("Notice", "Read this first", "http://127.0.0.1/notice");
            Assert.NotNull(_bus.NextBroadcast(SpeedbumpMessage.ElementName, Notification));

            SessionCreatedNotifier.SessionCreated();
            Assert.NotNull(_bus.NextBroadcast(SessionCreatedMessage.ElementName, Notification));
        }
    }
}
