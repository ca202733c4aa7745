/*
 * File persistor settings, kept in a string-keyed property bag. MaxFileSize and
 * MaxNumberOfLogFiles read and write the "maxFileSize" and "maxNumberOfLogFiles" entries.
 * UpdateConfig merges another config's entries in.
 */
using System;
using System.Collections.Generic;
using IxsaRix.Constants;
using Logger.LogUtils;

namespace Logger.UserHelperClasses
{
    public class FilePersistorConfig : IPersistor
    {
        Dictionary<String, Object> _properties = new Dictionary<string, object>();
        public Dictionary<string, object> properties => _properties;

        public int Type => LoggerConstants.FILE_LOG_PERSISTOR;

        /// <summary>
        /// Copies every key from newConfig, whatever its Type, overwriting matching keys. Keys
        /// found only in this config are kept.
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


        //properties

        public Nullable<int> MaxNumberOfLogFiles
        {
            get
            {
                if (!_properties.ContainsKey("maxNumberOfLogFiles"))
                    return null;
                // Unboxes the stored entry. A null entry reads as null, but a value of another
                // boxed type, such as a long, throws InvalidCastException.
                return (Nullable<Int32>)_properties["maxNumberOfLogFiles"];
            }
            set
            {
                // Setting null stores a null entry rather than removing the key. The getter reads
                // null either way.
                DictionaryUtils.AddOrUpdateDictionary<string, object>(_properties, "maxNumberOfLogFiles", value);
            }
        }

        public Nullable<int> MaxFileSize
        {
            get
            {
                if (!_properties.ContainsKey("maxFileSize"))
                    return null;
                return (Nullable<Int32>)_properties["maxFileSize"];
            }
            set
            {
                DictionaryUtils.AddOrUpdateDictionary<string, object>(_properties, "maxFileSize", value);
            }
        }

    }
}
