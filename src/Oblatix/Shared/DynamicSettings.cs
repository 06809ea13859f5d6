/*
 * Holds settings in a copy-on-write dictionary, and adds a helper that copies key/value pairs into
 * any dictionary.
 */
using System.Collections.Generic;

namespace Oblatix.ManicTime.Shared
{
    /// <summary>
    /// Immutable key/value settings: AddOrUpdate returns a new instance and leaves this one as it is.
    /// </summary>
    public sealed class DynamicSettings
    {
        private readonly Dictionary<string, object> values;

        public DynamicSettings() : this(new Dictionary<string, object>())
        {
        }

        private DynamicSettings(Dictionary<string, object> values)
        {
            this.values = values;
        }

        public IReadOnlyDictionary<string, object> Values => values;

        public DynamicSettings AddOrUpdate(string key, object value)
        {
            // The current map is copied before the key is set, so earlier instances keep their
            // values. The indexer overwrites rather than throws: adding "A"=1 and then "A"=2 gives
            // a new instance that holds only "A"=2.
            return new DynamicSettings(new Dictionary<string, object>(values) { [key] = value });
        }

        public object Get(string key)
        {
            // A missing key returns null, the same as a key stored with a null value.
            return values.TryGetValue(key, out var value) ? value : null;
        }
    }

    public static class DictionaryExtensions
    {
        public static void AddRange<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, IEnumerable<KeyValuePair<TKey, TValue>> items)
        {
            // Uses Add, so a key already in the dictionary, or one repeated in items, throws after
            // any earlier items were already added.
            foreach (var item in items)
                dictionary.Add(item.Key, item.Value);
        }
    }
}
