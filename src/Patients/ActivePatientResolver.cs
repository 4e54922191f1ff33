/*
 * Turns the patient open in Dentrix into a PatientIdentity. The guid is read from the machine's
 * General values, found in the practice database through the session, and then fetched again as a
 * full search match by record id. A blank value, a guid with no record, or a record with no search
 * match all end in NoActivePatient.
 */
using System.Linq;
using Weldato.Dentrix.Core.Database;
using Weldato.Dentrix.Core.Dentrix;
using Weldato.Dentrix.Core.Protocol;

namespace Weldato.Dentrix.Core.Patients
{
    /// The patient open in Dentrix, which Dentrix keeps in its General
    /// registry values.
    internal sealed class ActivePatientResolver
    {
        private const string ActivePatientValue = "ActivePatientGuid";

        private readonly DentrixSession session;
        private readonly IDentrixMachine machine;

        public ActivePatientResolver(DentrixSession session, IDentrixMachine machine)
        {
            this.session = session;
            this.machine = machine;
        }

        /// NoActivePatient when no patient is open, or the open one is not in
        /// the practice database.
        internal PatientIdentity Resolve()
        {
            // Trimmed, so a value of only white space counts as no patient open, the same as a
            // missing value.
            string guid = machine.RegistryGeneralValue(ActivePatientValue)?.Trim();
            if (string.IsNullOrEmpty(guid))
            {
                throw new BridgeException(ErrorCode.NoActivePatient);
            }

            PatientMatch match = session.Query(delegate(IPracticeConnection connection)
            {
                PatientRecord record = PatientQueries.FindByGuid(connection, guid);
                // The guid lookup gives only the record id. The search by that id gives the match
                // that carries the Details PatientIdentity reads. Only the first row is used.
                return record == null
                    ? null
                    : PatientSearch.ByRecordId(connection, record.RecordId).FirstOrDefault();
            });
            if (match == null)
            {
                throw new BridgeException(ErrorCode.NoActivePatient);
            }

            return new PatientIdentity(match);
        }
    }
}
