using System;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using Xunit;
using static Weldato.Dentrix.Tests.StandInPc;

namespace Weldato.Dentrix.Tests
{
    [Collection(StandInPc.Name)]
    public sealed class JobTests
    {
        private static readonly string Pdf = Convert.ToBase64String("%PDF-1.4 chart"u8.ToArray());

        [Fact]
        public void RegisterReportsTheDialogThenRegistersOnce()
        {
            // Removing the registered users list makes the first Register start unregistered, so
            // it must go through the passphrase dialog.
            File.Delete(Path.Combine(Folder, "registered-users.txt"));
            var frames = Serve(Request("Register"), Request("Register"));
            // Three frames: the first request's progress, then its result, then the second
            // request's result. The second request finds the user registered and writes no
            // progress frame.
            Assert.Equal("PassphraseDialog", (string)frames[0]["progress"]);
            Assert.False((bool)frames[1]["result"]["alreadyRegistered"]);
            Assert.True((bool)frames[2]["result"]["alreadyRegistered"]);
        }

        [Fact]
        public void GetPracticeInfoReadsThePractice()
        {
            JsonNode result = Serve(Request("GetPracticeInfo"))[0]["result"];
            Assert.Equal("Harbor Street Dental", (string)result["name"]);
        }

        [Fact]
        public void ListDocumentTypesListsTheTypes()
        {
            JsonNode names = Serve(Request("ListDocumentTypes"))[0]["result"]["names"];
            Assert.Equal("X-Ray", (string)names[0]);
            Assert.Equal("Insurance", (string)names[1]);
        }

        [Fact]
        public void AddClinicalNoteAddsItOnceAndDatesIt()
        {
            string add = Request("AddClinicalNote", new
            {
                patientGuid = "PAT-0101-ALVAREZ",
                visitDate = "2026-12-01T09:30:00",
                text = "Sealant placed " + Guid.NewGuid(),
            });
            // The same line is sent twice. The second request finds the note it just added and
            // returns the same noteId with alreadyAdded, instead of adding a copy.
            var frames = Serve(add, add);
            Assert.True((bool)frames[0]["result"]["dated"]);
            Assert.False((bool)frames[0]["result"]["alreadyAdded"]);
            Assert.Equal((int)frames[0]["result"]["noteId"], (int)frames[1]["result"]["noteId"]);
            Assert.True((bool)frames[1]["result"]["alreadyAdded"]);
        }

        [Fact]
        public void ImportDocumentCreatesItsCategoryAndImportsOnce()
        {
            // This category is not one of the seeded types. Importing creates it, the repeat
            // returns the same documentId, and the ListDocumentTypes sent afterwards must include
            // it.
            string import = Import("PAT-0102-BRENNAN", "Perio import");
            var frames = Serve(import, import, Request("ListDocumentTypes"));
            Assert.False((bool)frames[0]["result"]["alreadyImported"]);
            Assert.Equal((int)frames[0]["result"]["documentId"], (int)frames[1]["result"]["documentId"]);
            Assert.True((bool)frames[1]["result"]["alreadyImported"]);
            Assert.Contains("Perio Chart - Weldato", frames[2]["result"]["names"].AsArray().Select(n => (string)n));
        }

        [Fact]
        public void FindDocumentsFindsTheDocumentWithItsPatient()
        {
            var frames = Serve(Import("PAT-0101-ALVAREZ", "Perio find"),
                Request("FindDocuments", new { description = "Perio find" }));
            // Only the first document found is checked, and it must be the one just imported,
            // together with its patient's display and provider names.
            JsonNode found = frames[1]["result"]["documents"][0];
            Assert.Equal((int)frames[0]["result"]["documentId"], (int)found["documentId"]);
            Assert.Equal("Alvarez, Ann B", (string)found["patient"]["displayName"]);
            Assert.Equal("Maria Okafor", (string)found["patient"]["providerName"]);
        }

        [Fact]
        public void RefreshChartLaunchesTheChart()
        {
            JsonNode result = Serve(Request("RefreshChart", new { patientGuid = "PAT-0102-BRENNAN" }))[0]["result"];
            Assert.True((bool)result["launched"]);
        }

        [Fact]
        public void GetActivePatientIsThePatientWhoseChartWasOpened()
        {
            var frames = Serve(Request("RefreshChart", new { patientGuid = "PAT-0104-ROWE" }),
                Request("GetActivePatient"));
            Assert.Equal("PAT-0104-ROWE", (string)frames[1]["result"]["patientGuid"]);
            Assert.Equal("2001-07-21", (string)frames[1]["result"]["birthDate"]);
        }

        [Fact]
        public void TheBridgeAnswersBadLinesAndKeepsServing()
        {
            // "not json" gets InvalidRequest with a null id, and "Nope" gets UnknownMethod. The
            // third request still gets a result, so a bad line does not stop serving.
            var frames = Serve("not json", Request("Nope"), Request("GetPracticeInfo"));
            Assert.Null(frames[0]["id"]);
            Assert.Equal("InvalidRequest", (string)frames[0]["error"]["code"]);
            Assert.Equal("UnknownMethod", (string)frames[1]["error"]["code"]);
            Assert.NotNull(frames[2]["result"]);
        }

        private static string Import(string patientGuid, string description)
        {
            return Request("ImportDocument", new
            {
                patientGuid,
                pdfBase64 = Pdf,
                category = "Perio Chart - Weldato",
                description,
                note = "Charted by the hygienist",
                referenceDate = "2026-12-01T00:00:00",
            });
        }
    }
}
