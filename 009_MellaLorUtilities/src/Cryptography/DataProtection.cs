using System.Security.Cryptography;
using System.Text;

namespace MellaLor.Utilities.Cryptography
{
    /// <summary>
    /// Protects secrets for the current user (DPAPI; Mono keeps the user key under ~/.config/.mono).
    /// The entropy string is mixed into the protection, so the same entropy must be given back.
    /// </summary>
    public static class DataProtection
    {
        public static byte[] Encrypt(string plainText, string entropy)
        {
            return ProtectedData.Protect(Encoding.UTF8.GetBytes(plainText ?? string.Empty), Entropy(entropy),
                                         DataProtectionScope.CurrentUser);
        }

        public static string Decrypt(byte[] cipher, string entropy)
        {
            return Encoding.UTF8.GetString(ProtectedData.Unprotect(cipher, Entropy(entropy), DataProtectionScope.CurrentUser));
        }

        private static byte[] Entropy(string entropy)
        {
            return string.IsNullOrEmpty(entropy) ? null : Encoding.UTF8.GetBytes(entropy);
        }
    }
}
