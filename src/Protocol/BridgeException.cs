using System;
using Weldato.Dentrix.Core.Dentrix;

namespace Weldato.Dentrix.Core.Protocol
{
    /// A request that ends in an error frame with this code, and the Dentrix
    /// call's detail when a call failed.
    internal sealed class BridgeException : Exception
    {
        public BridgeException(ErrorCode code)
            : this(code, null)
        {
        }

        public BridgeException(ErrorCode code, DentrixCallInfo callInfo)
            : base(code.ToString())
        {
            Code = code;
            CallInfo = callInfo;
        }

        public ErrorCode Code { get; }

        /// Null when no Dentrix call is behind the error.
        public DentrixCallInfo? CallInfo { get; }
    }
}
