// Plain stand-in for a sign-in service (the sign-on service 012 CyvaVio.DesktopCosi calls): the JSON
// shapes of its calls. The member names are the JSON names 012's DataContracts use; one request class
// carries the members of every call (each call sends a part of them).
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace OnePassServer
{
    [DataContract]
    public class Header
    {
        [DataMember]
        public string ProductIdentifier { get; set; }
    }

    [DataContract]
    public class Credentials
    {
        [DataMember]
        public string AccessToken { get; set; }

        [DataMember]
        public string TransferToken { get; set; }

        [DataMember]
        public string ProductKey { get; set; }
    }

    /// <summary>
    /// Create access token, authenticate access token, create transfer token, create sign-on token
    /// and profile requests.
    /// </summary>
    [DataContract]
    public class OnePassRequest
    {
        [DataMember]
        public Header Header { get; set; }

        [DataMember]
        public Credentials Credentials { get; set; }

        [DataMember]
        public string ProductKey { get; set; }

        [DataMember]
        public string APIKey { get; set; }

        [DataMember]
        public string APIKeyHash { get; set; }

        [DataMember]
        public string Nonce { get; set; }

        [DataMember]
        public string SignonToken { get; set; }

        [DataMember]
        public string AccessToken { get; set; }

        [DataMember]
        public bool IncludeRegisteredProducts { get; set; }

        [DataMember]
        public bool IncludeProfile { get; set; }

        [DataMember]
        public string ForcedRegistrationKey { get; set; }

        [DataMember]
        public string TargetProductCode { get; set; }

        [DataMember]
        public string RegistrationKey { get; set; }
    }

    [DataContract]
    public class ServiceStatus
    {
        [DataMember]
        public int StatusCode { get; set; }

        [DataMember]
        public string StatusDescription { get; set; }
    }

    [DataContract]
    public class Product
    {
        [DataMember]
        public string Code { get; set; }
    }

    [DataContract]
    public class Properties
    {
        [DataMember]
        public string Key { get; set; }

        [DataMember]
        public string Value { get; set; }
    }

    [DataContract]
    public class RegKey
    {
        [DataMember]
        public string RegistrationKey { get; set; }

        [DataMember]
        public List<Properties> Properties { get; set; }
    }

    [DataContract]
    public class RegisteredProduct
    {
        [DataMember]
        public string ProductCode { get; set; }

        [DataMember]
        public List<RegKey> RegistrationKeys { get; set; }
    }

    [DataContract]
    public class Profile
    {
        [DataMember]
        public string Identifier { get; set; }

        [DataMember]
        public string EmailAddress { get; set; }

        [DataMember]
        public List<RegisteredProduct> RegisteredProducts { get; set; }
    }

    /// <summary>
    /// Every answer: the status, and the token, products or profile the call returns.
    /// </summary>
    [DataContract]
    public class OnePassResponse
    {
        [DataMember]
        public ServiceStatus ServiceStatus { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public string Token { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public List<Product> Products { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public Profile Profile { get; set; }
    }

    /// <summary>
    /// What the service is seeded with (the --seed file or POST /stub/seed): API keys and accounts.
    /// </summary>
    [DataContract]
    public class SeedData
    {
        [DataMember]
        public List<ApiKey> ApiKeys { get; set; }

        [DataMember]
        public List<User> Users { get; set; }
    }

    [DataContract]
    public class ApiKey
    {
        [DataMember]
        public string Key { get; set; }

        [DataMember]
        public string Secret { get; set; }
    }

    /// <summary>
    /// An account: signs on with UserName (or EmailAddress) and Password.
    /// </summary>
    [DataContract]
    public class User
    {
        [DataMember]
        public string UserName { get; set; }

        [DataMember]
        public string Password { get; set; }

        [DataMember]
        public string EmailAddress { get; set; }

        [DataMember]
        public string Identifier { get; set; }

        [DataMember]
        public List<RegisteredProduct> RegisteredProducts { get; set; }
    }

    [DataContract]
    public class RevokeRequest
    {
        [DataMember]
        public string AccessToken { get; set; }
    }
}
