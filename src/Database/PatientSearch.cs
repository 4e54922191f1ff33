using System;

namespace Weldato.Dentrix.Core.Database
{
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
            // Example: first "Ann" and initial "B" give "Ann B"; an empty initial gives just
            // "Ann". A null initial throws.
            GivenNames = middleInitial.Length > 0
                ? firstName + " " + middleInitial
                : firstName;
            IsActive = isActive;
            Details = details;
        }

        public string PatientGuid { get; }

        public string LastName { get; }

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
        /// Null when the birthdate is not known.
        /// </summary>
        public DateTime? BirthDate { get; }

        /// The usual provider's name.
        public string ProviderName { get; }
    }
}
