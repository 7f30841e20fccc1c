// Part of the host examples (compiled into each of them): for a try behind the product's sign-on, whose
// keys are absent here, the host answers the agent's sign-on request on the bus as the tray's uidisplay
// authority does, with a token the web service stand-in (stubs/AdcServer) accepts.
using System;
using System.Linq;
using MellaLor.Utilities.ElvoLix.Signon;
using MellaLor.Utilities.Jabber.Messages;
using MellaLor.Utilities.Services;

namespace Examples
{
    internal static class AgentSignOn
    {
        /// <summary>Joins the bus as the authority and hands the agent <paramref name="token"/> for each product it asks for.</summary>
        internal static ContentManagerService Answer(string token)
        {
            var authority = new ContentManagerService("READ_TOKEN_PLACEHOLDER", "WRITE_TOKEN_PLACEHOLDER", "UI_",
                                                      () => new[] { "http://cyvavio.com/wsf/uidisplay#authority" });
            authority.OnMultiSignonData += (request, answer) =>
            {
                var signons = new SignonList();
                signons.AddRange(request.ProductSignonList.Select(product => new Signon { GenericProduct = product, RegistrationKey = product, SignonToken = token, PrismGuidKey = "PrismGuid", PrismGuid = Guid.NewGuid().ToString() }));
                answer(new MultiSignonResponse { ProfileIdentifier = Environment.UserName, Signons = signons }, false);
            };
            return authority;
        }
    }
}
