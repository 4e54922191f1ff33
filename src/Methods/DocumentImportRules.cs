/*
 * Holds the pure rules that document import uses to decide whether a category has to be created
 * and whether the document already exists.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Weldato.Dentrix.Core.Database;
using Weldato.Dentrix.Core.Protocol;

namespace Weldato.Dentrix.Core.Methods;

internal static class DocumentImportRules
{
    internal const string CreatableCategory = "Perio Chart - Weldato";

    internal static bool CreatesCategory(IEnumerable<string> categories, string category)
    {
        // A missing category may be created only when it equals CreatableCategory exactly. The
        // comparison is ordinal, so a differently cased name such as "perio chart - weldato" is
        // rejected as unknown.
        bool create = !categories.Contains(category, StringComparer.Ordinal);
        if (create && !string.Equals(category, CreatableCategory, StringComparison.Ordinal))
            throw new BridgeException(ErrorCode.UnknownDocumentCategory);
        return create;
    }

    /// <summary>
    /// Descriptions are first matched case-insensitively to catch near-duplicates. A match counts
    /// as already imported only if it is the only one, is a PDF and matches with the same casing.
    /// For example, an existing "Chart" against a request for "chart" throws DuplicateDocument.
    /// </summary>
    internal static DocumentRecord AlreadyImported(IEnumerable<DocumentRecord> documents, string description)
    {
        List<DocumentRecord> matches = documents.Where(delegate(DocumentRecord document)
        {
            return string.Equals(document.Description, description,
                StringComparison.OrdinalIgnoreCase);
        }).ToList();
        if (matches.Count == 0) return null;
        DocumentRecord match = matches[0];
        if (matches.Count != 1 || match.Format != DocumentRecord.PdfFormat
            || !string.Equals(match.Description, description, StringComparison.Ordinal))
            throw new BridgeException(ErrorCode.DuplicateDocument);
        return match;
    }
}
