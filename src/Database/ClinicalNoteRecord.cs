using System;

namespace Weldato.Dentrix.Core.Database
{
    /// A clinical note row read from Dentrix's database: the provider who
    /// entered it, its text, and its entry time.
    internal sealed class ClinicalNoteRecord
    {
        public ClinicalNoteRecord(string providerId, string text, DateTime entryDate)
        {
            ProviderId = providerId;
            Text = text;
            EntryDate = entryDate;
        }

        /// Trimmed: the column is a padded char column.
        public string ProviderId { get; }

        public string Text { get; }

        public DateTime EntryDate { get; }
    }

    /// A clinical note of a patient, with its id; the entry time may be absent.
    internal sealed class PatientClinicalNote
    {
        /// <summary>
        /// The entry time is nullable here because a null or unreadable stored value is turned into
        /// null.
        /// </summary>
        public PatientClinicalNote(int noteId, string text, DateTime? entryDate)
        {
            NoteId = noteId;
            Text = text;
            EntryDate = entryDate;
        }

        public int NoteId { get; }

        public string Text { get; }

        public DateTime? EntryDate { get; }
    }
}
