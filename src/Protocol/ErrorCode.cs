/*
 * The failures an error frame can report. FrameWriter writes the member's name as the code, not
 * its number, so renaming a member changes the protocol while reordering members does not.
 */
namespace Weldato.Dentrix.Core.Protocol
{
    /// The error codes an error frame carries, by name.
    internal enum ErrorCode
    {
        InvalidRequest,
        UnknownMethod,
        InternalError,
        DatabaseFailed,
        DentrixNotInstalled,
        DentrixVersionUnsupported,
        NotRegistered,
        RegistrationDeclined,
        ElevationRequired,
        DentrixCallFailed,
        PatientNotFound,
        PatientInactive,
        AmbiguousPatient,
        NoActivePatient,
        NoPrimaryProvider,
        DuplicateNote,
        DuplicateDocument,
        UnknownDocumentCategory,
        BridgePathUnsupported,
        ReadbackMismatch,
    }
}
