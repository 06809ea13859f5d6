/*
 * Adds string and dictionary helpers: an MD5 hex digest, a non-blank test, integer parsing that
 * ignores the machine culture, and a lookup that returns the default instead of throwing.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace Oblatix.ManicTime.Shared.Helpers
{
    public static class KeyExtensions
    {
        /// <summary>
        /// MD5 of the text's UTF-8 bytes as upper-case hex.
        /// </summary>
        public static string ToMd5Hash(this string text)
        {
            using (var md5 = MD5.Create())
                return string.Concat(md5.ComputeHash(Encoding.UTF8.GetBytes(text)).Select(b => b.ToString("X2")));
        }

        public static bool HasText(this string text) => !string.IsNullOrWhiteSpace(text);

        public static bool TryParseInt32(this string text, out int value)
            => int.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out value);

        public static TValue GetValueOrDefault<TKey, TValue>(this Dictionary<TKey, TValue> dictionary, TKey key)
            => key != null && dictionary.TryGetValue(key, out var value) ? value : default;
    }
}
