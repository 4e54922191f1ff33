/*
 * Answers the active-patient request by checking the Dentrix install version and handing the work
 * to ActivePatientResolver. The request parameters are ignored, and whatever Resolve returns is
 * sent back.
 */
using Weldato.Dentrix.Core.Dentrix;
using Weldato.Dentrix.Core.Database;
using Weldato.Dentrix.Core.Patients;
using Weldato.Dentrix.Core.Protocol;

namespace Weldato.Dentrix.Core.Methods;

internal sealed class GetActivePatientMethod : IBridgeMethod
{
    private readonly DentrixSession session;
    private readonly ActivePatientResolver resolver;

    public GetActivePatientMethod(DentrixSession session, ActivePatientResolver resolver)
    {
        this.session = session;
        this.resolver = resolver;
    }

    public BridgeMethod Method
    {
        get { return BridgeMethod.GetActivePatient; }
    }

    public object Invoke(RequestParams parameters) {
        session.RequireInstall(DentrixInstall.RegistrationVersion);
        return resolver.Resolve();
    }

}
