/*
 * Keeps one shared instance of each persister type in static fields and routes work to them by
 * type code. updatePersistorConfig sends a config to the persister class that matches its Type.
 * activatePersistor and deactivatePersistor turn a bit-flag code into the list of instances the
 * caller subscribes or unsubscribes. Because the same instances are always returned, unsubscribing
 * removes exactly what subscribing added.
 */
using IxsaRix.LogPersisters;
using IxsaRix.LogUtils;
using System.Collections.Generic;
using Logger.LogPersisters;
using Logger.UserHelperClasses;

namespace IxsaRix.PersistentFactory
{
    sealed class PersisterFactory
    {
        /// <summary>
        /// Created on first use of the class, which is also when the console and file persisters
        /// start their background tasks.
        /// </summary>
        private static ConsolePersister consolePersister = new ConsolePersister();
        private static NetworkLogPersistor networkLogPersistor = new NetworkLogPersistor();
        private static FileLogPersister fileLogPersister = new FileLogPersister();

        internal static void updatePersistorConfig(IPersistor persisterConfig)
        {
            if(persisterConfig == null)
            {
                // A null config is reported as type -1.
                raiseInvalidPeristerTypeException(-1);
            }

            switch (persisterConfig.Type)
            {
                // The file persister instance is passed along so its rotator limits can be updated
                // too; that update runs in the background.
                case (int) PersisterType.FILE : FileLogPersister.updateConfig(persisterConfig, fileLogPersister); break;
                case (int) PersisterType.CONSOLE : ConsolePersister.updateConfig(persisterConfig); break;
                case (int) PersisterType.NETWORK : NetworkLogPersistor.updateConfig(persisterConfig); break;
                default: raiseInvalidPeristerTypeException(persisterConfig.Type); break;

            }
        }

        /// <summary>
        /// Activation and deactivation build the same list; only what LoggerEngine does with it
        /// differs.
        /// </summary>
        internal static List<ILogAccumulatorListener> activatePersistor(int activationCode)
        {
            return GetPersistorList(activationCode);
        }

        internal static List<ILogAccumulatorListener> deactivatePersistor(int deactivationCode)
        {
            return GetPersistorList(deactivationCode);
        }

        private static void raiseInvalidPeristerTypeException(int type)
        {
            LoggerUtils.throwLoggerException(exception.LoggerExceptionCodes.INAVLID_PERSISTER_TYPE, "Persister Type " + type + " Not Supported");
        }

        private static List<ILogAccumulatorListener> GetPersistorList(int code)
        {
            List<ILogAccumulatorListener> persisters = new List<ILogAccumulatorListener>();

            // Each flag is tested on its own, so one code can select several persisters. A code
            // with both the CONSOLE and FILE bits set yields the console then the file persister,
            // and 0 yields an empty list.
            if ((code & (int)PersisterType.CONSOLE) == (int)PersisterType.CONSOLE)
                persisters.Add(consolePersister);

            if ((code & (int)PersisterType.FILE) == (int)PersisterType.FILE)
                persisters.Add(fileLogPersister);

            if ((code & (int)PersisterType.NETWORK) == (int)PersisterType.NETWORK)
                persisters.Add(networkLogPersistor);

            return persisters;
        } 
    }
}
