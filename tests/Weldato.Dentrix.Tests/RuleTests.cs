using System;
using System.Data;
using System.Text;
using System.Text.Json.Nodes;
using Weldato.Dentrix.Core.Database;
using Weldato.Dentrix.Core.Dentrix;
using Weldato.Dentrix.Core.Logging;
using Weldato.Dentrix.Core.Methods;
using Weldato.Dentrix.Core.Notes;
using Weldato.Dentrix.Core.Protocol;
using Xunit;

namespace Weldato.Dentrix.Tests
{
    public sealed class RuleTests
    {
        [Fact]
        public void RequestParamsRefuseWhatTheyCannotUse()
        {
            // Each member fails a different check. 5 is not a JSON string, "!!" is not base64, the
            // time carries an offset the exact format does not allow, the blank guid trims to
            // nothing, and 31 characters exceed what the guid column holds.
            var parameters = new RequestParams(JsonNode.Parse(
                "{\"number\": 5, \"base64\": \"!!\", \"offset\": \"2026-12-01T09:30:00+01:00\","
                + " \"blank\": \"  \", \"long\": \"" + new string('G', 31) + "\"}"));
            Refused(() => parameters.RequiredString("missing"));
            Refused(() => parameters.RequiredString("number"));
            Refused(() => parameters.RequiredBase64("base64"));
            Refused(() => parameters.RequiredLocalDateTime("offset"));
            Refused(() => parameters.RequiredPatientGuid("blank"));
            Refused(() => parameters.RequiredPatientGuid("long"));
            // A null params node reads as empty, so every required member is missing.
            Refused(() => new RequestParams(null).RequiredString("text"));
        }

        [Fact]
        public void NoteTextIsPreparedAndMatchedByItsRules()
        {
            // Code page 1252 comes through CodePagesEncodingProvider, which .NET needs for that
            // page.
            var note = new NoteText(new AnsiText(CodePagesEncodingProvider.Instance.GetEncoding(1252)));
            // Worked through: the lone CR and LF become LF, every LF becomes CRLF, giving "
            // Seen\r\nfine\r\nok \r\n". Trim then drops the leading space and the trailing "
            // \r\n".
            Assert.Equal("Seen\r\nfine\r\nok", note.Prepare(" Seen\nfine\rok \n"));
            // Matching turns CRLF into LF and trims only the end, so the trailing "  \r\n" goes. A
            // space never stands in for a line break, so the next case differs.
            Assert.True(NoteText.Matches("Seen\r\nfine  \r\n", "Seen\nfine"));
            Assert.False(NoteText.Matches("Seen\r\nfine", "Seen fine"));
            // Only white space trims to empty. The bell is a control character, and the two
            // Japanese characters cannot be stored in code page 1252.
            Refused(() => note.Prepare(" \r\n "));
            Refused(() => note.Prepare(new string('a', NoteText.MaxLength + 1)));
            Refused(() => note.Prepare("bell \u0007"));
            Refused(() => note.Prepare("\u65e5\u672c"));
        }

        [Fact]
        public void DocumentImportRulesCreateOnlyTheBridgesCategoryAndReuseOnlyAnExactPdf()
        {
            // An existing name with exact case is not created. The bridge's own category is
            // created. A name that differs from an existing one only in case throws
            // UnknownDocumentCategory instead of counting as existing.
            string[] types = { "X-Ray" };
            Assert.False(DocumentImportRules.CreatesCategory(types, "X-Ray"));
            Assert.True(DocumentImportRules.CreatesCategory(types, DocumentImportRules.CreatableCategory));
            Assert.Equal(ErrorCode.UnknownDocumentCategory,
                Assert.Throws<BridgeException>(() => DocumentImportRules.CreatesCategory(types, "x-ray")).Code);

            // No description match gives null. One PDF with the exact description is returned as
            // already imported. A description differing only in case, a match in a format other
            // than PDF, or two matches each throw DuplicateDocument instead of importing again.
            var pdf = new DocumentRecord(7, "Perio", DocumentRecord.PdfFormat);
            Assert.Null(DocumentImportRules.AlreadyImported(new[] { pdf }, "Other"));
            Assert.Same(pdf, DocumentImportRules.AlreadyImported(new[] { pdf }, "Perio"));
            foreach (DocumentRecord[] documents in new[]
            {
                new[] { new DocumentRecord(8, "PERIO", DocumentRecord.PdfFormat) },
                new[] { new DocumentRecord(9, "Perio", 1) },
                new[] { pdf, new DocumentRecord(10, "Perio", DocumentRecord.PdfFormat) },
            })
            {
                Assert.Equal(ErrorCode.DuplicateDocument, Assert.Throws<BridgeException>(
                    () => DocumentImportRules.AlreadyImported(documents, "Perio")).Code);
            }
        }

        [Fact]
        public void DentrixInstallIsFoundInOrderAndSupportsByItsVersion()
        {
            // The holds delegate treats only paths under /held as existing. Null and blank
            // candidates are skipped and the first held one wins. When none is held, the Dentrix
            // folder under the second argument is used. When that is not held either, the result
            // is null.
            Func<string, bool> holds = path => path.StartsWith("/held", StringComparison.Ordinal);
            Assert.Equal("/held/r", DentrixInstall.FindDirectory(new[] { null, " ", "/held/r" }, "/held", holds));
            Assert.Equal("/held/Dentrix", DentrixInstall.FindDirectory(new[] { "/gone" }, "/held", holds));
            Assert.Null(DentrixInstall.FindDirectory(new string[0], "/gone", holds));

            // 17.4 meets the document import version, 16.1 is below the registration version, and
            // "G7" is not numeric, so it supports nothing.
            Assert.True(new DentrixInstall("17.4", null, "/d").Supports(DentrixInstall.DocumentImportVersion));
            Assert.False(new DentrixInstall("16.1", null, "/d").Supports(DentrixInstall.RegistrationVersion));
            Assert.False(new DentrixInstall("G7", null, "/d").Supports(DentrixInstall.RegistrationVersion));
        }

        [Fact]
        public void DentrixSessionReconnectsOnceWhileTheBudgetAllows()
        {
            // 08S01 is the SQLSTATE for a lost communication link. In the first query the first
            // call fails and the session reconnects, and the retry returns the connection count 2:
            // the first connection plus the reconnect. A query that keeps failing reconnects once
            // more, making 3, then throws.
            int connections = 0;
            DentrixSession session = Session(new TimeSpan(0, 0, 30), () => connections++);
            int failures = 0;
            Assert.Equal(2, session.Query(connection => failures++ == 0 ? throw Failure() : connections));
            Assert.Throws<PracticeDatabaseException>(() => session.Query<int>(connection => throw Failure()));
            Assert.Equal(3, connections);

            connections = 0;
            // With a one-second budget the failure is thrown without any reconnect, so only the
            // first connection is made.
            session = Session(TimeSpan.FromSeconds(1), () => connections++);
            Assert.Throws<PracticeDatabaseException>(() => session.Query<int>(connection => throw Failure()));
            Assert.Equal(1, connections);
        }

        [Fact]
        public void DentrixSessionRequiresASupportedInstall()
        {
            var log = new BridgeLog(System.IO.TextWriter.Null);
            var budget = new RequestBudget(TimeSpan.FromSeconds(30));
            var credentials = new DentrixCredentials("u", "p", "k");
            // No install gives DentrixNotInstalled. Version 17.1 gives DentrixVersionUnsupported
            // for document import, which 17.4 meets above.
            foreach ((DentrixInstall install, ErrorCode code) in new[]
            {
                ((DentrixInstall)null, ErrorCode.DentrixNotInstalled),
                (new DentrixInstall("17.1", null, "/d"), ErrorCode.DentrixVersionUnsupported),
            })
            {
                var session = new DentrixSession(install, new Api(), (text, b) => null, credentials, log, budget);
                Assert.Equal(code, Assert.Throws<BridgeException>(
                    () => session.RequireInstall(DentrixInstall.DocumentImportVersion)).Code);
            }
        }

        /// <summary>
        /// Takes Func&lt;object&gt; so that getters returning strings, bytes or dates can all be
        /// checked for InvalidRequest.
        /// </summary>
        private static void Refused(Func<object> call)
        {
            Assert.Equal(ErrorCode.InvalidRequest, Assert.Throws<BridgeException>(call).Code);
        }

        private static PracticeDatabaseException Failure()
        {
            return new PracticeDatabaseException("lost", "08S01");
        }

        private static DentrixSession Session(TimeSpan allowance, Action connected)
        {
            var budget = new RequestBudget(allowance);
            return new DentrixSession(new DentrixInstall("17.4", null, "/d"), new Api(),
                (text, b) => { connected(); return new Connection(); },
                new DentrixCredentials("u", "p", "k"), new BridgeLog(System.IO.TextWriter.Null), budget);
        }

        /// <summary>
        /// Its reader is null, so these tests pass only as long as no query reads rows from it.
        /// </summary>
        private sealed class Connection : IPracticeConnection
        {
            public IDataReader ExecuteReader(string sql, params QueryParameter[] parameters) => null;

            public void Dispose()
            {
            }
        }

        /// Registered, and nothing else is called.
        private sealed class Api : IDentrixApi
        {
            /// <summary>
            /// Any non-empty string, which these tests use to stand for a registered user.
            /// </summary>
            public string GetConnectionString(string userId, string password) => "registered";

            public string GetDentrixVersion() => throw new NotSupportedException();

            public int RegisterUser(string keyFilePath) => throw new NotSupportedException();

            public int Initialize(string userId, string password) => throw new NotSupportedException();

            public int GetLastError() => throw new NotSupportedException();

            public int AddClinicalNote(string patientGuid, string providerId, string text) => throw new NotSupportedException();

            public int UpdateClinicalNoteDate(int noteId, double unixSeconds) => throw new NotSupportedException();

            public int ImportDocumentFileToEntity(int entityType, string entityGuid, string filePath,
                string category, string description, string referenceDate, string note) => throw new NotSupportedException();

            public int LaunchDentrixApp(int module, string patientGuid) => throw new NotSupportedException();
        }
    }
}
