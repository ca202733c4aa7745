using System;
using Logger.UserHelperClasses;
using IxsaRix.LogUtils;
using IxsaRix.Constants;
using IxsaRix.logger;

namespace Logger.LogUtils
{
	class LogPersisterUtils
	{
		/// <summary>
		/// Dispatches on the numeric type code: 1 is file and 4 is network. Any other code passes
		/// through unchecked.
		/// </summary>
		internal static void ValidatePersister(IPersistor persister)
		{
			switch (persister.Type)
			{
				case 1:
					validateFileConfig(persister as FilePersistorConfig);
					break;
                case 4:
                    validateNetworkConfig(persister as NetworkPersistorConfig);
                    break;
            }
		}

        public static bool isValidActivationDeactivationCode(int code)
        {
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

		/// <summary>
		/// Bad values are reported and reset to null rather than rejected, so the persister acts as
		/// if they were never given. The file size must be at least 1024 and the file count at
		/// least 1.
		/// </summary>
		private static void validateFileConfig(FilePersistorConfig fileConfig)
		{
			if (fileConfig.MaxFileSize != null)
			{
				if (fileConfig.MaxFileSize < 1024)
				{
					LoggerUtils.handleException(new LoggerException(IxsaRix.exception.LoggerExceptionCodes.INVALID_MAX_LOGFILE_SIZE, "Invalid value: " + fileConfig.MaxFileSize));
					fileConfig.MaxFileSize = null;
				}
			}
			if (fileConfig.MaxNumberOfLogFiles != null)
			{
				if (fileConfig.MaxNumberOfLogFiles < 1)
				{
					LoggerUtils.handleException(new LoggerException(IxsaRix.exception.LoggerExceptionCodes.INVALID_MAX_LOGFILES, "Invalid value: " + fileConfig.MaxNumberOfLogFiles));
					fileConfig.MaxNumberOfLogFiles = null;
				}
			}
		}

		/// <summary>
		/// A buffer size below 1 is only logged, not passed to handleException, and is then cleared
		/// to null.
		/// </summary>
		private static void validateNetworkConfig(NetworkPersistorConfig networkConfig)
		{
			if (networkConfig.BufferSize != null)
			{
				if (networkConfig.BufferSize < 1)
				{
					LoggerUtils.log("Invalid buffer size: " + networkConfig.BufferSize);
					networkConfig.BufferSize = null;
				}
			}
		}


	}

}
