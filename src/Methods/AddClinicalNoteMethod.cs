/*
 * Adds a clinical note for an active patient through the Dentrix API, avoids writing a note that
 * already exists, and confirms the write by reading the note back. Invoke first checks the install
 * version and request parameters and normalizes the text through noteText.Prepare. It then looks
 * for a matching note created on or after the visit day and returns it, flagged as already added,
 * instead of writing again. Otherwise it writes the note under the patient's primary provider,
 * sets the note's date to the visit date and queries the note back. Any failure or mismatch after
 * a successful write surfaces as a ReadbackMismatch error, even though the note is already stored.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using Weldato.Dentrix.Core.Dentrix;
using Weldato.Dentrix.Core.Database;
using Weldato.Dentrix.Core.Logging;
using Weldato.Dentrix.Core.Notes;
using Weldato.Dentrix.Core.Protocol;

namespace Weldato.Dentrix.Core.Methods;

internal sealed class AddClinicalNoteMethod : IBridgeMethod
{
    private readonly DentrixSession session;
    private readonly NoteText noteText;
    private readonly BridgeLog log;

    public AddClinicalNoteMethod(DentrixSession session, NoteText noteText, BridgeLog log)
    {
        this.session = session;
        this.noteText = noteText;
        this.log = log;
    }

    public BridgeMethod Method
    {
        get { return BridgeMethod.AddClinicalNote; }
    }

    public object Invoke(RequestParams parameters)
    {
        session.RequireInstall(DentrixInstall.ClinicalNotesVersion);
        string patientGuid = parameters.RequiredPatientGuid("patientGuid");
        DateTime visitDate = parameters.RequiredLocalDateTime("visitDate");
        string text = noteText.Prepare(parameters.RequiredString("text"));
        PatientRecord patient = PatientGuard.RequireActive(session, patientGuid);
        // The duplicate check runs before the provider check, so a repeated request returns the
        // earlier note even if the patient has since lost their primary provider.
        AddClinicalNoteResult existing = AlreadyAdded(patientGuid, text, visitDate);
        if (existing != null) return existing;
        // An empty provider ID stops the request here, before the session is initialized or
        // anything is written.
        if (patient.ProviderId.Length == 0) throw new BridgeException(ErrorCode.NoPrimaryProvider);
        session.EnsureInitialized();
        session.RequireTimeForWrite();
        int noteId = WriteCall.Run(DentrixFunction.AddClinicalNote,
            delegate { return session.Api.AddClinicalNote(patientGuid, patient.ProviderId, text); }, log);
        // Only a positive value is a valid note ID; session.Failure builds the exception that is
        // thrown for zero or negative results.
        if (noteId <= 0) throw session.Failure(DentrixFunction.AddClinicalNote, noteId, ErrorCode.DentrixCallFailed);
        bool? dated = DateAndVerify(patientGuid, patient.ProviderId, noteId, text, visitDate);
        // A null result means dating or readback failed or disagreed, but by this point the note
        // has already been written.
        if (dated == null) throw new BridgeException(ErrorCode.ReadbackMismatch);
        // Dated is false when the date update did not return 1 but the text and provider still
        // read back correctly.
        return new AddClinicalNoteResult(noteId, dated.Value, false);
    }

    /// <summary>
    /// Returns null when no candidate's text matches. It throws DuplicateNote when two or more
    /// match, because it cannot tell which one this request produced. A single match is returned
    /// with Dated true only if its entry date equals visitDate exactly, time included.
    /// </summary>
    private AddClinicalNoteResult AlreadyAdded(string patientGuid, string text, DateTime visitDate)
    {
        IReadOnlyList<PatientClinicalNote> candidates = NotesSinceVisitDay(patientGuid, visitDate);
        List<PatientClinicalNote> matches = candidates
            .Where(delegate(PatientClinicalNote note) { return NoteText.Matches(note.Text, text); }).ToList();
        log.Info(LogEvent.NoteDuplicateChecked, new LogFields { CandidateCount = candidates.Count, MatchCount = matches.Count });
        if (matches.Count == 0) return null;
        if (matches.Count > 1) throw new BridgeException(ErrorCode.DuplicateNote);
        PatientClinicalNote match = matches[0];
        log.Info(LogEvent.NoteAlreadyAdded, new LogFields { NoteId = match.NoteId, MatchCount = matches.Count });
        // For example, a visitDate of 10:30 and a stored entry date of 10:30 give Dated true,
        // while a note still holding any other time gives false.
        return new AddClinicalNoteResult(match.NoteId, match.EntryDate == visitDate, true);
    }

    /// <summary>
    /// Candidates start at midnight of the visit day (visitDate.Date), so a note dated earlier that
    /// same day still counts. Database errors are logged and rethrown, so Invoke fails before any
    /// write.
    /// </summary>
    private IReadOnlyList<PatientClinicalNote> NotesSinceVisitDay(string patientGuid, DateTime visitDate)
    {
        try
        {
            return session.Query(delegate(IPracticeConnection connection)
            {
                return ClinicalNoteQueries.CreatedSince(connection, patientGuid, visitDate.Date);
            });
        }
        catch (DbException e)
        {
            log.Warn(LogEvent.NoteDuplicateCheckFailed, DatabaseFailure.Fields(e));
            throw;
        }
    }

    private bool? DateAndVerify(string patientGuid, string providerId, int noteId, string text, DateTime visitDate)
    {
        try
        {
            // The date is passed as seconds since the Unix epoch, taken directly from the local
            // visitDate with no time zone conversion; for example, midnight on the second day
            // after the epoch gives 86400.
            int dateResult = session.Api.UpdateClinicalNoteDate(noteId,
                (visitDate - DateTime.UnixEpoch).TotalSeconds);
            bool dated = dateResult == 1;
            // The exception returned by session.Failure is not thrown, so a failed date update
            // does not abort. The readback still runs, and dated stays false.
            if (!dated) session.Failure(DentrixFunction.UpdateClinicalNoteDate,
                dateResult, ErrorCode.DentrixCallFailed);
            ClinicalNoteRecord note = session.Query(delegate(IPracticeConnection connection)
            {
                return ClinicalNoteQueries.Find(connection, patientGuid, noteId);
            });
            // The checks run in order (missing note, text, provider, then the date only if dating
            // succeeded), and the first one that fails is the one logged.
            ReadbackCheck? wrong = note == null ? ReadbackCheck.NoteMissing
                : !NoteText.Matches(note.Text, text) ? ReadbackCheck.TextDiffers
                : !string.Equals(note.ProviderId, providerId, StringComparison.Ordinal) ? ReadbackCheck.ProviderDiffers
                : dated && note.EntryDate != visitDate ? ReadbackCheck.DateDiffers
                : null;
            if (wrong != null)
            {
                log.Error(LogEvent.ReadbackMismatch, new LogFields
                {
                    NoteId = noteId,
                    ReadbackCheck = wrong.Value,
                    ErrorCode = ErrorCode.ReadbackMismatch
                });
                return null;
            }
            return dated;
        }
        catch (Exception e)
        {
            // Any exception, whether from the database or the Dentrix API, is logged with the note
            // ID and turned into null, so Invoke reports ReadbackMismatch rather than the raw
            // exception.
            LogFields fields = e is DbException dbException
                ? DatabaseFailure.Fields(dbException) : BridgeLog.ForException(e);
            fields.NoteId = noteId;
            fields.ErrorCode = ErrorCode.ReadbackMismatch;
            log.Error(LogEvent.ReadbackFailed, fields);
            return null;
        }
    }
}

/// <summary>
/// AlreadyAdded is true when an existing note was returned instead of writing a new one; Dated
/// tells whether the note carries the visit date.
/// </summary>
internal sealed class AddClinicalNoteResult
{
    public AddClinicalNoteResult(int noteId, bool dated, bool alreadyAdded)
    {
        NoteId = noteId;
        Dated = dated;
        AlreadyAdded = alreadyAdded;
    }

    public int NoteId { get; private set; }
    public bool Dated { get; private set; }
    public bool AlreadyAdded { get; private set; }
}
