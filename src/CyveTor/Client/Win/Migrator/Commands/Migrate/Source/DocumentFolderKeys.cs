/*
 * Does the same hash-to-key translation as ComputerUsageKeys, for the two keys
 * DocumentTypes.WebSite and DocumentTypes.File.
 */
using System.Collections.Generic;
using System.Linq;
using Oblatix.ManicTime.Shared.DocumentTracking;
using Oblatix.ManicTime.Shared.Helpers;

namespace CyveTor.Client.Win.Migrator.Commands.Migrate.Source
{
    public class DocumentFolderKeys
    {
        /// <summary>
        /// These must stay declared before the hashes and maps that read them, since static
        /// initialisers run in textual order.
        /// </summary>
        private static readonly string WEB_SITES_KEY = DocumentTypes.WebSite;
        private static readonly string FILES_KEY = DocumentTypes.File;

        /// <summary>
        /// Lower-cased at creation, unlike ComputerUsageKeys, so _displayNameToKeyMap already
        /// yields lower-case hashes and the ToLower in _keyHashToKeyMap changes nothing.
        /// </summary>
        public static readonly string WebSites = WEB_SITES_KEY.ToMd5Hash().ToLower();
        public static readonly string Files = FILES_KEY.ToMd5Hash().ToLower();

        private static readonly Dictionary<string, string> _keyToDisplayNameMap = new Dictionary<string, string>
        {
            { WebSites, WEB_SITES_KEY },
            { Files, FILES_KEY }
        };
        private static readonly Dictionary<string, string> _displayNameToKeyMap = new Dictionary<string, string>
        {
            { WEB_SITES_KEY, WebSites },
            { FILES_KEY, Files }
        };

        private static readonly Dictionary<string, string> _keyHashToKeyMap = _keyToDisplayNameMap.ToDictionary(x => x.Key.ToLower(), x => x.Value);

        public static string GetDisplayKeyFromKeyHash(string keyHash)
        {
            // Needs the lower-case form; a mixed-case hash returns null.
            return _keyHashToKeyMap.GetValueOrDefault(keyHash);
        }

        public static string GetDisplayNameFromKeyHash(string keyHash)
        {
            var key = GetDisplayKeyFromKeyHash(keyHash);

            // Null when the hash is unknown; otherwise the key string is mapped back to its hash.
            if (key != null)
                return _displayNameToKeyMap.GetValueOrDefault(key);

            return null;
        }

        public static string GetKeyHashFromKey(string key)
        {
            return key.ToMd5Hash().ToLower();
        }

        /// <summary>
        /// The form hashes are compared in: a hash given in any case comes back lower case.
        /// </summary>
        public static string GetKeyHash(string keyHash)
        {
            return keyHash.ToLowerInvariant();
        }
    }
}
