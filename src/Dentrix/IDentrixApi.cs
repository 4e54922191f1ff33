namespace Weldato.Dentrix.Core.Dentrix
{
    /// The calls of Dentrix's API library that the bridge makes.
    internal interface IDentrixApi
    {
        string GetDentrixVersion();

        /// The practice database's ODBC connection string for a registered
        /// user; blank when the user is not registered.
        string GetConnectionString(string userId, string password);

        int RegisterUser(string keyFilePath);

        int Initialize(string userId, string password);

        int GetLastError();

        /// The new note's id; zero or less when it failed.
        int AddClinicalNote(string patientGuid, string providerId, string text);

        int UpdateClinicalNoteDate(int noteId, double unixSeconds);

        int ImportDocumentFileToEntity(
            int entityType,
            string entityGuid,
            string filePath,
            string category,
            string description,
            string referenceDate,
            string note);

        int LaunchDentrixApp(int module, string patientGuid);
    }
}
