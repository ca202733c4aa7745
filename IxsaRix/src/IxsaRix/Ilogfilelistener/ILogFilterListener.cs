using IxsaRix.Logstmt;

namespace IxsaRix.Ilogfilelistener
{
    /// <summary>
    /// <para>Interface to handle filter events</para>
    /// @since 8.3.0.1
    /// </summary>
    interface ILogFilterListener
    {
        /// <summary>
        /// Method to process the log statements the filter dropped
        /// @since 8.3.0.1
        /// </summary>
        /// <param name="statement">Filtered Log Statements</param>
        void FilteredStatement(LogStatement statement);

        /// <summary>
        /// Method to process the log statements those passed filter
        /// @since 8.3.0.1
        /// </summary>
        /// <param name="statement">Unfiltered Log Statements</param>
        void UnfilteredStatement(LogStatement statement);
    }
}
