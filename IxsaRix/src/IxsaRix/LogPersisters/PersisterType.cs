using IxsaRix.Constants;

namespace IxsaRix.LogPersisters
{
    /// <summary>
    /// Persistor types; each is one bit of an activation code.
    /// </summary>
    enum PersisterType
    {
        FILE = LoggerConstants.FILE_LOG_PERSISTOR,
        CONSOLE = LoggerConstants.CONSOLE_LOG_PERSISTOR,
        NETWORK = LoggerConstants.NETWORK_LOG_PERSISTOR
    }
}
