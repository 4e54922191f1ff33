/*
 * Builds each frame as a JsonObject and writes it as a single line. Result and Error take the id
 * from their caller. Progress uses the id last stored by Serving, so Serving must come before any
 * method that reports progress. The stored id and every write share one lock.
 */
using System.IO;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.Json.Serialization;
using Weldato.Dentrix.Core.Dentrix;

namespace Weldato.Dentrix.Core.Protocol
{
    /// Writes the response frames, one JSON object a line. Locked, because
    /// the passphrase watcher writes progress from its own thread.
    internal sealed class FrameWriter
    {
        /// <summary>
        /// Camel-case property names and enum values written as their names, for both results and
        /// Dentrix call detail.
        /// </summary>
        private static readonly JsonSerializerOptions Options = new JsonSerializerOptions
        {
            PropertyNamingPolicy = JsonNamingPolicy.CamelCase,
            Converters = { new JsonStringEnumConverter() },
        };

        private readonly TextWriter output;
        private readonly object gate = new object();
        private JsonNode? current;

        public FrameWriter(TextWriter output)
        {
            this.output = output;
        }

        /// The id of the request being served, which progress frames carry.
        internal void Serving(JsonNode? id)
        {
            lock (gate)
            {
                // Cloned because a JsonNode can have only one parent. The id still belongs to the
                // request object, so adding it to a frame without a copy would throw. The same
                // holds for the clones in Result, Error and Progress.
                current = id?.DeepClone();
            }
        }

        internal void Result(JsonNode? id, object result)
        {
            Write(new JsonObject
            {
                ["id"] = id?.DeepClone(),
                ["result"] = JsonSerializer.SerializeToNode(result, result.GetType(), Options),
            });
        }

        internal void Error(JsonNode? id, ErrorCode code, DentrixCallInfo? callInfo)
        {
            var error = new JsonObject { ["code"] = code.ToString() };
            if (callInfo != null)
            {
                error["dentrix"] = JsonSerializer.SerializeToNode(callInfo, Options);
            }

            Write(new JsonObject { ["id"] = id?.DeepClone(), ["error"] = error });
        }

        internal void Progress(RegisterStage stage)
        {
            lock (gate)
            {
                // Monitor locks are re-entrant, so the nested lock in Write does not deadlock.
                // Holding the gate across both steps keeps a concurrent Serving from changing the
                // id between the read and the write.
                Write(new JsonObject { ["id"] = current?.DeepClone(), ["progress"] = stage.ToString() });
            }
        }

        private void Write(JsonObject frame)
        {
            lock (gate)
            {
                output.WriteLine(frame.ToJsonString());
                // Flushed after every line so the reader gets each frame as soon as it is written.
                output.Flush();
            }
        }
    }
}
