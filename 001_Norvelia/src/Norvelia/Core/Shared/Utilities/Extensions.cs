using System;
using System.Security.Cryptography;
using System.Text;

namespace Norvelia.Core.Shared.Utilities
{
    public static class Extensions
    {
        private const string Alpha = "abcdefghijklmnopqrstuvwxyzABCDEFGHIJKLMNOPQRSTUVWXYZ";

        /// <summary>
        /// Whether a flags value holds the flag.
        /// </summary>
        public static bool Has<T>(this T value, T flag) where T : Enum
        {
            return value.HasFlag(flag);
        }

        /// <summary>
        /// A one-way, repeatable scramble of the text, of the given length (at least one).
        /// </summary>
        public static string ObfuscateString(this string value, int length)
        {
            return Scramble(value, length, "abcdefghijklmnopqrstuvwxyzABCDEFGHIJKLMNOPQRSTUVWXYZ0123456789+/");
        }

        /// <summary>
        /// As ObfuscateString, in letters only, so it serves as a file name.
        /// </summary>
        public static string ObfuscateStringAlpha(this string value, int length)
        {
            return Scramble(value, length, Alpha);
        }

        private static string Scramble(string value, int length, string characters)
        {
            var result = new StringBuilder();
            byte[] block = Encoding.UTF8.GetBytes(value ?? "");
            while (result.Length < Math.Max(length, 1))
            {
                block = SHA256.HashData(block);
                foreach (byte b in block)
                {
                    if (result.Length < Math.Max(length, 1))
                    {
                        result.Append(characters[b % characters.Length]);
                    }
                }
            }
            return result.ToString();
        }
    }
}
