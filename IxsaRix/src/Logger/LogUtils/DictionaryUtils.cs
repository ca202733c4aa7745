/*
 * Generic Dictionary helpers: one inserts or replaces a key's value, the other reads a key and
 * returns default(T2) when it is absent, such as null for object values or 0 for int values.
 */
using System.Collections.Generic;

namespace Logger.LogUtils
{
    public class DictionaryUtils
    {
        public static void AddOrUpdateDictionary<T1, T2>(Dictionary<T1, T2> dictionary, T1 key, T2 value)
        {
            
                // A null dictionary, or a null reference-type key, makes Dictionary throw.
                if (dictionary.ContainsKey(key))
                {
                    dictionary[key] = value;
                }
                else
                {
                    dictionary.Add(key, value);
                }
            

        }

        public static T2 GetKeyFromDictionary<T1, T2>(Dictionary<T1, T2> dictionary, T1 key)
        {
            
                if (dictionary.ContainsKey(key))
                {
                    return dictionary[key];
                }
                return default(T2);
            
        }

    }
}
