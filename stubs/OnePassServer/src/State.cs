// Plain stand-in for a sign-in service (the sign-on service 012 CyvaVio.DesktopCosi calls): what it
// knows. API keys and accounts come from the seed; the tokens are the ones it has issued. Sign-on
// tokens are good for one access token; access tokens last until revoked; transfer tokens last as
// long as the access token they came from.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace OnePassServer
{
    public class State
    {
        public const int Ok = 0;
        public const int BadApiKey = 3;
        public const int BadRequest = 4;
        public const int InvalidAccessToken = 9;
        public const int InvalidSignonToken = 10;
        public const int InvalidTransferToken = 11;
        public const int UnknownRegistrationKey = 12;

        private class Grant
        {
            public User User;
            public string Product;
            public string RegistrationKey;
            public string AccessToken;
            public bool Revoked;
        }

        private readonly object _lock = new object();
        private readonly Dictionary<string, string> _apiKeys = new Dictionary<string, string>();
        private readonly List<User> _users = new List<User>();
        private readonly Dictionary<string, Grant> _signonTokens = new Dictionary<string, Grant>();
        private readonly Dictionary<string, Grant> _accessTokens = new Dictionary<string, Grant>();
        private readonly Dictionary<string, Grant> _transferTokens = new Dictionary<string, Grant>();
        private int _keyCounter;

        public void Seed(SeedData seed)
        {
            lock (_lock)
            {
                foreach (var apiKey in seed.ApiKeys ?? new List<ApiKey>())
                    _apiKeys[apiKey.Key] = apiKey.Secret;
                foreach (var user in seed.Users ?? new List<User>())
                {
                    _users.RemoveAll(u => Same(u.UserName, user.UserName));
                    if (string.IsNullOrEmpty(user.Identifier)) user.Identifier = Guid.NewGuid().ToString();
                    if (user.RegisteredProducts == null) user.RegisteredProducts = new List<RegisteredProduct>();
                    foreach (var product in user.RegisteredProducts.Where(p => p.RegistrationKeys == null))
                        product.RegistrationKeys = new List<RegKey>();
                    _users.Add(user);
                }
            }
        }

        /// <summary>
        /// The API key must be known and the hash must be HMAC-SHA256(secret, key + nonce + yyyyMMdd)
        /// of today or yesterday (UTC).
        /// </summary>
        public bool ApiKeyValid(OnePassRequest request)
        {
            string secret;
            lock (_lock)
            {
                if (request.APIKey == null || !_apiKeys.TryGetValue(request.APIKey, out secret))
                    return false;
            }
            using (var hmac = new HMACSHA256(Encoding.UTF8.GetBytes(secret)))
            {
                var today = DateTime.UtcNow;
                return new[] { today, today.AddDays(-1) }.Any(day =>
                    Convert.ToBase64String(hmac.ComputeHash(Encoding.UTF8.GetBytes(request.APIKey + request.Nonce + day.ToString("yyyyMMdd")))) == request.APIKeyHash);
            }
        }

        /// <summary>
        /// The login page: a sign-on token for the account, or null for a wrong user or password.
        /// </summary>
        public string SignOn(string userName, string password, string product)
        {
            lock (_lock)
            {
                var user = _users.FirstOrDefault(u => (Same(u.UserName, userName) || Same(u.EmailAddress, userName)) && u.Password == password);
                return user == null ? null : Issue(_signonTokens, new Grant { User = user, Product = product });
            }
        }

        /// <summary>
        /// The login page with a transfer token: a sign-on token for the token's account, without a prompt.
        /// </summary>
        public string SignOnWithTransferToken(string transferToken, string product)
        {
            lock (_lock)
            {
                var transfer = Find(_transferTokens, transferToken);
                return transfer == null ? null : Issue(_signonTokens, new Grant { User = transfer.User, Product = product, RegistrationKey = transfer.RegistrationKey });
            }
        }

        public int CreateAccessToken(string signonToken, string product, out string accessToken)
        {
            accessToken = null;
            lock (_lock)
            {
                Grant signon;
                if (signonToken == null || !_signonTokens.TryGetValue(signonToken, out signon))
                    return InvalidSignonToken;
                _signonTokens.Remove(signonToken);
                accessToken = Issue(_accessTokens, new Grant { User = signon.User, Product = product ?? signon.Product, RegistrationKey = signon.RegistrationKey });
                return Ok;
            }
        }

        public int Authenticate(string accessToken, out User user)
        {
            lock (_lock)
            {
                var grant = Find(_accessTokens, accessToken);
                user = grant == null ? null : grant.User;
                return grant == null ? InvalidAccessToken : Ok;
            }
        }

        public int CreateTransferToken(string accessToken, string forcedRegistrationKey, out string transferToken)
        {
            transferToken = null;
            lock (_lock)
            {
                var grant = Find(_accessTokens, accessToken);
                if (grant == null)
                    return InvalidAccessToken;
                transferToken = Issue(_transferTokens, new Grant
                {
                    User = grant.User,
                    Product = grant.Product,
                    RegistrationKey = forcedRegistrationKey ?? grant.RegistrationKey,
                    AccessToken = accessToken
                });
                return Ok;
            }
        }

        /// <summary>
        /// A sign-on token for the target product; a registration key given must be one of the
        /// account's keys of that product, none given takes the transfer token's.
        /// </summary>
        public int CreateSignonToken(string transferToken, string targetProduct, string registrationKey, out string signonToken)
        {
            signonToken = null;
            lock (_lock)
            {
                var transfer = Find(_transferTokens, transferToken);
                if (transfer == null)
                    return InvalidTransferToken;
                if (registrationKey != null && !Registrations(transfer.User, targetProduct).Any(k => k.RegistrationKey == registrationKey))
                    return UnknownRegistrationKey;
                signonToken = Issue(_signonTokens, new Grant { User = transfer.User, Product = targetProduct, RegistrationKey = registrationKey ?? transfer.RegistrationKey });
                return Ok;
            }
        }

        /// <summary>
        /// The account of a transfer token, with its registrations of the product asked about.
        /// </summary>
        public int RetrieveProfile(string transferToken, string product, out Profile profile)
        {
            profile = null;
            lock (_lock)
            {
                var transfer = Find(_transferTokens, transferToken);
                if (transfer == null)
                    return InvalidTransferToken;
                profile = ProfileOf(transfer.User, product);
                return Ok;
            }
        }

        public Profile ProfileOf(User user, string product)
        {
            lock (_lock)
            {
                return new Profile
                {
                    Identifier = user.Identifier,
                    EmailAddress = user.EmailAddress,
                    RegisteredProducts = user.RegisteredProducts
                        .Where(p => product == null || Same(p.ProductCode, product))
                        .Select(p => new RegisteredProduct { ProductCode = p.ProductCode, RegistrationKeys = p.RegistrationKeys.ToList() })
                        .ToList()
                };
            }
        }

        public List<Product> ProductsOf(User user)
        {
            lock (_lock)
            {
                return user.RegisteredProducts.Select(p => new Product { Code = p.ProductCode }).ToList();
            }
        }

        public bool Revoke(string accessToken)
        {
            lock (_lock)
            {
                var grant = Find(_accessTokens, accessToken);
                if (grant == null)
                    return false;
                grant.Revoked = true;
                return true;
            }
        }

        public User UserByEmail(string email)
        {
            lock (_lock)
            {
                return _users.FirstOrDefault(u => Same(u.EmailAddress, email));
            }
        }

        /// <summary>
        /// The registration page: registers the product for the account with a new key.
        /// </summary>
        public string Register(User user, string product)
        {
            lock (_lock)
            {
                var registered = user.RegisteredProducts.FirstOrDefault(p => Same(p.ProductCode, product));
                if (registered == null)
                {
                    registered = new RegisteredProduct { ProductCode = product, RegistrationKeys = new List<RegKey>() };
                    user.RegisteredProducts.Add(registered);
                }
                var key = "RK-" + product + "-" + (++_keyCounter);
                registered.RegistrationKeys.Add(new RegKey { RegistrationKey = key, Properties = new List<Properties>() });
                return key;
            }
        }

        private IEnumerable<RegKey> Registrations(User user, string product)
        {
            return user.RegisteredProducts.Where(p => Same(p.ProductCode, product)).SelectMany(p => p.RegistrationKeys ?? new List<RegKey>());
        }

        private Grant Find(Dictionary<string, Grant> tokens, string token)
        {
            Grant grant;
            if (token == null || !tokens.TryGetValue(token, out grant))
                return null;
            // A transfer token dies with its access token.
            if (grant.AccessToken != null && Find(_accessTokens, grant.AccessToken) == null)
                return null;
            return grant.Revoked ? null : grant;
        }

        private static string Issue(Dictionary<string, Grant> tokens, Grant grant)
        {
            var token = Guid.NewGuid().ToString("N");
            tokens.Add(token, grant);
            return token;
        }

        private static bool Same(string a, string b)
        {
            return a != null && string.Equals(a, b, StringComparison.OrdinalIgnoreCase);
        }
    }
}
