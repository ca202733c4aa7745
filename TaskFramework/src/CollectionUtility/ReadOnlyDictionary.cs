using System.Collections.Generic;

namespace CollectionUtility
{
    /// <summary>
    /// Read-only view over a dictionary; changes to the dictionary show through it.
    /// </summary>
    public class ReadOnlyDictionary<K, V> : System.Collections.ObjectModel.ReadOnlyDictionary<K, V>
    {
        public ReadOnlyDictionary(Dictionary<K, V> dictionary) : base(dictionary) {}
    }
}
