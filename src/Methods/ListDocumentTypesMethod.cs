/*
 * Returns Dentrix's document categories through session.Query, once the install supports
 * registration.
 */
using Weldato.Dentrix.Core.Dentrix;
using Weldato.Dentrix.Core.Database;
using Weldato.Dentrix.Core.Protocol;

namespace Weldato.Dentrix.Core.Methods;

/// <summary>
/// Lists the document categories Dentrix defines, which ImportDocument's category must name.
/// </summary>
internal sealed class ListDocumentTypesMethod : IBridgeMethod
{
    private readonly DentrixSession session;

    public ListDocumentTypesMethod(DentrixSession session)
    {
        this.session = session;
    }

    public BridgeMethod Method
    {
        get { return BridgeMethod.ListDocumentTypes; }
    }

    public object Invoke(RequestParams parameters)
    {
        // Installs older than 16.2 are refused before any query runs.
        session.RequireInstall(DentrixInstall.RegistrationVersion);
        // The request parameters are ignored.
        return new DocumentTypesResult(session.Query(DocumentQueries.ListTypes));
    }
}
