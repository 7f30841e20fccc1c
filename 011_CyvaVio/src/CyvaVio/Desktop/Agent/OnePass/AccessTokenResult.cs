/*
 * Carries the token, identifier, products and email address of an access token; two transform
 * attributes tie the keys "Create" and "Auth" to XSLT resources.
 */
using MellaLor.Utilities.Services;

namespace CyvaVio.Desktop.Agent.OnePass
{
    [XMLSerializerTransform(Key = "Create", ResourceName = "AccessTokenCreate.xslt")]
    [ XMLSerializerTransform(Key = "Auth", ResourceName = "AccessTokenAuth.xslt")]
    public class AccessTokenResult
    {
        public string Token { get; set; }
        public string Identifier { get; set; }
        public Product[] Products { get; set; }
        public string EMailAddress { get; set; }

        public AccessTokenResult() { }

        /// <summary>
        /// Products and EMailAddress stay null with this constructor.
        /// </summary>
        public AccessTokenResult(string token, string identifier)
        {
            Token = token;
            Identifier = identifier;
        }
    }
}
