using System.Globalization;
using Weldato.Dentrix.Core.Database;

namespace Weldato.Dentrix.Core.Patients
{
    /// A patient as the protocol shows it: enough to tell two patients of
    /// the same name apart.
    internal sealed class PatientIdentity
    {
        public PatientIdentity(PatientMatch match)
        {
            PatientGuid = match.PatientGuid;
            LastName = match.LastName;
            GivenNames = match.GivenNames;
            DisplayName = match.DisplayName;
            IsActive = match.IsActive;
            ChartNumber = match.Details.ChartNumber;
            BirthDate = match.Details.BirthDate?.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
            ProviderName = match.Details.ProviderName;
        }

        public string PatientGuid { get; }

        public string LastName { get; }

        public string GivenNames { get; }

        public string DisplayName { get; }

        public bool IsActive { get; }

        public string ChartNumber { get; }

        /// yyyy-MM-dd, or null when it is not known.
        public string? BirthDate { get; }

        public string ProviderName { get; }
    }
}
