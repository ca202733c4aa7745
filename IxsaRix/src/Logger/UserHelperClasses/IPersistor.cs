/*
 * Persistor configuration contract: a type code, a string-keyed property map, and an update from
 * another instance.
 */
using System;
using System.Collections.Generic;
using IxsaRix.Constants;
using IxsaRix.logger;

namespace Logger.UserHelperClasses
{
    public interface IPersistor
    {
        void UpdateConfig(IPersistor newConfig);

        int Type { get; }

        Dictionary<string, object> properties { get; }
    }
}
