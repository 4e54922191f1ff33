/*
 * Opens the patient chart module in Dentrix for one patient after making sure the session is
 * initialized. A zero result from LaunchDentrixApp becomes a DentrixCallFailed exception, and
 * every other result is reported as launched.
 */
using Weldato.Dentrix.Core.Dentrix;
using Weldato.Dentrix.Core.Protocol;

namespace Weldato.Dentrix.Core.Methods;

internal static class ChartRefresh
{
    // LaunchDentrixApp takes a module number; 6 is the patient chart.
    private const int PatientChartModule = 6;

    internal static RefreshChartResult Launch(DentrixSession session, string patientGuid)
    {
        session.EnsureInitialized();
        int result = session.Api.LaunchDentrixApp(PatientChartModule, patientGuid);
        if (result == 0) throw session.Failure(
            DentrixFunction.LaunchDentrixApp, result, ErrorCode.DentrixCallFailed);
        return new RefreshChartResult(true);
    }
}

internal sealed class RefreshChartResult
{
    public RefreshChartResult(bool launched) { Launched = launched; }
    public bool Launched { get; private set; }
}
