/*
 * Imports a PDF into a patient's Dentrix documents, avoids importing the same document twice, and
 * confirms the new record by reading it back. Invoke validates the bytes and text fields, the temp
 * folder path and the category, then takes a snapshot of the patient's existing documents. If a
 * single exact match already exists, it is returned as already imported. Otherwise Import writes
 * the PDF to a temporary file, hands its path to the Dentrix API and deletes the file. Verify then
 * compares a fresh listing against the snapshot to find the one new record.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Globalization;
using System.IO;
using System.Linq;
using Weldato.Dentrix.Core.Dentrix;
using Weldato.Dentrix.Core.Database;
using Weldato.Dentrix.Core.Documents;
using Weldato.Dentrix.Core.Logging;
using Weldato.Dentrix.Core.Notes;
using Weldato.Dentrix.Core.Protocol;

namespace Weldato.Dentrix.Core.Methods;

internal sealed class ImportDocumentResult
{
    public ImportDocumentResult(int documentId, bool alreadyImported)
    {
        DocumentId = documentId;
        AlreadyImported = alreadyImported;
    }

    public int DocumentId { get; private set; }
    public bool AlreadyImported { get; private set; }
}

internal sealed class ImportDocumentMethod : IBridgeMethod
{
    private readonly DentrixSession session;
    private readonly TempDocumentFolder folder;
    private readonly AnsiText ansi;
    private readonly BridgeLog log;

    public ImportDocumentMethod(DentrixSession session, TempDocumentFolder folder, AnsiText ansi, BridgeLog log)
    {
        this.session = session;
        this.folder = folder;
        this.ansi = ansi;
        this.log = log;
    }

    public BridgeMethod Method
    {
        get { return BridgeMethod.ImportDocument; }
    }

    private const int PatientEntity = 1;
    private const int NoteMaxLength = 1000;
    private static readonly byte[] PdfSignature = System.Text.Encoding.ASCII.GetBytes("%PDF-");
    public object Invoke(RequestParams parameters)
    {
        session.RequireInstall(DentrixInstall.DocumentImportVersion);
        string patientGuid = parameters.RequiredPatientGuid("patientGuid");
        byte[] pdf = parameters.RequiredBase64("pdfBase64");
        string category = parameters.RequiredString("category").Trim();
        string description = parameters.RequiredString("description").Trim();
        string note = parameters.RequiredString("note").Trim();
        DateTime referenceDate = parameters.RequiredLocalDateTime("referenceDate");
        // The payload must start with the ASCII bytes "%PDF-"; because of Take, a payload shorter
        // than five bytes fails the comparison instead of throwing. The description and note must
        // be non-empty after trimming, within their length limits, and storable.
        if (!pdf.Take(PdfSignature.Length).SequenceEqual(PdfSignature)
            || category.Length == 0 || description.Length == 0 || description.Length > DocumentQueries.DescriptionSize
            || !IsStorable(description) || note.Length == 0 || note.Length > NoteMaxLength
            || !IsStorable(note)) throw new BridgeException(ErrorCode.InvalidRequest);
        // The API receives the temporary file's path as text, so the folder must pass the same
        // AnsiText check before anything is written.
        if (!ansi.CanStore(folder.Directory)) throw new BridgeException(ErrorCode.BridgePathUnsupported);
        // An unknown category other than the creatable one throws here, before the patient lookup.
        // createCategory only decides whether a log entry is written after success.
        bool createCategory = DocumentImportRules.CreatesCategory(
            session.Query(DocumentQueries.ListTypes), category);
        PatientRecord patient = PatientGuard.RequireActive(session, patientGuid);
        // This snapshot serves both the duplicate check and Verify, which uses it to tell the new
        // record apart from the ones that were already there.
        IReadOnlyList<DocumentRecord> before = session.Query(delegate(IPracticeConnection connection)
        {
            return DocumentQueries.ForPatient(connection, patient.RecordId);
        });
        DocumentRecord existing = DocumentImportRules.AlreadyImported(before, description);
        if (existing != null)
        {
            log.Info(LogEvent.DocumentAlreadyImported, new LogFields { DocumentId = existing.DocumentId });
            return new ImportDocumentResult(existing.DocumentId, true);
        }
        session.EnsureInitialized();
        session.RequireTimeForWrite();
        // The reference date is sent as month/day/year text with invariant culture, so day 9 of
        // month 3 becomes 03/09 followed by the four-digit year.
        int result = Import(patientGuid, pdf, category, description, note,
            referenceDate.ToString("MM/dd/yyyy", CultureInfo.InvariantCulture));
        // Only a return value of 1 counts as success.
        if (result != 1) throw session.Failure(DentrixFunction.ImportDocumentFileToEntity,
            result, ErrorCode.DentrixCallFailed);
        int? id = Verify(patient.RecordId, before, description);
        // A null here means the import call succeeded but the new record could not be confirmed.
        if (id == null) throw new BridgeException(ErrorCode.ReadbackMismatch);
        if (createCategory) log.Info(LogEvent.DocumentCategoryCreated, new LogFields { DocumentId = id.Value });
        return new ImportDocumentResult(id.Value, false);
    }

    private int Import(string patientGuid, byte[] pdf, string category, string description, string note, string referenceDate)
    {
        // The temporary file is deleted in finally whether the API call returns or throws. IO and
        // access errors during the delete are only logged, so they never replace the call's result
        // or exception.
        string path = folder.Write(pdf);
        try
        {
            return WriteCall.Run(DentrixFunction.ImportDocumentFileToEntity, delegate
                { return session.Api.ImportDocumentFileToEntity(PatientEntity, patientGuid,
                    path, category, description, referenceDate, note); }, log);
        }
        finally
        {
            try { File.Delete(path); }
            catch (Exception e) when (e is IOException || e is UnauthorizedAccessException)
            { log.Warn(LogEvent.TempDocumentDeleteFailed, BridgeLog.ForException(e)); }
        }
    }

    private int? Verify(int patientRecordId, IReadOnlyList<DocumentRecord> before, string description)
    {
        try
        {
            // IDs present before the import are excluded, and the rest are matched
            // case-insensitively, so a record stored with different casing is still found and then
            // flagged by the description check. Exactly one new match is required; zero or several
            // fail the readback.
            var existing = new HashSet<int>(before.Select(
                delegate(DocumentRecord document) { return document.DocumentId; }));
            List<DocumentRecord> matches = session.Query(delegate(IPracticeConnection connection)
                { return DocumentQueries.ForPatient(connection, patientRecordId); }).Where(delegate(DocumentRecord document)
                { return !existing.Contains(document.DocumentId) && string.Equals(
                    document.Description, description, StringComparison.OrdinalIgnoreCase); }).ToList();
            if (matches.Count != 1)
            {
                log.Error(LogEvent.ReadbackMismatch, new LogFields
                    { ReadbackCheck = ReadbackCheck.DocumentCount, MatchCount = matches.Count,
                      ErrorCode = ErrorCode.ReadbackMismatch });
                return null;
            }
            DocumentRecord document = matches[0];
            ReadbackCheck? wrong = document.Format != DocumentRecord.PdfFormat
                ? ReadbackCheck.DocumentFormat
                : !string.Equals(document.Description, description, StringComparison.Ordinal)
                    ? ReadbackCheck.DocumentDescription : null;
            if (wrong != null)
            {
                log.Error(LogEvent.ReadbackMismatch, new LogFields
                    { DocumentId = document.DocumentId, ReadbackCheck = wrong.Value,
                      ErrorCode = ErrorCode.ReadbackMismatch });
                return null;
            }
            return document.DocumentId;
        }
        catch (Exception e)
        {
            // Any exception during readback is logged and turned into null, so Invoke raises
            // ReadbackMismatch instead.
            LogFields fields = e is DbException dbException
                ? DatabaseFailure.Fields(dbException) : BridgeLog.ForException(e);
            fields.ErrorCode = ErrorCode.ReadbackMismatch;
            log.Error(LogEvent.ReadbackFailed, fields);
            return null;
        }
    }

    /// <summary>
    /// Text counts as storable only if it has no control characters, which rules out line breaks
    /// and tabs, and it passes the ANSI check.
    /// </summary>
    private bool IsStorable(string text)
    {
        return !text.Any(char.IsControl) && ansi.CanStore(text);
    }
}
