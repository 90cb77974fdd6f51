/*
 * Provides the two steps Prefs combines for its integrity value: a repeating-key XOR of the prefs
 * JSON, then a SHA-256 hex hash of that result, stored as BPP.Integrity.
 */
using System.Security.Cryptography;
using System.Text;

namespace BetterPlayerPrefs
{
    /// <summary>
    /// Obfuscation and hashing helpers.
    /// </summary>
    public static class Chiffrement
    {
        private const string Key = "YOUR_INTEGRITY_KEY";

        /// <summary>
        /// XOR undoes itself, so applying this twice with the same key gives back the input. An
        /// empty string returns an empty string.
        /// </summary>
        public static string EncryptOrDecrypt(string text)
        {
            var sb = new StringBuilder();
            // The key repeats: with a key of length n, character i uses key character i mod n.
            for (var i = 0; i < text.Length; i++)
                sb.Append((char)(text[i] ^ Key[i % Key.Length]));
            return sb.ToString();
        }

        public static string ComputeSha256Hash(string rawData)
        {
            // Create a SHA256   
            using var sha256Hash = SHA256.Create();
            // ComputeHash - returns byte array  
            var bytes = sha256Hash.ComputeHash(Encoding.UTF8.GetBytes(rawData));

            // Convert byte array to a string   
            var builder = new StringBuilder();
            // 32 bytes become 64 lowercase hex characters.
            foreach (var t in bytes)
                builder.Append(t.ToString("x2"));

            return builder.ToString();
        }
    }
}
