/*
 * Network persistor settings, kept in a string-keyed property bag. Url and BufferSize read and
 * write the "URL" and "maxBufferSize" entries, the same key names GetNetworkPersistor reads from
 * raw configuration.
 */
using System;
using System.Collections.Generic;
using IxsaRix.Constants;
using Logger.LogUtils;

namespace Logger.UserHelperClasses
{
    public class NetworkPersistorConfig : IPersistor
    {
        Dictionary<String, Object> _properties = new Dictionary<string, object>();
        public int Type => LoggerConstants.NETWORK_LOG_PERSISTOR;

        public Dictionary<string, object> properties => _properties;

        /// <summary>
        /// Copies every key from newConfig, overwriting matching keys and keeping the rest.
        /// NetworkLogPersistor.updateConfig relies on this merge.
        /// </summary>
        public void UpdateConfig(IPersistor newConfig)
        {
            foreach (String key in newConfig.properties.Keys)
            {
                if (_properties.ContainsKey(key))
                {
                    _properties[key] = newConfig.properties[key];
                }
                else
                {
                    _properties.Add(key, newConfig.properties[key]);
                }
            }
        }

        public String Url
        {
            get
            {
                if (!_properties.ContainsKey("URL"))
                    return null;
                // A non-string value stored directly in properties throws InvalidCastException
                // here.
                return (String)_properties["URL"];
            }
            set
            {
                DictionaryUtils.AddOrUpdateDictionary<string, object>(_properties, "URL", value);
            }
        }

        public Nullable<int> BufferSize
        {
            get
            {
                if (!_properties.ContainsKey("maxBufferSize"))
                    return null;
                // Unboxes the stored entry. A null entry reads as null, and a boxed type other
                // than int throws InvalidCastException.
                return (Nullable<Int32>)_properties["maxBufferSize"];
            }
            set
            {
                // Setting null keeps the key with a null value. Both read as unset.
                DictionaryUtils.AddOrUpdateDictionary<string, object>(_properties, "maxBufferSize", value);
            }
        }
    }
}
