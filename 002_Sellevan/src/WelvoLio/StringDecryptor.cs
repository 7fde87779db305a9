/*
 * Converts Base64 strings to UTF-8 text by applying XOR with an 8-byte key, which the static
 * constructor builds once. The query builders call Decrypt to get their parameter prefixes.
 */
using System;
using System.Text;

namespace WelvoLio
{
    internal static class StringDecryptor
    {
        private static readonly byte[] Key;

        static StringDecryptor()
        {
            // The key holds the seed's eight bytes, least significant first: each pass takes the
            // low byte through the cast, then shifts right by 8.
            long seed = -5183675590993287931L;
            Key = new byte[8];
            for (var index = 0; index < Key.Length; index++)
            {
                Key[index] = (byte)seed;
                seed >>= 8;
            }
        }

        public static string Decrypt(string value)
        {
            var bytes = Convert.FromBase64String(value);
            for (var index = 0; index < bytes.Length; index++)
            {
                // index & 7 equals index mod 8, so the key repeats; byte 9, for example, uses
                // Key[1].
                bytes[index] ^= Key[index & 7];
            }

            return Encoding.UTF8.GetString(bytes, 0, bytes.Length);
        }
    }
}
