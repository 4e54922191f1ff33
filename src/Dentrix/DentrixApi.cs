/*
 * Each public method calls the export of the same name once, passing its arguments straight
 * through and returning the result unchanged. Every export uses the stdcall convention, and string
 * arguments are marshalled as ANSI. The exception is the connection string, which comes back
 * through a caller-sized StringBuilder.
 */
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Runtime.InteropServices;
using System.Text;

namespace Weldato.Dentrix.Core.Dentrix
{
    /// The real API: Dentrix.API.dll's exports. DentrixLoader has already
    /// loaded the library from the install directory, so these bind to it.
    [ExcludeFromCodeCoverage(Justification = "Only calls Dentrix.API.dll, which needs a real Dentrix PC.")]
    internal sealed class DentrixApi : IDentrixApi
    {
        /// <summary>
        /// This one value is both the StringBuilder's capacity and the size passed to the export,
        /// so the two cannot drift apart.
        /// </summary>
        private const int ConnectionStringSize = 512;

        /// <summary>
        /// Version.TryParse rejects a bare "17", which is why DentrixInstall.Supports needs the
        /// decimal. The format rounds to four places, so a float of 17.2 (stored as about
        /// 17.2000008) reads "17.2" and parses as 17.2.
        /// </summary>
        public string GetDentrixVersion()
        {
            // At least one decimal, so that 17.0 reads as a version ("17.0") and not as "17".
            return NativeMethods.DENTRIXAPI_GetDentrixVersion().ToString("0.0###", CultureInfo.InvariantCulture);
        }

        public string GetConnectionString(string userId, string password)
        {
            var text = new StringBuilder(ConnectionStringSize);
            // The export fills the StringBuilder in place; its text is the result.
            NativeMethods.DENTRIXAPI_GetConnectionString(userId, password, text, ConnectionStringSize);
            return text.ToString();
        }

        public int RegisterUser(string keyFilePath)
        {
            return NativeMethods.DENTRIXAPI_RegisterUser(keyFilePath);
        }

        public int Initialize(string userId, string password)
        {
            return NativeMethods.DENTRIXAPI_Initialize(userId, password);
        }

        public int GetLastError()
        {
            return NativeMethods.DENTRIXAPI_GetLastError();
        }

        public int AddClinicalNote(string patientGuid, string providerId, string text)
        {
            return NativeMethods.DENTRIXAPI_AddClinicalNote(patientGuid, providerId, text);
        }

        public int UpdateClinicalNoteDate(int noteId, double unixSeconds)
        {
            return NativeMethods.DENTRIXAPI_UpdateClinicalNoteDate(noteId, unixSeconds);
        }

        public int ImportDocumentFileToEntity(
            int entityType,
            string entityGuid,
            string filePath,
            string category,
            string description,
            string referenceDate,
            string note)
        {
            return NativeMethods.DENTRIXAPI_ImportDocumentFileToEntity(
                entityType, entityGuid, filePath, category, description, referenceDate, note);
        }

        public int LaunchDentrixApp(int module, string patientGuid)
        {
            return NativeMethods.DENTRIXAPI_LaunchDentrixApp(module, patientGuid);
        }

        /// <summary>
        /// The DllImport declarations sit here, and the outer class only forwards to them.
        /// </summary>
        private static class NativeMethods
        {
            private const string Library = DentrixInstall.ApiLibrary;

            [DllImport(Library, CallingConvention = CallingConvention.StdCall)]
            internal static extern float DENTRIXAPI_GetDentrixVersion();

            /// <summary>
            /// CharSet.Ansi converts the .NET strings to the ANSI code page on the way in. It also
            /// marshals the StringBuilder as a writable buffer.
            /// </summary>
            [DllImport(Library, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
            internal static extern void DENTRIXAPI_GetConnectionString(
                string userId, string password, StringBuilder connectionString, int size);

            [DllImport(Library, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
            internal static extern int DENTRIXAPI_RegisterUser(string keyFilePath);

            [DllImport(Library, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
            internal static extern int DENTRIXAPI_Initialize(string userId, string password);

            /// <summary>
            /// No CharSet is set on this or the other integer- and double-only exports, because
            /// they take no strings.
            /// </summary>
            [DllImport(Library, CallingConvention = CallingConvention.StdCall)]
            internal static extern int DENTRIXAPI_GetLastError();

            [DllImport(Library, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
            internal static extern int DENTRIXAPI_AddClinicalNote(
                string patientGuid, string providerId, string text);

            [DllImport(Library, CallingConvention = CallingConvention.StdCall)]
            internal static extern int DENTRIXAPI_UpdateClinicalNoteDate(int noteId, double unixSeconds);

            /// <summary>
            /// The seven arguments are passed in the same order as
            /// IDentrixApi.ImportDocumentFileToEntity.
            /// </summary>
            [DllImport(Library, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
            internal static extern int DENTRIXAPI_ImportDocumentFileToEntity(
                int entityType,
                string entityGuid,
                string filePath,
                string category,
                string description,
                string referenceDate,
                string note);

            [DllImport(Library, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
            internal static extern int DENTRIXAPI_LaunchDentrixApp(int module, string patientGuid);
        }
    }
}
