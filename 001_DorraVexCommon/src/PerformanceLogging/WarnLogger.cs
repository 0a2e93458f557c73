/*
 * Writes operation start and elapsed-time messages at Warn level to a Common.Logging ILog,
 * labelling each message with the operation name given at construction.
 */
using System;
using Common.Logging;

namespace DorraVex.Common.PerformanceLogging
{
    /// <summary>
    /// Logger for Warn log level.
    /// </summary>
    internal class WarnLogger : IPerformanceTimeLogger
    {
        private readonly ILog _logger;
        private readonly string _operationName;

        public WarnLogger(ILog logger, string operationName)
        {
            _logger = logger;
            _operationName = operationName;
        }

        public void LogStart()
        {
            _logger.Warn($"Operation [{_operationName}] started");
        }

        public void LogTime(long milliseconds)
        {
            TimeSpan executionTime = TimeSpan.FromMilliseconds(milliseconds);
            // The cast truncates to whole seconds, and the remainder comes from the Milliseconds
            // component, so 2500 ms is logged as 2 s 500 ms.
            int seconds = (int)executionTime.TotalSeconds;
            _logger.Warn(
                string.Format("Operation [{0}] took {1} s {2} ms",
                _operationName, seconds, executionTime.Milliseconds));
        }
    }
}
