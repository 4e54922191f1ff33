using System;
using Weldato.Dentrix.Core.Logging;

namespace Weldato.Dentrix.Core.Dentrix
{
    /// A write to Dentrix that cannot be undone, logged before and after, so
    /// that a call that hangs or ends the process still leaves its breadcrumb.
    internal static class WriteCall
    {
        internal static int Run(DentrixFunction function, Func<int> call, BridgeLog log)
        {
            log.Info(LogEvent.DentrixWriteStarted, new LogFields { DentrixFunction = function });
            int result = call();
            log.Info(
                LogEvent.DentrixWriteReturned,
                new LogFields { DentrixFunction = function, ReturnCode = result });
            return result;
        }
    }
}
