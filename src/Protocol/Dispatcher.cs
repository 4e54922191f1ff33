/*
 * Answers one request line. The line is parsed as a JSON object, its method name is looked up
 * among the registered methods, and the answer goes out through the FrameWriter. Serving is called
 * before the budget starts and the method runs, so progress frames written during the call carry
 * this request's id. Every exception becomes an error frame: a BridgeException keeps its code and
 * call detail, a database failure is logged and becomes DatabaseFailed, and anything else is
 * logged and becomes InternalError.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Nodes;
using Weldato.Dentrix.Core.Database;
using Weldato.Dentrix.Core.Logging;

namespace Weldato.Dentrix.Core.Protocol
{
    /// Serves one request line: finds its method, runs it within a fresh
    /// request budget, and answers with a result or an error frame. No
    /// failure of one request stops the next.
    internal sealed class Dispatcher
    {
        private readonly Dictionary<string, IBridgeMethod> methods;
        private readonly FrameWriter frames;
        private readonly RequestBudget budget;
        private readonly BridgeLog log;

        public Dispatcher(IEnumerable<IBridgeMethod> methods, FrameWriter frames, RequestBudget budget, BridgeLog log)
        {
            // Keys are the enum member names, compared with case, so "getActivePatient" is
            // UnknownMethod. ToDictionary throws if two methods give the same Method.
            this.methods = methods.ToDictionary(method => method.Method.ToString(), StringComparer.Ordinal);
            this.frames = frames;
            this.budget = budget;
            this.log = log;
        }

        internal void Serve(string line)
        {
            JsonObject request;
            try
            {
                request = JsonNode.Parse(line) as JsonObject;
            }
            catch (JsonException)
            {
                // A line that does not parse gets the same answer as valid JSON that is not an
                // object, such as an array or a number, which the as cast turns into null. Both
                // end in InvalidRequest with a null id.
                request = null;
            }

            // The id is echoed in whatever JSON kind it was sent. It is null when it is absent or
            // the line did not parse.
            JsonNode? id = request?["id"];
            if (!(request?["method"] is JsonValue name) || name.GetValueKind() != JsonValueKind.String)
            {
                frames.Error(id, ErrorCode.InvalidRequest, null);
                return;
            }

            if (!methods.TryGetValue(name.GetValue<string>(), out IBridgeMethod method))
            {
                frames.Error(id, ErrorCode.UnknownMethod, null);
                return;
            }

            try
            {
                frames.Serving(id);
                budget.Start();
                // A missing "params" gives a null node, which RequestParams reads as an empty
                // object.
                frames.Result(id, method.Invoke(new RequestParams(request["params"])));
            }
            catch (BridgeException exception)
            {
                frames.Error(id, exception.Code, exception.CallInfo);
            }
            catch (DbException exception)
            {
                log.Error(LogEvent.RequestFailed, DatabaseFailure.Fields(exception));
                frames.Error(id, ErrorCode.DatabaseFailed, DatabaseFailure.CallInfo(exception));
            }
            catch (Exception exception)
            {
                log.Error(LogEvent.RequestFailed, BridgeLog.ForException(exception));
                frames.Error(id, ErrorCode.InternalError, null);
            }
        }
    }
}
