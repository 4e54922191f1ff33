/*
 * The log writes each LogEvent by name, through logEvent.ToString(). The JSON string converter
 * writes each ReadbackCheck by name too. Renaming a member therefore changes the log text, while
 * reordering members does not.
 */
namespace Weldato.Dentrix.Core.Logging
{
    /// What a log line records.
    internal enum LogEvent
    {
        DentrixNotFound,
        DentrixLoadFailed,
        OdbcReconnected,
        DentrixCallFailed,
        DentrixWriteStarted,
        DentrixWriteReturned,
        PassphraseDialogShown,
        NoteDuplicateChecked,
        NoteAlreadyAdded,
        NoteDuplicateCheckFailed,
        DocumentAlreadyImported,
        DocumentCategoryCreated,
        TempDocumentDeleteFailed,
        ReadbackMismatch,
        ReadbackFailed,
        RequestFailed,
    }

    /// Which readback check found a stored note or document wrong.
    internal enum ReadbackCheck
    {
        NoteMissing,
        TextDiffers,
        ProviderDiffers,
        DateDiffers,
        DocumentCount,
        DocumentFormat,
        DocumentDescription,
    }
}
