/*
 * Encrypts and decrypts strings and byte arrays with Rijndael, using a key and IV derived from a
 * passphrase; by default that passphrase is read from resources. The string overloads turn text
 * into UTF-16 bytes and ciphertext into Base64, then call the byte overloads. The byte overloads
 * rebuild the same key and IV through GenerateSecretKey on every call. The version methods apply
 * the cipher only for scheme "1" and pass any other text through.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using CyvaVio.DesktopCosi.Exceptions;
using CyvaVio.DesktopCosi.Properties;

namespace CyvaVio.DesktopCosi.Helpers
{
    public static class SecurityUtility
    {
        /// <summary>
        /// Default passphrase, set once in the static constructor and used by every overload that
        /// takes no passphrase.
        /// </summary>
        private static readonly string Passphrase;

        static SecurityUtility()
        {
            Passphrase = Resources.SecurityKey;
        }

        public static string EncryptTextByEncryptionSchemeVersion(string text, string encryptionSchemeVersion)
        {
            // Only scheme "1" is encrypted; any other value, null included, returns the text
            // unchanged, so decryption must be given the same version.
            switch (encryptionSchemeVersion)
            {
                case "1":
                    return Encrypt(text);
            }

            return text;
        }

        internal static string DecryptTextByEncryptionSchemeVersion(string text, string encryptionSchemeVersion)
        {
            switch (encryptionSchemeVersion)
            {
                case "1":
                    return Decrypt(text);
            }

            return text;
        }

        internal static string Encrypt(string text)
        {
            return Encrypt(text, Passphrase);
        }

        internal static string Encrypt(string text, string passphrase)
        {
            // Unicode is UTF-16, two bytes per char; for example, 5 chars give 10 bytes, which are
            // padded to one 16-byte block and become 24 Base64 chars.
            var input = Encoding.Unicode.GetBytes(text);
            var encryptedBytes = Encrypt(input, passphrase);
            var cipherText = Convert.ToBase64String(encryptedBytes);

            return cipherText;
        }

        internal static byte[] Encrypt(byte[] input)
        {
            return Encrypt(input, Passphrase);
        }

        internal static byte[] Encrypt(byte[] input, string passphrase)
        {
            ICryptoTransform encryptor;
            Rfc2898DeriveBytes deriveBytes;
            byte[] key;
            byte[] iv;

            using (var rijndaelManaged = new RijndaelManaged())
            {
                deriveBytes = GenerateSecretKey(passphrase, 10);
                // The key is read before the IV from the same derived stream; swapping the two
                // calls changes both values, and existing ciphertext no longer decrypts.
                key = deriveBytes.GetBytes(32);
                iv = deriveBytes.GetBytes(16);
                encryptor = rijndaelManaged.CreateEncryptor(key, iv);
            }

            // Make a copy of original input bytes
            var result = new byte[input.Length];
            Buffer.BlockCopy(input, 0, result, 0, result.Length);

            byte[] output;
            using (var memoryStream = new MemoryStream())
            {
                using (var cryptoStream = new CryptoStream(memoryStream, encryptor, CryptoStreamMode.Write))
                {
                    cryptoStream.Write(result, 0, result.Length);
                    // Flushing writes the final padded block before ToArray; without it the last
                    // block would be missing from the output.
                    cryptoStream.FlushFinalBlock();

                    output = memoryStream.ToArray();
                }
            }

            return output;
        }

        internal static string Decrypt(string cipherText)
        {
            return Decrypt(cipherText, Passphrase);
        }

        internal static string Decrypt(string cipherText, string passphrase)
        {
            var input = Convert.FromBase64String(cipherText);
            var decryptedBytes = Decrypt(input, passphrase);
            // Must match the Unicode encoding used in Encrypt(string, string), or the text comes
            // back garbled.
            var outputMessage = Encoding.Unicode.GetString(decryptedBytes, 0, decryptedBytes.Length);

            return outputMessage;
        }

        internal static byte[] Decrypt(byte[] cipherTextBytes)
        {
            return Decrypt(cipherTextBytes, Passphrase);
        }

        internal static byte[] Decrypt(byte[] cipherTextBytes, string passphrase)
        {
            ICryptoTransform decryptor;
            Rfc2898DeriveBytes deriveBytes;
            byte[] key;
            byte[] iv;

            using (var rijndaelManaged = new RijndaelManaged())
            {
                deriveBytes = GenerateSecretKey(passphrase, 10);
                key = deriveBytes.GetBytes(32);
                iv = deriveBytes.GetBytes(16);
                decryptor = rijndaelManaged.CreateDecryptor(key, iv);
            }

            byte[] plainBytes;
            int decryptedByteCount;
            using (var memoryStream = new MemoryStream(cipherTextBytes))
            {
                using (var cryptoStream = new CryptoStream(memoryStream, decryptor, CryptoStreamMode.Read))
                {
                    // Plaintext is never longer than the padded ciphertext, so this buffer is big
                    // enough; the copy below trims it to the bytes actually read.
                    plainBytes = new byte[cipherTextBytes.Length];
                    decryptedByteCount = cryptoStream.Read(plainBytes, 0, plainBytes.Length);
                }
            }
            
            var outputBytes = new byte[decryptedByteCount];
            Array.Copy(plainBytes, outputBytes, decryptedByteCount);

            return outputBytes;
        }

        private static Rfc2898DeriveBytes GenerateSecretKey(string passPhrase, int iterations)
        {
            // The salt is the HMAC-SHA256 of the passphrase keyed by itself, so it is fixed per
            // passphrase, and Encrypt and Decrypt derive identical key and IV without storing a
            // salt.
            var key = Encoding.UTF8.GetBytes(passPhrase);
            byte[] salt;
            using (var hmacSHA256 = new HMACSHA256(key))
            {
                salt = hmacSHA256.ComputeHash(key);
            }

            var deriveBytes = new Rfc2898DeriveBytes(passPhrase, salt, iterations);

            return deriveBytes;
        }
    }
}
