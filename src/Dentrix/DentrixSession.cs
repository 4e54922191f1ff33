using System;
using Weldato.Dentrix.Core.Database;
using Weldato.Dentrix.Core.Logging;
using Weldato.Dentrix.Core.Protocol;

namespace Weldato.Dentrix.Core.Dentrix
{
    /// One connection to Dentrix: the loaded install and API, the credentials,
    /// the request budget, whether the API is initialized, and the open
    /// practice database connection. Also where a returned code becomes the
    /// exception the caller turns into an error, logged together with the
    /// error code.
    internal sealed class DentrixSession : IDisposable
    {
        private readonly Func<string, RequestBudget, IPracticeConnection> connect;
        private readonly DentrixCredentials credentials;
        private readonly BridgeLog log;
        private readonly RequestBudget budget;
        private IPracticeConnection? connection;

        public DentrixSession(
            DentrixInstall? install,
            IDentrixApi api,
            Func<string, RequestBudget, IPracticeConnection> connect,
            DentrixCredentials credentials,
            BridgeLog log,
            RequestBudget budget)
        {
            this.connect = connect;
            this.credentials = credentials;
            this.log = log;
            this.budget = budget;
            Install = install;
            Api = api;
        }

        internal DentrixInstall? Install { get; }

        internal IDentrixApi Api { get; }

        internal bool IsInitialized { get; private set; }

        /// The loaded install, after confirming its version supports what the
        /// command needs. The one place a command gets Install back, so each
        /// caller does not repeat the null check and the version check.
        internal DentrixInstall RequireInstall(Version minimumVersion)
        {
            // Checked first so a missing install reports NotInstalled rather than failing inside
            // the version check.
            if (Install == null)
            {
                throw new BridgeException(ErrorCode.DentrixNotInstalled);
            }

            if (!Install.Supports(minimumVersion))
            {
                throw new BridgeException(ErrorCode.DentrixVersionUnsupported);
            }

            return Install;
        }

        /// <summary>
        /// True only when the install is at the registration version and either a connection is
        /// already open or Dentrix hands back a non-blank connection string.
        /// </summary>
        internal bool IsRegistered()
        {
            return Install != null
                && Install.Supports(DentrixInstall.RegistrationVersion)
                && (connection != null || ReadConnectionString().Length > 0);
        }

        /// <summary>
        /// A DbException from the query drops the connection and is retried once on a new one; a
        /// second failure propagates. Any other exception propagates without a reconnect.
        /// </summary>
        internal T Query<T>(Func<IPracticeConnection, T> query)
        {
            try
            {
                return ExecuteQuery(query);
            }
            catch (System.Data.Common.DbException exception)
            {
                // One failed query should not poison every later request:
                // the dead connection is dropped, and the query is retried
                // once on a new one while the request budget still allows it.
                Disconnect();
                // Once the budget cannot start another call, the original exception is rethrown
                // rather than a retry begun.
                if (!budget.CanStartCall)
                {
                    throw;
                }

                log.Warn(LogEvent.OdbcReconnected, DatabaseFailure.Fields(exception));
                return ExecuteQuery(query);
            }
        }

        /// <summary>
        /// Throws with SQLSTATE HYT00 so a write refused for lack of time carries the same shape as
        /// a driver timeout.
        /// </summary>
        internal void RequireTimeForWrite()
        {
            if (!budget.CanStartCall)
            {
                throw new PracticeDatabaseException(
                    "The practice database request deadline expired before the write.",
                    "HYT00");
            }
        }

        internal void EnsureInitialized()
        {
            if (IsInitialized)
            {
                return;
            }

            RequireInstall(DentrixInstall.ClinicalNotesVersion);
            int result = Api.Initialize(credentials.UserId, credentials.Password);
            // Only 1 counts as success; every other return value becomes a DentrixCallFailed
            // exception.
            if (result != 1)
            {
                throw Failure(
                    DentrixFunction.Initialize,
                    result,
                    ErrorCode.DentrixCallFailed);
            }

            // Set only after a successful Initialize, so a failed attempt is tried again on the
            // next call.
            IsInitialized = true;
        }

        internal BridgeException Failure(DentrixFunction function, int returnCode, ErrorCode code)
        {
            return Report(log.Error, function, returnCode, code);
        }

        /// A bad request, not a broken call: the breadcrumb is kept, but as a
        /// warning, because reading it as an error points an investigator at
        /// Dentrix instead of at the operator's own input.
        internal BridgeException Declined(DentrixFunction function, int returnCode, ErrorCode code)
        {
            return Report(log.Warn, function, returnCode, code);
        }

        /// Drops the connection and marks the API as not initialized.
        internal void Restart()
        {
            // Clearing IsInitialized makes the next EnsureInitialized call Initialize again.
            Disconnect();
            IsInitialized = false;
        }

        public void Dispose()
        {
            Disconnect();
        }

        private void Disconnect()
        {
            connection?.Dispose();
            connection = null;
        }

        private BridgeException Report(
            Action<LogEvent, LogFields> write,
            DentrixFunction function,
            int returnCode,
            ErrorCode code)
        {
            // GetLastError is asked only after a successful Initialize and on a version that has
            // it; otherwise LastError is left null. The null-forgiving Install is relied on
            // because IsInitialized is set only after RequireInstall succeeded.
            int? lastError = IsInitialized && Install!.Supports(DentrixInstall.LastErrorVersion)
                ? Api.GetLastError()
                : null;
            write(
                LogEvent.DentrixCallFailed,
                new LogFields
                {
                    DentrixFunction = function,
                    ReturnCode = returnCode,
                    LastError = lastError,
                    ErrorCode = code,
                });
            // The caller throws the returned exception; this method only logs and builds it.
            return new BridgeException(code, new DentrixCallInfo(function, returnCode, lastError));
        }

        private T ExecuteQuery<T>(Func<IPracticeConnection, T> query)
        {
            IPracticeConnection open = Connection();
            // Reads the budget's query allowance before running; the value itself is discarded.
            _ = budget.QueryTimeoutSeconds;
            return query(open);
        }

        private IPracticeConnection Connection()
        {
            if (connection == null)
            {
                _ = budget.ConnectionTimeoutSeconds;
                RequireInstall(DentrixInstall.RegistrationVersion);
                string text = ReadConnectionString();
                // A blank string (after trimming) means Dentrix is not registered for this bridge.
                if (text.Length <= 0)
                {
                    throw new BridgeException(ErrorCode.NotRegistered);
                }

                // Cached until Disconnect, so later queries reuse the same open connection.
                connection = connect(text, budget);
            }

            return connection;
        }

        private string ReadConnectionString()
        {
            return Api.GetConnectionString(credentials.UserId, credentials.Password).Trim();
        }
    }
}
