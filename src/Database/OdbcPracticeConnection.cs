using System.Data;
using System.Data.Odbc;
using System.Diagnostics.CodeAnalysis;

namespace Weldato.Dentrix.Core.Database
{
    /// The real connection to the practice database, through ODBC. Opening
    /// and querying are bounded by the request budget, and driver failures
    /// are translated into PracticeDatabaseException with their SQLSTATE and
    /// native error. Excluded from coverage because calling it needs
    /// Dentrix's driver and database.
    [ExcludeFromCodeCoverage(Justification = "Only calls ODBC, which needs Dentrix's c-tree driver and database.")]
    internal sealed class OdbcPracticeConnection : IPracticeConnection
    {
        private readonly OdbcConnection connection;
        private readonly RequestBudget budget;

        internal OdbcPracticeConnection(string connectionString, RequestBudget budget)
        {
            this.budget = budget;
            // Read once at construction; a connection reused later keeps this timeout.
            int connectionTimeout = budget.ConnectionTimeoutSeconds;
            connection = new OdbcConnection(connectionString)
            {
                ConnectionTimeout = connectionTimeout,
            };
            try
            {
                connection.Open();
            }
            catch (OdbcException exception)
            {
                // Disposed here because the caller caches IPracticeConnection
                // only after this returns.
                connection.Dispose();
                // The driver exception is replaced, not wrapped; only its first error's SQLSTATE
                // and native error survive.
                throw Translate(
                    "The practice database connection could not be opened.",
                    exception);
            }
        }

        public IDataReader ExecuteReader(string sql, params QueryParameter[] parameters)
        {
            // Read per call, so each query gets the budget's current allowance.
            int queryTimeout = budget.QueryTimeoutSeconds;
            using (OdbcCommand command = new OdbcCommand(sql, connection)
            {
                CommandTimeout = queryTimeout,
            })
            {
                foreach (QueryParameter parameter in parameters)
                {
                    command.Parameters.Add(new OdbcParameter
                    {
                        DbType = parameter.Type,
                        Size = parameter.Size,
                        Value = parameter.Value,
                    });
                }

                try
                {
                    // The command is disposed when this returns; the reader is handed back open
                    // and the caller must dispose it.
                    return command.ExecuteReader();
                }
                catch (OdbcException exception)
                {
                    throw Translate("The practice database query failed.", exception);
                }
            }
        }

        public void Dispose()
        {
            connection.Dispose();
        }

        private static PracticeDatabaseException Translate(string message, OdbcException exception)
        {
            // Errors[0] is the outermost diagnostic.
            OdbcError top = exception.Errors.Count > 0 ? exception.Errors[0] : null;
            return new PracticeDatabaseException(message, top?.SQLState, top?.NativeError);
        }
    }
}
