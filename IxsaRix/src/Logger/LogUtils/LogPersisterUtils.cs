/*
 * Checks persistor configs by their Type. A file or network config with a value out of range is
 * reported and has that value reset to null, so it reads as unset. Other types pass unchecked. It
 * also checks that an activation code uses only as many low bits as there are available
 * persistors.
 */
using System;
using Logger.UserHelperClasses;
using IxsaRix.LogUtils;
using IxsaRix.Constants;
using IxsaRix.logger;

namespace Logger.LogUtils
{
	class LogPersisterUtils
	{
		internal static void ValidatePersister(IPersistor persister)
		{
			switch (persister.Type)
			{
				case LoggerConstants.FILE_LOG_PERSISTOR:
					// The as cast gives the typed config when Type and class agree, as for the
					// config classes shown.
					validateFileConfig(persister as FilePersistorConfig);
					break;
                case LoggerConstants.NETWORK_LOG_PERSISTOR:
                    validateNetworkConfig(persister as NetworkPersistorConfig);
                    break;
            }
		}

        public static bool isValidActivationDeactivationCode(int code)
        {
            // Shifting right by the number of available persistors leaves zero only when no higher
            // bit is set. With three persistors, 5 (binary 101) shifts to 0 and is valid, while 8
            // (binary 1000) shifts to 1 and is rejected. A negative code keeps its sign bit under
            // the shift and is rejected.
            if (code >> LoggerConstants.PERSISTOR_AVAILABLE.Count == 0)
            {
                return true;
            }
            else
            {
                LoggerUtils.log("Activation code passed is not a valid one");
                return false;
            }
        }

		private static void validateFileConfig(FilePersistorConfig fileConfig)
		{
			// Values below the minimum are reported through handleException and cleared. A value
			// at exactly the minimum is kept.
			if (fileConfig.MaxFileSize != null)
			{
				if (fileConfig.MaxFileSize < LoggerConstants.MIN_LOGFILE_SIZE_BYTES)
				{
					LoggerUtils.handleException(new LoggerException(IxsaRix.exception.LoggerExceptionCodes.INVALID_MAX_LOGFILE_SIZE, "Invalid value: " + fileConfig.MaxFileSize));
					fileConfig.MaxFileSize = null;
				}
			}
			if (fileConfig.MaxNumberOfLogFiles != null)
			{
				if (fileConfig.MaxNumberOfLogFiles < LoggerConstants.MIN_NUMBER_LOGFILES)
				{
					LoggerUtils.handleException(new LoggerException(IxsaRix.exception.LoggerExceptionCodes.INVALID_MAX_LOGFILES, "Invalid value: " + fileConfig.MaxNumberOfLogFiles));
					fileConfig.MaxNumberOfLogFiles = null;
				}
			}
		}

		private static void validateNetworkConfig(NetworkPersistorConfig networkConfig)
		{
			if (networkConfig.BufferSize != null)
			{
				// A size of 0 or below is cleared, and this is only logged, not passed to
				// handleException.
				if (networkConfig.BufferSize < 1)
				{
					LoggerUtils.log("Invalid buffer size: " + networkConfig.BufferSize);
					networkConfig.BufferSize = null;
				}
			}
		}


	}

}
