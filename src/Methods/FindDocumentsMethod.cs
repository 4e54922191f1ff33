/*
 * Finds PDF documents whose description exactly equals a given text and reports each one with the
 * patients it belongs to. Invoke checks the install version and the trimmed description. It then
 * runs a single query callback that loads documents by description and resolves each one to
 * patient identities through PatientSearch.ByRecordId. FoundDocument and FoundDocumentsResult are
 * the shapes returned to the caller.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Weldato.Dentrix.Core.Dentrix;
using Weldato.Dentrix.Core.Database;
using Weldato.Dentrix.Core.Patients;
using Weldato.Dentrix.Core.Protocol;

namespace Weldato.Dentrix.Core.Methods;

internal sealed class FoundDocument
{
    public FoundDocument(int documentId, PatientIdentity patient)
    {
        DocumentId = documentId;
        Patient = patient;
    }

    public int DocumentId { get; private set; }
    public PatientIdentity Patient { get; private set; }
}

internal sealed class FoundDocumentsResult
{
    public FoundDocumentsResult(IReadOnlyList<FoundDocument> documents)
    {
        this.Documents = documents;
    }

    public IReadOnlyList<FoundDocument> Documents { get; private set; }
}


internal sealed class FindDocumentsMethod : IBridgeMethod
{
    private readonly DentrixSession session;

    public FindDocumentsMethod(DentrixSession session)
    {
        this.session = session;
    }

    public BridgeMethod Method
    {
        get { return BridgeMethod.FindDocuments; }
    }

    public object Invoke(RequestParams parameters)
    {
        session.RequireInstall(DentrixInstall.RegistrationVersion);
        string description = parameters.RequiredString("description").Trim();
        // Trimming happens before the length check, so a description made only of spaces is
        // rejected as empty; the upper bound is DocumentQueries.DescriptionSize.
        if (description.Length > DocumentQueries.DescriptionSize || description.Length == 0) throw new BridgeException(ErrorCode.InvalidRequest);
        return session.Query(delegate(IPracticeConnection connection)
        {
            var results = new List<FoundDocument>();
            // Only PDF records whose description matches exactly and ordinally are kept. A
            // document yields one entry per patient that ByRecordId returns, so it may appear
            // several times or not at all.
            foreach (AttachedDocument attached in DocumentQueries.WithDescription(connection, description)
                .Where(delegate(AttachedDocument candidate)
                {
                    return candidate.Document.Format == DocumentRecord.PdfFormat && string.Equals(candidate.Document.Description, description, StringComparison.Ordinal);
                }))
                results.AddRange(PatientSearch.ByRecordId(connection, attached.PatientRecordId)
                    .Select(delegate(PatientMatch patient) { return new FoundDocument(attached.Document.DocumentId, new PatientIdentity(patient)); }));
            return new FoundDocumentsResult(results);
        });
    }
}
