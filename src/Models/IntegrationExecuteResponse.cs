using System.Collections.Generic;
using Newtonsoft.Json;

namespace BridaRio.Models
{
    /// <summary>
    /// Response from executing an integration operation.
    /// </summary>
    public sealed class IntegrationExecuteResponse
    {
        /// <summary>
        /// Gets or sets whether the execution was successful.
        /// </summary>
        [JsonProperty("success")]
        public bool Success { get; set; }

        /// <summary>
        /// Gets or sets the error message if execution failed.
        /// </summary>
        [JsonProperty("error")]
        public string Error { get; set; }

        /// <summary>
        /// Gets or sets the execution timestamp.
        /// </summary>
        [JsonProperty("executed_at")]
        public string ExecutedAt { get; set; }

        /// <summary>
        /// Gets or sets the execution duration in milliseconds.
        /// </summary>
        [JsonProperty("duration_ms")]
        public int DurationMs { get; set; }

        /// <summary>
        /// Gets or sets the list of processed IDs (for sync executions).
        /// </summary>
        [JsonProperty("processed_ids")]
        public List<string> ProcessedIds { get; set; }

        /// <summary>
        /// Gets or sets additional metrics data.
        /// </summary>
        [JsonProperty("metrics")]
        public Dictionary<string, object> Metrics { get; set; }
    }
}
