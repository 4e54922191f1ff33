/*
 * Looks up patients by record id and shapes each row into a PatientMatch with PatientDetails.
 * ByRecordId runs one parameterized query that left-joins the provider view on the patient's
 * primary provider. Rows with no matching provider therefore still come back, with empty provider
 * name parts. Text columns are trimmed and NULLs read as empty, the birth date stays nullable, and
 * IsActive comes from comparing the status with PatientQueries.ActiveStatus.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;

namespace Weldato.Dentrix.Core.Database
{
    /// Finding patients in the practice database.
    internal static class PatientSearch
    {
        /// Every patient row filed under this record id, with its primary
        /// provider's name, or an empty name when it has none.
        internal static IReadOnlyList<PatientMatch> ByRecordId(IPracticeConnection connection, int recordId)
        {
            const string Sql =
                "SELECT p.patient_guid, p.last_name, p.first_name, p.mi, p.status, p.chart_num, "
                + "p.birth_date, v.first_name, v.last_name "
                + "FROM admin.v_patients p LEFT OUTER JOIN admin.v_providers v "
                + "ON v.provider_id = p.pri_provider_id WHERE p.patient_id = ?";
            using (IDataReader reader = connection.ExecuteReader(Sql, QueryParameter.Integer(recordId)))
            {
                var matches = new List<PatientMatch>();
                while (reader.Read())
                {
                    // First and last name are joined by a space, then trimmed. With both parts
                    // empty from a missing provider this gives an empty string, and with only the
                    // first name "Ann" it gives "Ann", not "Ann ".
                    string provider = (PatientQueries.TrimmedOrEmpty(reader, 7) + " "
                        + PatientQueries.TrimmedOrEmpty(reader, 8)).Trim();
                    matches.Add(new PatientMatch(
                        PatientQueries.TrimmedOrEmpty(reader, 0),
                        PatientQueries.TrimmedOrEmpty(reader, 1),
                        PatientQueries.TrimmedOrEmpty(reader, 2),
                        PatientQueries.TrimmedOrEmpty(reader, 3),
                        Convert.ToInt32(reader.GetValue(4), CultureInfo.InvariantCulture)
                            == PatientQueries.ActiveStatus,
                        new PatientDetails(
                            PatientQueries.TrimmedOrEmpty(reader, 5),
                            reader.IsDBNull(6)
                                ? null
                                : Convert.ToDateTime(reader.GetValue(6), CultureInfo.InvariantCulture),
                            provider)));
                }

                return matches;
            }
        }
    }

    /// A name search's answer, as plain data.
    internal sealed class PatientMatch
    {
        public PatientMatch(
            string patientGuid,
            string lastName,
            string firstName,
            string middleInitial,
            bool isActive,
            PatientDetails details)
        {
            PatientGuid = patientGuid;
            LastName = lastName;
            // For example, first name "Mary" and initial "J" give "Mary J", while an empty initial
            // gives just "Mary". middleInitial must not be null; from ByRecordId it never is,
            // since TrimmedOrEmpty returns empty for NULL.
            GivenNames = middleInitial.Length > 0
                ? firstName + " " + middleInitial
                : firstName;
            IsActive = isActive;
            Details = details;
        }

        public string PatientGuid { get; }

        public string LastName { get; }

        /// <summary>
        /// The first name plus, when present, the middle initial; DisplayName puts this after the
        /// last name, as in "Smith, Mary J".
        /// </summary>
        public string GivenNames { get; }

        /// "Last, Given names".
        public string DisplayName => LastName + ", " + GivenNames;

        public bool IsActive { get; }

        public PatientDetails Details { get; }
    }

    /// What the clinic sees alongside a name to tell patients apart: chart
    /// number, birthdate, and usual provider.
    internal sealed class PatientDetails
    {
        public PatientDetails(
            string chartNumber,
            DateTime? birthDate,
            string providerName)
        {
            ChartNumber = chartNumber;
            BirthDate = birthDate;
            ProviderName = providerName;
        }

        public string ChartNumber { get; }

        /// <summary>
        /// Null when the birth_date column is NULL.
        /// </summary>
        public DateTime? BirthDate { get; }

        /// The usual provider's name.
        public string ProviderName { get; }
    }
}
