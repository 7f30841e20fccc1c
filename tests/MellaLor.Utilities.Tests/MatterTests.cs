using System.Xml;
using jabber.protocol.client;
using MellaLor.Utilities.ElvoLix.Calendar;
using MellaLor.Utilities.Jabber.Messages;
using Xunit;

namespace MellaLor.Utilities.Tests
{
    public class MatterTests
    {
        [Fact]
        public void MattersThatCameOverTheBus_ListTheirClients()
        {
            var iq = new IQ(new XmlDocument());
            Payload.Set(new MattersResponse { StatusCode = System.Net.HttpStatusCode.OK, Matters = new MatterList { new Matter("P", "Acme", "c1", "Lease", "m1", "/Acme/Lease", false, "Client"), new Matter("P", "Beta", "c2", "Sale", "m2", "/Beta/Sale", false, "Client") } }, iq);

            var matters = Payload.Get<MattersResponse>(iq).Matters;

            Assert.Equal(new[] { "Acme", "Beta" }, matters.GetDistinctClientList());
            Assert.Equal("m2", matters.Find("Beta", "Sale").ID);
        }
    }
}
