using System;
using System.Globalization;
using System.IO;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.Json.Serialization;

namespace Weldato.Dentrix.Core.Logging
{
    /// The bridge's log: one JSON line an event, with its time, level and the
    /// fields that are set. Written from the request loop and the passphrase
    /// watcher, so it is locked.
    internal sealed class BridgeLog
    {
        private static readonly JsonSerializerOptions Options = new JsonSerializerOptions
        {
            PropertyNamingPolicy = JsonNamingPolicy.CamelCase,
            DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull,
            Converters = { new JsonStringEnumConverter() },
        };

        private readonly TextWriter output;
        private readonly object gate = new object();

        public BridgeLog(TextWriter output)
        {
            this.output = output;
        }

        /// The exception's type and HResult; its message stays out, since it
        /// may quote a note or a name.
        internal static LogFields ForException(Exception exception)
        {
            return new LogFields
            {
                ExceptionType = exception.GetType().FullName,
                HResult = exception.HResult,
            };
        }

        internal void Info(LogEvent logEvent, LogFields fields)
        {
            Write("Info", logEvent, fields);
        }

        internal void Warn(LogEvent logEvent, LogFields fields)
        {
            Write("Warn", logEvent, fields);
        }

        internal void Error(LogEvent logEvent, LogFields fields)
        {
            Write("Error", logEvent, fields);
        }

        private void Write(string level, LogEvent logEvent, LogFields fields)
        {
            var line = new JsonObject
            {
                ["time"] = DateTime.UtcNow.ToString("o", CultureInfo.InvariantCulture),
                ["level"] = level,
                ["event"] = logEvent.ToString(),
            };
            foreach (var field in JsonSerializer.SerializeToNode(fields, Options)!.AsObject())
            {
                line[field.Key] = field.Value?.DeepClone();
            }

            lock (gate)
            {
                output.WriteLine(line.ToJsonString());
                output.Flush();
            }
        }
    }
}
