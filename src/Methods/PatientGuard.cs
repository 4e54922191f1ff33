using Weldato.Dentrix.Core.Dentrix;
using Weldato.Dentrix.Core.Database;
using Weldato.Dentrix.Core.Protocol;

namespace Weldato.Dentrix.Core.Methods;

internal static class PatientGuard
{
    /// <summary>
    /// The patient's record, when the patient exists and is active; nothing is written for any
    /// other patient.
    /// </summary>
    internal static PatientRecord RequireActive(DentrixSession session, string patientGuid)
    {
        PatientRecord patient = session.Query(delegate(IPracticeConnection connection)
        {
            return PatientQueries.FindByGuid(connection, patientGuid);
        });
        if (patient == null) throw new BridgeException(ErrorCode.PatientNotFound);
        if (!patient.IsActive) throw new BridgeException(ErrorCode.PatientInactive);
        return patient;
    }
}
