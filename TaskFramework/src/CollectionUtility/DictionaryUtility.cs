using System.Collections.Generic;

namespace CollectionUtility
{
    public static class DictionaryUtility
    {
        /// <summary>
        /// Adds the key, or replaces its value when it is already there.
        /// </summary>
        public static void AddOrUpdateDictionary<K, V>(this Dictionary<K, V> dictionary, K key, V value)
        {
            dictionary[key] = value;
        }

        /// <summary>
        /// A new dictionary holding the same keys and value references.
        /// </summary>
        public static Dictionary<K, V> GetShallowCopy<K, V>(this ReadOnlyDictionary<K, V> dictionary)
        {
            return new Dictionary<K, V>(dictionary);
        }
    }
}
