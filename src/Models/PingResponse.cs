using Newtonsoft.Json;

namespace BridaRio.Models
{
    /// <summary>
    /// Response from server ping/connectivity test endpoints.
    /// </summary>
    public sealed class PingResponse
    {
        /// <summary>
        /// Gets or sets the ping response message.
        /// </summary>
        [JsonProperty("message")]
        public string Message { get; set; } = string.Empty;

        /// <summary>
        /// Gets or sets the current server timestamp in ISO 8601 format.
        /// </summary>
        [JsonProperty("timestamp")]
        public string Timestamp { get; set; } = string.Empty;
    }
}
