/*
 * Reads clinical notes for one patient from the notes view through parameterized queries on an
 * IPracticeConnection. It can fetch one note by patient and note id, or every note created at or
 * after a given time. Each method opens a reader, maps columns by ordinal into a record, and
 * disposes the reader before returning. NULL text reads as empty. In the list query, entry times
 * go through EntryDate, so a NULL or unreadable time becomes null instead of failing the whole
 * list.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;

namespace Weldato.Dentrix.Core.Database
{
    /// Reading stored clinical notes: one note of a patient by its id, and
    /// every note of a patient created since a given time.
    internal static class ClinicalNoteQueries
    {
        internal static ClinicalNoteRecord Find(
            IPracticeConnection connection,
            string patientGuid,
            int noteId)
        {
            const string Sql =
                "SELECT provider_id, note_text, entry_date_time_stamp "
                + "FROM admin.v_clinical_notes WHERE patient_guid = ? AND cnotes_id = ?";
            var parameters = new[]
            {
                QueryParameter.PatientGuid(patientGuid),
                QueryParameter.Integer(noteId),
            };
            using (IDataReader reader = connection.ExecuteReader(Sql, parameters))
            {
                // No row for this patient and id gives null rather than an exception; only the
                // first row is mapped.
                if (!reader.Read())
                {
                    return null;
                }

                return new ClinicalNoteRecord(
                    PatientQueries.TrimmedOrEmpty(reader, 0),
                    reader.IsDBNull(1) ? string.Empty : reader.GetString(1),
                    Convert.ToDateTime(reader.GetValue(2), CultureInfo.InvariantCulture));
            }
        }

        internal static IReadOnlyList<PatientClinicalNote> CreatedSince(
            IPracticeConnection connection,
            string patientGuid,
            DateTime since)
        {
            // Filters on the create time but returns the entry time; the >= bound means a note
            // created exactly at since is included.
            const string Sql =
                "SELECT cnotes_id, note_text, entry_date_time_stamp "
                + "FROM admin.v_clinical_notes "
                + "WHERE patient_guid = ? AND create_date_time_stamp >= ?";
            var parameters = new[]
            {
                QueryParameter.PatientGuid(patientGuid),
                QueryParameter.Timestamp(since),
            };
            using (IDataReader reader = connection.ExecuteReader(Sql, parameters))
            {
                // An empty list, not null, comes back when nothing matches.
                var notes = new List<PatientClinicalNote>();
                while (reader.Read())
                {
                    notes.Add(new PatientClinicalNote(
                        Convert.ToInt32(reader.GetValue(0), CultureInfo.InvariantCulture),
                        reader.IsDBNull(1) ? string.Empty : reader.GetString(1),
                        EntryDate(reader, 2)));
                }

                return notes;
            }
        }

        private static DateTime? EntryDate(IDataReader reader, int column)
        {
            if (reader.IsDBNull(column))
            {
                return null;
            }

            try
            {
                return Convert.ToDateTime(reader.GetValue(column), CultureInfo.InvariantCulture);
            }
            catch (FormatException)
            {
                // An entry time that cannot be read is treated as absent.
                return null;
            }
            catch (InvalidCastException)
            {
                // A value with no conversion to DateTime at all is likewise read as absent.
                return null;
            }
        }
    }
}
