using System;
using Newtonsoft.Json.Linq;

namespace BridaRio.Serialization
{
    /// <summary>
    /// Coerces API response bodies that are not JSON objects (e.g. HTML, plain
    /// text) into a JObject wrapper so deserialization to the requested model
    /// type does not throw.
    /// </summary>
    internal static class JsonObjectCoercion
    {
        /// <summary>
        /// Tries to wrap non-JSON content (not starting with `{` or `[` after
        /// leading whitespace) into a JObject.
        /// </summary>
        internal static bool TryWrapNonJson(string content, string? mediaType, out JObject? wrapped)
        {
            var trimmed = content.TrimStart();
            // Empty or whitespace-only content is not wrapped and returns false. Content starting
            // with "{" or "[" is left for the normal JSON parser.
            if (trimmed.Length == 0 || trimmed[0] == '{' || trimmed[0] == '[')
            {
                wrapped = null;
                return false;
            }

            // The original untrimmed content is wrapped, so leading whitespace is preserved in
            // "text".
            wrapped = WrapText(content, mediaType, parseError: null);
            return true;
        }

        /// <summary>
        /// Wraps an unparseable (or plain-text) response body into a JObject with
        /// fixed keys so downstream callers can still deserialize into a model.
        /// </summary>
        internal static JObject WrapText(string content, string? mediaType, string? parseError)
        {
            var wrapped = new JObject
            {
                ["content_type"] = !string.IsNullOrWhiteSpace(mediaType) ? mediaType : "text/plain",
                ["text"] = content
            };

            // The parse_error key is added only when an error is supplied, so callers can tell a
            // failed parse from plain text.
            if (!string.IsNullOrWhiteSpace(parseError))
            {
                wrapped["parse_error"] = parseError;
            }

            return wrapped;
        }
    }
}
