using System.Collections.Generic;
using IxsaRix.Logstmt;

namespace IxsaRix.LogPersisters
{
    /// <summary>
    /// <para>Interface to handle log Accumulator Events</para>
    /// @since 8.3.0.1
    /// </summary>
    internal interface ILogAccumulatorListener
    {
        /// <summary>
        /// this function is raised when new statement is received and after accumulated
        /// it has no callback and if LogAccumulator failed to process statement it 
        /// throws exception
        /// @since 8.3.0.1
        /// </summary>
        /// <param name="statement"></param>
        void ReceivedStatement(LogStatement statement);

        /// <summary>
        /// this function is raised when this accumulator instance is set to
        /// flush event
        /// @since 8.3.0.1
        /// </summary>
        /// <param name="context"></param>
        void FlushEventReceived(List<LogStatement> context);
    }
}
