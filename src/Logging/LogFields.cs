using Weldato.Dentrix.Core.Dentrix;
using Weldato.Dentrix.Core.Protocol;

namespace Weldato.Dentrix.Core.Logging
{
    /// The fields of one log line; those left null are not written. No field
    /// holds a note, a name or a message.
    internal sealed class LogFields
    {
        public DentrixFunction? DentrixFunction { get; set; }

        public int? ReturnCode { get; set; }

        public int? LastError { get; set; }

        public ErrorCode? ErrorCode { get; set; }

        public string? SqlState { get; set; }

        public int? NativeError { get; set; }

        public int? Win32Error { get; set; }

        public int? NoteId { get; set; }

        public int? DocumentId { get; set; }

        public int? MatchCount { get; set; }

        public int? CandidateCount { get; set; }

        public ReadbackCheck? ReadbackCheck { get; set; }

        public string? ExceptionType { get; set; }

        public int? HResult { get; set; }
    }
}
