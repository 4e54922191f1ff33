/*
 * Returns practice information by checking the install version and running PracticeQueries.Read
 * through the session's query helper; the request parameters are not used.
 */
using Weldato.Dentrix.Core.Dentrix;
using Weldato.Dentrix.Core.Database;
using Weldato.Dentrix.Core.Protocol;

namespace Weldato.Dentrix.Core.Methods;

internal sealed class GetPracticeInfoMethod : IBridgeMethod
{
    private readonly DentrixSession session;

    public GetPracticeInfoMethod(DentrixSession session)
    {
        this.session = session;
    }

    public BridgeMethod Method
    {
        get { return BridgeMethod.GetPracticeInfo; }
    }

    public object Invoke(RequestParams parameters)
    {
        session.RequireInstall(DentrixInstall.RegistrationVersion);
        return session.Query(PracticeQueries.Read);
    }
}
