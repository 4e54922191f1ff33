namespace Weldato.Dentrix.Core.Dentrix
{
    /// The Dentrix call a failure or a log line is about; Odbc is the
    /// practice database.
    internal enum DentrixFunction
    {
        Odbc,
        Initialize,
        AddClinicalNote,
        UpdateClinicalNoteDate,
        ImportDocumentFileToEntity,
        LaunchDentrixApp,
        RegisterUser,
    }
}
