// Stand-in: Dentrix's API library and its credential dialog. It does the work
// on the stand-in PC's practice database (through ODBC, with the connection
// string dentrix-pc.sh gives) and its PC folder.
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Odbc;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using Weldato.Dentrix.Core.Database;
using Weldato.Dentrix.Core.Dentrix;

namespace Weldato.Dentrix.StandIn
{
    internal sealed class StandInDentrix : IDentrixApi, IPassphraseDialog
    {
        // GetLastError's codes: a file or patient not found, access denied.
        private const int NotFound = 2;
        private const int AccessDenied = 5;
        private const int PatientEntity = 1;
        private const int OtherFormat = 0;
        private const int DialogMilliseconds = 500;

        private readonly StandInMachine machine;
        private readonly string connectionString;
        private readonly object gate = new object();
        private bool dialogOpen;
        private bool dialogHidden;
        private int lastError;

        public StandInDentrix(StandInMachine machine, string connectionString)
        {
            this.machine = machine;
            this.connectionString = connectionString;
        }

        private string RegisteredFile => Path.Combine(machine.Folder, "registered-users.txt");

        public string GetDentrixVersion()
        {
            return File.ReadAllText(Path.Combine(machine.RegistryGeneralValue("ExePath"), "Dentrix.API.version")).Trim();
        }

        public string GetConnectionString(string userId, string password)
        {
            return IsRegistered(userId) ? connectionString : string.Empty;
        }

        /// The dialog stays hidden for a moment, as Dentrix's can, then the
        /// key file's user is registered.
        public int RegisterUser(string keyFilePath)
        {
            if (!File.Exists(keyFilePath)) return Fail(3, NotFound);
            if (!machine.IsElevated()) return Fail(AccessDenied, AccessDenied);
            lock (gate) dialogOpen = dialogHidden = true;
            Thread.Sleep(DialogMilliseconds);
            lock (gate) dialogOpen = false;
            File.AppendAllLines(RegisteredFile, new[] { File.ReadAllText(keyFilePath).Trim() });
            return 0;
        }

        public PassphraseDialogState RevealIfHidden()
        {
            lock (gate)
            {
                if (!dialogOpen) return PassphraseDialogState.NotPresent;
                if (!dialogHidden) return PassphraseDialogState.Visible;
                dialogHidden = false;
                return PassphraseDialogState.Revealed;
            }
        }

        public int Initialize(string userId, string password)
        {
            return IsRegistered(userId) ? 1 : Fail(0, AccessDenied);
        }

        public int GetLastError()
        {
            return lastError;
        }

        public int AddClinicalNote(string patientGuid, string providerId, string text)
        {
            if (PatientId(patientGuid) == null) return Fail(0, NotFound);
            DateTime now = DateTime.Now;
            return Scalar(
                "INSERT INTO admin.v_clinical_notes (patient_guid, provider_id, note_text, "
                + "create_date_time_stamp, entry_date_time_stamp) VALUES (?, ?, ?, ?, ?) RETURNING cnotes_id",
                patientGuid, providerId, text, now, now);
        }

        public int UpdateClinicalNoteDate(int noteId, double unixSeconds)
        {
            int changed = Execute(
                "UPDATE admin.v_clinical_notes SET entry_date_time_stamp = ? WHERE cnotes_id = ?",
                DateTime.UnixEpoch.AddSeconds(unixSeconds), noteId);
            return changed == 1 ? 1 : Fail(0, NotFound);
        }

        /// Files a copy of the document under the PC folder, in its category,
        /// made first when it is missing.
        public int ImportDocumentFileToEntity(
            int entityType,
            string entityGuid,
            string filePath,
            string category,
            string description,
            string referenceDate,
            string note)
        {
            int? patientId = PatientId(entityGuid);
            if (entityType != PatientEntity || patientId == null || !File.Exists(filePath)) return Fail(0, NotFound);
            int? typeId = Query("SELECT doctype_id FROM admin.v_document_types WHERE doctype_desc = ?",
                category).FirstOrDefault();
            int type = typeId ?? Scalar(
                "INSERT INTO admin.v_document_types (doctype_desc) VALUES (?) RETURNING doctype_id", category);
            string folder = Directory.CreateDirectory(Path.Combine(machine.Folder, "documents")).FullName;
            string copy = Path.Combine(folder, Guid.NewGuid().ToString("N") + Path.GetExtension(filePath));
            File.Copy(filePath, copy);
            byte[] start = File.ReadAllBytes(copy).Take(5).ToArray();
            int document = Scalar(
                "INSERT INTO admin.v_document (doctype_id, descript, docfmt, filename, refdate, note) "
                + "VALUES (?, ?, ?, ?, ?, ?) RETURNING docid",
                type, description, start.SequenceEqual("%PDF-"u8.ToArray()) ? DocumentRecord.PdfFormat : OtherFormat, copy,
                DateTime.ParseExact(referenceDate, "MM/dd/yyyy", CultureInfo.InvariantCulture), note);
            Execute("INSERT INTO admin.v_docattach (docid, attachtotype, attachtoentityid) VALUES (?, ?, ?)",
                document, entityType, patientId.Value);
            return 1;
        }

        /// Opening a patient's chart makes them Dentrix's active patient.
        public int LaunchDentrixApp(int module, string patientGuid)
        {
            if (PatientId(patientGuid) == null) return Fail(0, NotFound);
            machine.SetGeneralValue("ActivePatientGuid", patientGuid);
            return 1;
        }

        private bool IsRegistered(string userId)
        {
            return File.Exists(RegisteredFile) && File.ReadAllLines(RegisteredFile).Contains(userId);
        }

        private int Fail(int result, int error)
        {
            lastError = error;
            return result;
        }

        private int? PatientId(string patientGuid)
        {
            return Query("SELECT patient_id FROM admin.v_patients WHERE patient_guid = ?", patientGuid)
                .FirstOrDefault();
        }

        private int Scalar(string sql, params object[] values)
        {
            return Query(sql, values).First().Value;
        }

        private List<int?> Query(string sql, params object[] values)
        {
            using (OdbcConnection connection = Open())
            using (OdbcCommand command = Command(connection, sql, values))
            using (IDataReader reader = command.ExecuteReader())
            {
                var rows = new List<int?>();
                while (reader.Read()) rows.Add(Convert.ToInt32(reader.GetValue(0), CultureInfo.InvariantCulture));
                return rows;
            }
        }

        private int Execute(string sql, params object[] values)
        {
            using (OdbcConnection connection = Open())
            using (OdbcCommand command = Command(connection, sql, values))
            {
                return command.ExecuteNonQuery();
            }
        }

        private OdbcConnection Open()
        {
            var connection = new OdbcConnection(connectionString);
            connection.Open();
            return connection;
        }

        private static OdbcCommand Command(OdbcConnection connection, string sql, object[] values)
        {
            var command = new OdbcCommand(sql, connection);
            foreach (object value in values) command.Parameters.Add(new OdbcParameter { Value = value });
            return command;
        }
    }
}
