/*
 * Builds the xUnit collection fixture that tests join by name; its constructor sends one Register
 * request before any test in the collection runs. Serve joins request lines with newlines, runs
 * the bridge over a machine and Dentrix built from environment-variable locations, and parses each
 * non-empty output line as one JSON frame.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Nodes;
using Weldato.Dentrix.Core;
using Weldato.Dentrix.StandIn;
using Xunit;

namespace Weldato.Dentrix.Tests
{
    /// The stand-in PC that stubs/dentrix-pc.sh laid, shared by every test
    /// that runs the bridge, with the bridge's user registered.
    [CollectionDefinition(Name)]
    public sealed class StandInPc : ICollectionFixture<StandInPc>
    {
        public const string Name = "Stand-in PC";

        public StandInPc()
        {
            // Each Serve call builds new objects over the same folder, so anything this
            // registration leaves must live there for later tests.
            Serve(Request("Register"));
        }

        internal static string Folder => Environment.GetEnvironmentVariable("DENTRIX_PC");

        internal static string Request(string method, object parameters = null)
        {
            // The id repeats the method name so replies can be matched by it; the reserved word
            // needs the @ prefix to serialize as "params".
            return JsonSerializer.Serialize(new { id = method, method, @params = parameters });
        }

        /// The frames the bridge answers these request lines with.
        internal static List<JsonNode> Serve(params string[] lines)
        {
            var machine = new StandInMachine(Folder);
            var dentrix = new StandInDentrix(machine, Environment.GetEnvironmentVariable("DENTRIX_PC_ODBC"));
            var output = new StringWriter();
            Bridge.Run(machine, dentrix, dentrix, new StringReader(string.Join("\n", lines)), output, TextWriter.Null);
            // RemoveEmptyEntries drops the empty piece after a trailing newline, so blank lines
            // never reach JsonNode.Parse.
            return output.ToString().Split('\n', StringSplitOptions.RemoveEmptyEntries)
                .Select(line => JsonNode.Parse(line)).ToList();
        }
    }
}
