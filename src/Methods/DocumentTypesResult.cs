/*
 * Carries the list of document type names returned to the caller.
 */
using System.Collections.Generic;

namespace Weldato.Dentrix.Core.Methods;

internal sealed class DocumentTypesResult
{
    public DocumentTypesResult(IReadOnlyList<string> names) { Names = names; }
    public IReadOnlyList<string> Names { get; private set; }
}
