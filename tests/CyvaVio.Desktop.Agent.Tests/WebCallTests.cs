using System.Net;
using System.Net.Sockets;
using Xunit;

namespace CyvaVio.Desktop.Agent.Tests
{
    /// <summary>
    /// The web-call layer's failure rules, without a web service: which failures are worth a retry.
    /// </summary>
    [Collection("Agent")]
    public class WebCallTests
    {
        [Theory]
        [InlineData(WebExceptionStatus.ConnectFailure)]
        [InlineData(WebExceptionStatus.NameResolutionFailure)]
        [InlineData(WebExceptionStatus.ConnectionClosed)]
        public void NetworkFailuresAreMarkedForRetry(WebExceptionStatus status)
        {
            var response = new WebServiceCallResponse(new WebException("down", status));

            Assert.Equal(ConnectivityFailure.Retry, response.ConnectivityFailure);
            Assert.Equal("Connectivity Failure", response.StatusMessage);
        }

        [Fact]
        public void OtherFailuresAreNotRetried()
        {
            var response = new WebServiceCallResponse(new WebException("bad certificate", WebExceptionStatus.TrustFailure));

            Assert.Equal(ConnectivityFailure.None, response.ConnectivityFailure);
            Assert.Equal(HttpStatusCode.InternalServerError, response.StatusCode);
        }

        [Fact]
        public void ACallToAClosedLocalPortComesBackAsAConnectivityFailure()
        {
            // The call builds its User-Agent from VersionInfo, whose Windows calls are skipped under Mono.
            AgentFixture.EnsureLogger();
            int port;
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();

            WebServiceCallResponse received = null;
            new WebServiceCall { Url = "http://127.0.0.1:" + port + "/Remote/Session/v1/Start", Async = false }
                .Send(response => received = response);

            Assert.NotNull(received);
            Assert.Equal(ConnectivityFailure.Retry, received.ConnectivityFailure);
            Assert.Equal("64bit", VersionInfo.ProcessorArchitecture);
        }

        [Fact]
        public void ACallbackThatThrowsIsCalledOnceWithTheResponse()
        {
            AgentFixture.EnsureLogger();
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();

            var received = new System.Collections.Generic.List<WebServiceCallResponse>();
            new WebServiceCall { Url = "http://127.0.0.1:" + port + "/Remote/Session/v1/Start", Async = false }
                .Send(response => { received.Add(response); throw new System.InvalidOperationException("the caller's own failure"); });

            Assert.Single(received);
            Assert.NotNull(received[0]);
        }
    }
}
