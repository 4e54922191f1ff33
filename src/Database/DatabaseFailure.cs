using System.Data.Common;
using Weldato.Dentrix.Core.Dentrix;
using Weldato.Dentrix.Core.Logging;

namespace Weldato.Dentrix.Core.Database
{
    /// The breadcrumb for a practice-database failure: the exception, plus the
    /// SQLSTATE and native error when the driver supplied them. A plain
    /// DbException still yields the breadcrumb, without the driver detail.
    internal static class DatabaseFailure
    {
        /// <summary>
        /// The function is always recorded as Odbc; SQLSTATE and native error are added only for
        /// PracticeDatabaseException.
        /// </summary>
        internal static LogFields Fields(DbException exception)
        {
            LogFields fields = BridgeLog.ForException(exception);
            fields.DentrixFunction = DentrixFunction.Odbc;

            if (exception is PracticeDatabaseException detail)
            {
                fields.SqlState = detail.SqlState;
                fields.NativeError = detail.NativeError;
            }

            return fields;
        }

        /// The protocol's half of the same breadcrumb: these become an error
        /// frame's detail.
        internal static DentrixCallInfo CallInfo(DbException exception)
        {
            // A DbException from anywhere else yields only the function, without SQLSTATE or
            // native error.
            if (!(exception is PracticeDatabaseException detail))
            {
                return new DentrixCallInfo(DentrixFunction.Odbc);
            }

            return new DentrixCallInfo(
                DentrixFunction.Odbc,
                sqlState: detail.SqlState,
                nativeError: detail.NativeError);
        }
    }
}
