using System;
using System.Globalization;
using System.Text.Json;
using System.Text.Json.Nodes;
using Weldato.Dentrix.Core.Database;

namespace Weldato.Dentrix.Core.Protocol
{
    /// The params object of a request frame. Each getter refuses a member that
    /// is missing, is not a JSON string, or does not hold what it must, with
    /// InvalidRequest.
    internal sealed class RequestParams
    {
        private readonly JsonNode? members;

        /// An absent params object reads as an empty one.
        public RequestParams(JsonNode? members)
        {
            this.members = members;
        }

        internal string RequiredString(string name)
        {
            if (!(members is JsonObject named)
                || !(named[name] is JsonValue value)
                || value.GetValueKind() != JsonValueKind.String)
            {
                throw new BridgeException(ErrorCode.InvalidRequest);
            }

            return value.GetValue<string>();
        }

        /// Trimmed, and no longer than the guid column holds.
        internal string RequiredPatientGuid(string name)
        {
            string guid = RequiredString(name).Trim();
            if (guid.Length == 0 || guid.Length > QueryParameter.PatientGuidSize)
            {
                throw new BridgeException(ErrorCode.InvalidRequest);
            }

            return guid;
        }

        internal byte[] RequiredBase64(string name)
        {
            try
            {
                return Convert.FromBase64String(RequiredString(name));
            }
            catch (FormatException)
            {
                throw new BridgeException(ErrorCode.InvalidRequest);
            }
        }

        /// A local time, exactly yyyy-MM-ddTHH:mm:ss, with no offset.
        internal DateTime RequiredLocalDateTime(string name)
        {
            if (!DateTime.TryParseExact(
                RequiredString(name),
                "yyyy-MM-dd'T'HH:mm:ss",
                CultureInfo.InvariantCulture,
                DateTimeStyles.None,
                out DateTime value))
            {
                throw new BridgeException(ErrorCode.InvalidRequest);
            }

            return value;
        }
    }
}
