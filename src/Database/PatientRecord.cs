namespace Weldato.Dentrix.Core.Database
{
    /// A patient as the practice database has it. ODBC returns CHAR columns
    /// padded with spaces, so the PatientGuid is trimmed before it is used
    /// anywhere: Dentrix compares it by value, and a trailing space is not
    /// equal.
    internal sealed class PatientRecord
    {
        public PatientRecord(
            string patientGuid,
            string providerId,
            bool isActive,
            int recordId,
            string chartNumber)
        {
            PatientGuid = patientGuid;
            ProviderId = providerId;
            IsActive = isActive;
            RecordId = recordId;
            ChartNumber = chartNumber;
        }

        /// <summary>
        /// Trimmed by FindByGuid before it reaches here.
        /// </summary>
        public string PatientGuid { get; }

        /// The patient's primary provider id.
        public string ProviderId { get; }

        public bool IsActive { get; }

        /// The table's internal patient key.
        public int RecordId { get; }

        /// Trimmed like the other CHAR columns.
        public string ChartNumber { get; }
    }
}
