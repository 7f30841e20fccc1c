/*
 * Builds a string of uppercase letters from A to Z using a cryptographic random generator, drawing
 * one 32-bit sample per character.
 */
using System;
using System.Security.Cryptography;
using System.Text;

namespace MellaLor.Utilities.Services {
    public class RandomStringGenerator {
        const string _characterSet = "ABCDEFGHIJKLMNOPQRSTUVWXYZ";

        public static string Generate(int len) {
            int length = len;
            string returnString = "";

            using (var rng = new RNGCryptoServiceProvider()) {
                var buffer = new byte[4];
                // A len of zero or less skips the loop and returns an empty string.
                while (length-- > 0) {
                    rng.GetBytes(buffer);
                    // The unsigned sample modulo 26 picks the letter. For example, 27 gives index
                    // 1, which is 'B'.
                    returnString += _characterSet[(int) (BitConverter.ToUInt32(buffer, 0) % (uint) _characterSet.Length)];
                }
            }

            return returnString;
        }
    }
}
