/*
 * Console persistor config. Nothing in this class adds entries to its property bag, and
 * UpdateConfig ignores the new config, so merging never changes it.
 */
using System;
using System.Collections.Generic;
using IxsaRix.Constants;

namespace Logger.UserHelperClasses
{
    public class ConsolePersistorConfig : IPersistor
    {
        private Dictionary<String, Object> _properties = new Dictionary<string, object>();

        public Dictionary<string, object> properties => _properties;

        public int Type => LoggerConstants.CONSOLE_LOG_PERSISTOR;

        public void UpdateConfig(IPersistor newConfig) { }

    }
}
