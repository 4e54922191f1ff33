using System.Data;
using System.Globalization;
using Weldato.Dentrix.Core.Protocol;

namespace Weldato.Dentrix.Core.Database
{
    /// Queries against Dentrix's supported practice database for the patient
    /// data the bridge needs.
    internal static class PatientQueries
    {
        /// The Dentrix patient status that means active.
        internal const int ActiveStatus = 1;

        /// The one current patient record with this guid, or null. A second
        /// row with the same guid is refused as ambiguous, because the first
        /// match would quietly be the wrong answer.
        internal static PatientRecord FindByGuid(IPracticeConnection connection, string patientGuid)
        {
            const string Sql =
                "SELECT patient_guid, pri_provider_id, status, patient_id, chart_num "
                + "FROM admin.v_patients WHERE patient_guid = ?";
            var parameters = new[] { QueryParameter.PatientGuid(patientGuid) };
            using (IDataReader reader = connection.ExecuteReader(Sql, parameters))
            {
                // An unknown guid returns null.
                if (!reader.Read())
                {
                    return null;
                }

                var patient = new PatientRecord(
                    // The column is char(30), so ODBC pads it; trimmed because
                    // Dentrix compares the guid by value and a trailing space
                    // is not equal.
                    reader.GetString(0).Trim(),
                    TrimmedOrEmpty(reader, 1),
                    System.Convert.ToInt32(reader.GetValue(2), CultureInfo.InvariantCulture)
                        == ActiveStatus,
                    System.Convert.ToInt32(reader.GetValue(3), CultureInfo.InvariantCulture),
                    TrimmedOrEmpty(reader, 4));
                // Reading one row past the first is what detects a duplicate guid.
                if (reader.Read())
                {
                    throw new BridgeException(ErrorCode.AmbiguousPatient);
                }

                return patient;
            }
        }

        /// A char column comes back space-padded; a NULL reads as empty.
        internal static string TrimmedOrEmpty(IDataRecord reader, int ordinal)
        {
            // NULL and an all-space value both read as an empty string.
            return reader.IsDBNull(ordinal) ? string.Empty : reader.GetString(ordinal).Trim();
        }
    }
}
