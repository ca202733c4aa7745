// Stand-in for the script host's interop types (namespace Framework): the table the scripts
// hand over (LuaTable, with a 0-based array part and a hash part), its nil value, script
// functions called back from native code (IJSFunction) and the table-to-JSON helper (BaseAPI).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;

namespace Framework
{
    /// <summary>
    /// A script function that native code calls back.
    /// </summary>
    public interface IJSFunction
    {
        object[] doExecuteClosure(object[] args, bool runAsync = true);
    }

    /// <summary>
    /// The script's nil.
    /// </summary>
    public class LuaNil
    {
        public static readonly LuaNil Instance = new LuaNil();

        public override string ToString() => "nil";
    }

    public class LuaTable
    {
        private readonly List<object> array = new List<object>();
        private readonly Dictionary<object, object> hash = new Dictionary<object, object>();

        /// <summary>
        /// Null when the index is outside the array part.
        /// </summary>
        public object this[int index]
        {
            get { return index >= 0 && index < array.Count ? array[index] : null; }
        }

        /// <summary>
        /// Null when the key is not in the hash part.
        /// </summary>
        public object this[string key]
        {
            get { return hash.TryGetValue(key, out object value) ? value : null; }
        }

        public void setTable(object key, object value)
        {
            if (key is int index && index >= 0 && index <= array.Count)
            {
                if (index == array.Count) array.Add(value);
                else array[index] = value;
            }
            else
            {
                hash[key] = value;
            }
        }

        public void Add(object value) => array.Add(value);

        public void addAt(int index, object value) => array.Insert(index, value);

        public void Remove(object key)
        {
            if (!hash.Remove(key) && key is int index && index >= 0 && index < array.Count)
            {
                array.RemoveAt(index);
            }
        }

        /// <summary>
        /// The length of the array part.
        /// </summary>
        public int getLength() => array.Count;

        public ICollection<object> hashKeys => hash.Keys;

        public IDictionaryEnumerator getHashEnumerator() => ((IDictionary)hash).GetEnumerator();

        internal IEnumerable<object> arrayPart => array;

        internal IEnumerable<KeyValuePair<object, object>> hashPart => hash;

        public override string ToString() => BaseAPI.LuaTableToJSON(this);
    }

    public static class BaseAPI
    {
        /// <summary>
        /// A table with only an array part becomes a JSON array; any other table an object, its
        /// array entries keyed by their index.
        /// </summary>
        public static string LuaTableToJSON(LuaTable table) => toNode(table).ToJsonString();

        private static JsonNode toNode(object value)
        {
            if (value == null || value is LuaNil) return null;
            if (value is LuaTable table)
            {
                if (!table.hashPart.Any() && table.arrayPart.Any())
                {
                    return new JsonArray(table.arrayPart.Select(toNode).ToArray());
                }
                JsonObject jsonObject = new JsonObject();
                int index = 0;
                foreach (object item in table.arrayPart) jsonObject[(index++).ToString()] = toNode(item);
                foreach (KeyValuePair<object, object> entry in table.hashPart) jsonObject[entry.Key.ToString()] = toNode(entry.Value);
                return jsonObject;
            }
            return JsonValue.Create(value);
        }
    }
}
