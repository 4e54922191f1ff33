/*
 * Holds document rows and the queries that list document types, the documents attached to one
 * patient record, and the patient-attached documents that share a description. Both attachment
 * queries filter the attachment view to the patient attachment type and join it to the document
 * view on docid. Columns are mapped by ordinal, and padded text is trimmed through
 * PatientQueries.TrimmedOrEmpty. Results come back as lists, empty when no row matches.
 * WithDescription wraps each DocumentRecord in an AttachedDocument so callers can see which
 * patient record each match is filed under.
 */
using System.Collections.Generic;
using System.Data;
using System.Globalization;

namespace Weldato.Dentrix.Core.Database
{
    /// A document row of the Dentrix Document Center.
    internal sealed class DocumentRecord
    {
        internal const int PdfFormat = 2;

        public DocumentRecord(int documentId, string description, int format)
        {
            DocumentId = documentId;
            Description = description;
            Format = format;
        }

        public int DocumentId { get; }

        /// Trimmed: a padded char column.
        public string Description { get; }

        public int Format { get; }
    }

    /// A document together with the patient record it is attached to.
    internal sealed class AttachedDocument
    {
        public AttachedDocument(DocumentRecord document, int patientRecordId)
        {
            Document = document;
            PatientRecordId = patientRecordId;
        }

        public DocumentRecord Document { get; }

        /// <summary>
        /// The attachtoentityid of the attachment row that matched.
        /// </summary>
        public int PatientRecordId { get; }
    }

    /// The document-center listing: the document types Dentrix defines, and
    /// the documents attached to a patient.
    internal static class DocumentQueries
    {
        // The attachtotype value for a patient.
        private const int PatientAttachment = 1;
        /// <summary>
        /// Sizes the description parameter in WithDescription as a 40-character ANSI string.
        /// </summary>
        internal const int DescriptionSize = 40;

        internal static IReadOnlyList<string> ListTypes(IPracticeConnection connection)
        {
            const string Sql = "SELECT doctype_desc FROM admin.v_document_types";
            using (IDataReader reader = connection.ExecuteReader(Sql))
            {
                var types = new List<string>();
                while (reader.Read())
                {
                    // A NULL type description is added as an empty string, not skipped.
                    types.Add(PatientQueries.TrimmedOrEmpty(reader, 0));
                }

                return types;
            }
        }

        internal static IReadOnlyList<DocumentRecord> ForPatient(
            IPracticeConnection connection,
            int patientRecordId)
        {
            // One row per attachment, so a document attached to the same patient record twice
            // would be listed twice.
            const string Sql =
                "SELECT d.docid, d.descript, d.docfmt "
                + "FROM admin.v_document d, admin.v_docattach a "
                + "WHERE a.docid = d.docid AND a.attachtotype = ? AND a.attachtoentityid = ?";
            // The parameters are positional: the first ? takes the attachment type and the second
            // takes the patient record id, so this order must match the SQL.
            var parameters = new[]
            {
                QueryParameter.Integer(PatientAttachment),
                QueryParameter.Integer(patientRecordId),
            };
            using (IDataReader reader = connection.ExecuteReader(Sql, parameters))
            {
                var documents = new List<DocumentRecord>();
                while (reader.Read())
                {
                    documents.Add(new DocumentRecord(
                        System.Convert.ToInt32(reader.GetValue(0), CultureInfo.InvariantCulture),
                        PatientQueries.TrimmedOrEmpty(reader, 1),
                        System.Convert.ToInt32(reader.GetValue(2), CultureInfo.InvariantCulture)));
                }

                return documents;
            }
        }

        /// Every patient-attached document with this description, with the
        /// patient record each is filed under, so a description that matches
        /// more than one can be told apart.
        internal static IReadOnlyList<AttachedDocument> WithDescription(
            IPracticeConnection connection,
            string description)
        {
            // Column 3 is the attachment's entity id, which under the type filter is a patient
            // record id. A document attached to two patients yields two rows with the same
            // DocumentRecord values and different PatientRecordId.
            const string Sql =
                "SELECT d.docid, d.descript, d.docfmt, a.attachtoentityid "
                + "FROM admin.v_document d, admin.v_docattach a "
                + "WHERE a.docid = d.docid AND a.attachtotype = ? AND d.descript = ?";
            // The description goes out as given, typed as AnsiString of DescriptionSize; trimming
            // applies only to the values read back.
            var parameters = new[]
            {
                QueryParameter.Integer(PatientAttachment),
                new QueryParameter(DbType.AnsiString, DescriptionSize, description),
            };
            using (IDataReader reader = connection.ExecuteReader(Sql, parameters))
            {
                var documents = new List<AttachedDocument>();
                while (reader.Read())
                {
                    documents.Add(new AttachedDocument(
                        new DocumentRecord(
                            System.Convert.ToInt32(reader.GetValue(0), CultureInfo.InvariantCulture),
                            PatientQueries.TrimmedOrEmpty(reader, 1),
                            System.Convert.ToInt32(reader.GetValue(2), CultureInfo.InvariantCulture)),
                        System.Convert.ToInt32(reader.GetValue(3), CultureInfo.InvariantCulture)));
                }

                return documents;
            }
        }
    }
}
