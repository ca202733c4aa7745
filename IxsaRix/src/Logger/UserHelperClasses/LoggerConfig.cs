/*
 * Holds the settings parsed from raw configuration. Nullable fields let an unset value be told
 * apart from a set one. OverrideConfig defaults to true, and both limits start at LoggerConstants
 * defaults. The persistor list stays null until addPersistor creates it.
 */
using IxsaRix.Constants;
using System;
using System.Collections.Generic;

namespace Logger.UserHelperClasses
{
    public class LoggerConfig
    {
        private String appID;
        private String appVersion;
        private String sessionID;
        private bool _OverrideConfig = true;
        /// <summary>
        /// These defaults stay unless a parsed integer replaces them.
        /// </summary>
        private Nullable<int> bytesLimit = LoggerConstants.DEFAULT_BYTES_LIMIT;
        private Nullable<int> statementsLimit = LoggerConstants.DEFAULT_STATEMENTS_LIMIT;
        private Nullable<IxsaRix.Constants.Loglevel.LogLevel> logLevel;
        private String timeFormat;
        /// <summary>
        /// Null means no zone was given or the given name wasn't recognised.
        /// </summary>
        private TimeZonePreferences? timeZone = null;
        private Nullable<int> activatedPersistorList = null;

        /// <summary>
        /// Null until the first addPersistor, so readers of PersistorList must handle null when no
        /// persistor has been added.
        /// </summary>
        private List<IPersistor> persistorList = null;

        public String AppID { get => appID; set => appID = value; }
        public String AppVersion { get => appVersion; set => appVersion = value; }
        public String SessionID { get => sessionID; set => sessionID = value; }
        public bool OverrideConfig { get => _OverrideConfig; set => _OverrideConfig = value; }
        public Nullable<int> BytesLimit { get => bytesLimit; set => bytesLimit = value; }
        public Nullable<int> StatementsLimit { get => statementsLimit; set => statementsLimit = value; }
        public Nullable<IxsaRix.Constants.Loglevel.LogLevel> LoggerLevel { get => logLevel; set => logLevel = value; }
        public String TimeFormat { get => timeFormat; set => timeFormat = value; }
        public TimeZonePreferences? TimeZone { get => timeZone; set => timeZone = value; }
        public List<IPersistor> PersistorList => persistorList;
        public int? ActivatedPersistorList { get => activatedPersistorList; set => activatedPersistorList = value; }


        /// <summary>
        /// Appends without checking for duplicates, so the same config, or two configs of one Type,
        /// can be added twice. A null persistor is also accepted.
        /// </summary>
        public void addPersistor(IPersistor persistor)
        {
            if(persistorList == null)
            {
                persistorList = new List<IPersistor>();
            }
            persistorList.Add(persistor);
        }
    }
}
