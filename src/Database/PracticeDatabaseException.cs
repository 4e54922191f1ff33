using System.Data.Common;

namespace Weldato.Dentrix.Core.Database
{
    /// A practice database failure, with the driver's SQLSTATE and native
    /// error when it gave them.
    internal sealed class PracticeDatabaseException : DbException
    {
        public PracticeDatabaseException(string message, string sqlState, int? nativeError = null)
            : base(message)
        {
            SqlState = sqlState;
            NativeError = nativeError;
        }

        public override string? SqlState { get; }

        public int? NativeError { get; }
    }
}
