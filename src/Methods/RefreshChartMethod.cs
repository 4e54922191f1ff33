/*
 * Opens a patient's chart in Dentrix, after checking the install version and that the patient
 * exists and is active.
 */
using Weldato.Dentrix.Core.Dentrix;
using Weldato.Dentrix.Core.Protocol;

namespace Weldato.Dentrix.Core.Methods;

/// <summary>
/// Opens an active patient's chart in Dentrix, which makes them Dentrix's active patient.
/// </summary>
internal sealed class RefreshChartMethod : IBridgeMethod
{
    private readonly DentrixSession session;

    public RefreshChartMethod(DentrixSession session)
    {
        this.session = session;
    }

    public BridgeMethod Method
    {
        get { return BridgeMethod.RefreshChart; }
    }

    public object Invoke(RequestParams parameters)
    {
        // The version is checked before the parameters, so an old install is refused even for a
        // malformed request.
        session.RequireInstall(DentrixInstall.RegistrationVersion);
        string patientGuid = parameters.RequiredPatientGuid("patientGuid");
        // The returned record is discarded; the call serves only as a guard that throws
        // PatientNotFound or PatientInactive before any launch.
        PatientGuard.RequireActive(session, patientGuid);
        return ChartRefresh.Launch(session, patientGuid);
    }
}
