/*
 * Turns four fixed computer-usage key strings into MD5 hashes and translates between a hash and
 * its key string. Lookups by hash match only lower-case hashes, so callers normalise with
 * GetKeyHash or GetKeyHashFromKey first; an unknown hash gives null.
 */
using System.Collections.Generic;
using System.Linq;
using Oblatix.ManicTime.Shared.Helpers;

namespace CyveTor.Client.Win.Migrator.Commands.Migrate.Source
{
    public static class ComputerUsageKeys
    {
        private const string KEY_PREFIX = "ManicTime/";
        private const string ACTIVE_KEY = "ManicTime/Active";
        private const string AWAY_KEY = "ManicTime/Away";
        private const string SESSION_LOCKED_KEY = "ManicTime/SessionLocked";
        private const string POWER_OFF_KEY = "ManicTime/PowerOff";

        /// <summary>
        /// Stored in the case ToMd5Hash returns, which the lookup maps below lower-case. Static
        /// initialisers run in textual order, so these must stay above the maps, or the maps would
        /// be built from null keys and throw.
        /// </summary>
        public static readonly string Active = KeyExtensions.ToMd5Hash(ACTIVE_KEY);
        public static readonly string Away = KeyExtensions.ToMd5Hash(AWAY_KEY);
        public static readonly string SessionLocked = KeyExtensions.ToMd5Hash(SESSION_LOCKED_KEY);
        public static readonly string PowerOff = KeyExtensions.ToMd5Hash(POWER_OFF_KEY);

        private static readonly Dictionary<string, string> _keyToDisplayNameMap = new Dictionary<string, string>
        {
            { Active, ACTIVE_KEY },
            { Away, AWAY_KEY },
            { SessionLocked, SESSION_LOCKED_KEY },
            { PowerOff, POWER_OFF_KEY }
        };
        /// <summary>
        /// Maps each key string to its lower-case hash, so GetDisplayNameFromKeyHash turns a known
        /// hash into the lower-case hash of the same key.
        /// </summary>
        private static readonly Dictionary<string, string> _displayNameToKeyMap = new Dictionary<string, string>
        {
            { ACTIVE_KEY, Active.ToLower() },
            { AWAY_KEY, Away.ToLower() },
            { SESSION_LOCKED_KEY, SessionLocked.ToLower() },
            { POWER_OFF_KEY, PowerOff.ToLower() }
        };

        /// <summary>
        /// Keys are lower-cased here; a new key needs entries in both maps above, and two entries
        /// equal after lower-casing would make ToDictionary throw.
        /// </summary>
        private static readonly Dictionary<string, string> _keyHashToKeyMap = _keyToDisplayNameMap.ToDictionary(x => x.Key.ToLower(), x => x.Value);

        public static string GetDisplayKeyFromKeyHash(string keyHash)
        {
            return _keyHashToKeyMap.GetValueOrDefault(keyHash);
        }

        public static string GetDisplayNameFromKeyHash(string keyHash)
        {
            var key = GetDisplayKeyFromKeyHash(keyHash);

            if (key != null)
                return _displayNameToKeyMap.GetValueOrDefault(key);

            return null;
        }

        public static string GetKeyHashFromKey(string key)
        {
            // Uses culture-sensitive ToLower, while GetKeyHash uses ToLowerInvariant.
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
