namespace Weldato.Dentrix.Core.Dentrix
{
    /// What an error frame tells of the Dentrix call that failed: its return
    /// code and last error, or the driver's SQLSTATE and native error.
    internal sealed class DentrixCallInfo
    {
        public DentrixCallInfo(
            DentrixFunction function,
            int? returnCode = null,
            int? lastError = null,
            string sqlState = null,
            int? nativeError = null)
        {
            Function = function;
            ReturnCode = returnCode;
            LastError = lastError;
            SqlState = sqlState;
            NativeError = nativeError;
        }

        public DentrixFunction Function { get; }

        public int? ReturnCode { get; }

        public int? LastError { get; }

        public string? SqlState { get; }

        public int? NativeError { get; }
    }
}
